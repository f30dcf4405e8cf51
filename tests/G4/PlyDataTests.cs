/*
 * Tests the Happly PLYData reader and writer through memory streams. Meshes written in ASCII,
 * little-endian binary and big-endian binary are read back, and the binary data after the header
 * is checked byte by byte. Hand-written headers with CRLF endings and four-byte list counts are
 * parsed, and malformed files or inconsistent data must throw InvalidOperationException with a
 * specific message. Reread chains Write and the stream constructor, and Parse reads ASCII text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Happly;
using Xunit;

namespace Tests.G4
{
    public class PlyDataTests
    {
        static PLYData Reread(PLYData ply, DataFormat format)
        {
            var stream = new MemoryStream();
            ply.Write(stream, format);
            // Write leaves the position at the end and reading starts at the current position, so
            // the stream must be rewound first.
            stream.Position = 0;
            return new PLYData(stream);
        }

        static PLYData Parse(string text) => new PLYData(new MemoryStream(Encoding.ASCII.GetBytes(text)));

        [Theory]
        [InlineData(DataFormat.ASCII)]
        [InlineData(DataFormat.Binary)]
        [InlineData(DataFormat.BinaryBigEndian)]
        public void MeshWrittenInEachFormatReadsBack(DataFormat format)
        {
            // Values such as −2.25 and 1e-3 check that doubles survive the text form as well as
            // the binary ones.
            var positions = new List<(double X, double Y, double Z)> { (1.5, 0, 0), (0, -2.25, 1e-3), (3, 1, 0.1), (0, 0, 7) };
            var colors = new List<(byte R, byte G, byte B)> { (255, 0, 0), (0, 128, 0), (0, 0, 7), (1, 2, 3) };
            var normals = new List<(float Nx, float Ny, float Nz)> { (0, 0, 1), (0.5f, 0, -1), (1, 0, 0), (0, 1, 0) };
            // A triangle and a quad, so the face lists differ in length.
            var faces = new List<List<int>> { new List<int> { 0, 1, 2 }, new List<int> { 0, 2, 3, 1 } };
            var ply = new PLYData();
            ply.Comments.Add("made by a test");
            ply.AddVertexPositions(positions);
            ply.AddVertexColors(colors);
            ply.AddVertexNormals(normals);
            ply.AddFaceIndices(faces);

            var back = Reread(ply, format);

            Assert.Equal(new[] { "vertex", "face" }, back.GetElementNames());
            Assert.Equal(new[] { "made by a test" }, back.Comments);
            Assert.Equal(positions, back.GetVertexPositions());
            Assert.Equal(colors, back.GetVertexColors());
            // Normals are read back as the float property ny, the type they were added with.
            Assert.Equal(normals.Select(n => n.Ny), back.GetElement("vertex").GetProperty<float>("ny"));
            Assert.Equal(faces, back.GetFaceIndices<int>());
        }

        [Theory]
        [InlineData(DataFormat.Binary, "binary_little_endian", new byte[] { 0, 0, 0, 0, 0, 0, 0xF8, 0x3F })]
        [InlineData(DataFormat.BinaryBigEndian, "binary_big_endian", new byte[] { 0x3F, 0xF8, 0, 0, 0, 0, 0, 0 })]
        public void BinaryDataStartsRightAfterTheHeaderInTheNamedByteOrder(DataFormat format, string name, byte[] first)
        {
            var ply = new PLYData();
            ply.AddVertexPositions(new List<(double, double, double)> { (1.5, 0, 0) });
            var stream = new MemoryStream();
            ply.Write(stream, format);

            byte[] bytes = stream.ToArray();
            string text = Encoding.ASCII.GetString(bytes);
            // ASCII decoding turns each byte into one character, so character offsets equal byte
            // offsets and the index after end_header\n is where the data begins.
            int dataStart = text.IndexOf("end_header\n") + "end_header\n".Length;
            Assert.Contains("format " + name + " 1.0\n", text);
            Assert.Equal(first, bytes.Skip(dataStart).Take(8).ToArray());
            // One vertex of three doubles takes 24 bytes, and nothing follows them.
            Assert.Equal(dataStart + 3 * 8, bytes.Length);
        }

        [Fact]
        public void HandWrittenAsciiFileWithCrlfFloatsAndIntListCounts()
        {
            // Lines end in CRLF, and the face list uses int for both its count and its indices.
            var ply = Parse("ply\r\nformat ascii 1.0\r\ncomment from elsewhere\r\nelement vertex 3\r\n" +
                            "property float x\r\nproperty float y\r\nproperty float z\r\n" +
                            "element face 1\r\nproperty list int int vertex_index\r\nend_header\r\n" +
                            "0 0 0\r\n1 0 0\r\n0 2.5 -1e-2\r\n3 0 1 2\r\n");

            Assert.Equal(new[] { "from elsewhere" }, ply.Comments);
            // −1e-2 is stored as a float, so the expected value is that float widened to double,
            // not exactly −0.01.
            Assert.Equal((0.0, 2.5, (double)-1e-2f), ply.GetVertexPositionsFloat()[2]);
            Assert.Equal(new List<List<int>> { new List<int> { 0, 1, 2 } }, ply.GetFaceIndices<int>());
            // Properties are typed exactly: float coordinates are not read as double.
            Assert.Throws<InvalidOperationException>(() => ply.GetVertexPositions());
            // Indices stored as int cannot be read as short.
            Assert.Throws<InvalidOperationException>(() => ply.GetFaceIndices<short>());
        }

        [Fact]
        public void BinaryListWithFourByteCountsIsRead()
        {
            // Counts are four-byte uint values and indices are two-byte ushort values.
            var header = Encoding.ASCII.GetBytes("ply\nformat binary_little_endian 1.0\nelement face 2\nproperty list uint ushort vertex_indices\nend_header\n");
            var data = new MemoryStream();
            data.Write(header);
            var writer = new BinaryWriter(data);
            writer.Write(3u); writer.Write((ushort)0); writer.Write((ushort)1); writer.Write((ushort)2);
            // A one-index list holding 513, a value that needs both bytes of the ushort.
            writer.Write(1u); writer.Write((ushort)513);
            data.Position = 0;

            var faces = new PLYData(data).GetFaceIndices<ushort>();

            Assert.Equal(new List<List<ushort>> { new List<ushort> { 0, 1, 2 }, new List<ushort> { 513 } }, faces);
        }

        /// <summary>
        /// Each case stops at a different stage: the magic line, the format line (missing or with a
        /// doubled space), the format name, the version, a property before any element, and a data
        /// section shorter than the element count of 2.
        /// </summary>
        [Theory]
        [InlineData("solid cube\n", "File does not appear to be a PLY file")]
        [InlineData("ply\n", "Invalid PLY format line")]
        [InlineData("ply\nformat  ascii 1.0\n", "Invalid PLY format line")]
        [InlineData("ply\nformat utf8 1.0\n", "Unsupported PLY format")]
        [InlineData("ply\nformat ascii 2.0\n", "Unsupported PLY version")]
        [InlineData("ply\nformat ascii 1.0\nproperty float x\nend_header\n", "Property without element")]
        [InlineData("ply\nformat ascii 1.0\nelement vertex 2\nproperty float x\nend_header\n1\n", "Unexpected end of file")]
        public void BrokenFilesFailWithTheirMessage(string text, string message)
        {
            var error = Assert.Throws<InvalidOperationException>(() => Parse(text));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void WriteRejectsPropertiesThatDoNotFitTheElement()
        {
            var ply = new PLYData();
            ply.AddVertexPositions(new List<(double, double, double)> { (0, 0, 0), (1, 1, 1) });
            // The existing vertex element keeps its count of 2, so three colours do not fit.
            ply.AddVertexColors(new List<(byte, byte, byte)> { (0, 0, 0), (1, 1, 1), (2, 2, 2) });
            // The count mismatch is caught when writing, not when adding.
            Assert.Throws<InvalidOperationException>(() => ply.Write(new MemoryStream()));

            var named = new PLYData();
            named.AddElement("vertex", 0);
            // A property name containing a space is rejected at write time, in binary format too,
            // since the header is text in both formats.
            named.GetElement("vertex").AddProperty("bad name", new List<float>());
            Assert.Throws<InvalidOperationException>(() => named.Write(new MemoryStream(), DataFormat.Binary));
        }
    }
}
