/*
 * Writes one-triangle GLB files in memory with SharpGLTF and reads them back through g4's
 * GLBReader into a DMesh3Builder. Floats turns a float array into a buffer view and an accessor.
 * Triangle assembles positions, normals, colours, optional per-vertex wall thickness and 32-bit
 * indices into a model under a scene node, and Read parses the bytes. The tests check geometry and
 * attributes, the wall thickness as builder metadata, RGBA colours, and the error code for a
 * truncated file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using g4;
using SharpGLTF.Schema2;
using Xunit;

namespace Tests.G4
{
    public class GlbReaderTests
    {
        static Accessor Floats(ModelRoot model, float[] values, DimensionType dimensions)
        {
            var accessor = model.CreateAccessor();
            // The floats are copied as their raw bytes in the machine's byte order.
            var view = model.UseBufferView(MemoryMarshal.AsBytes<float>(values).ToArray(), 0, null, 0, BufferMode.ARRAY_BUFFER);
            // Element count is the float count divided by the components per element: 9 / 3 = 3
            // for VEC3, 12 / 4 = 3 for VEC4, and 3 / 1 for SCALAR.
            accessor.SetVertexData(view, 0, values.Length / (dimensions == DimensionType.VEC4 ? 4 : dimensions == DimensionType.VEC3 ? 3 : 1), new SharpGLTF.Memory.AttributeFormat(dimensions));
            return accessor;
        }

        static byte[] Triangle(bool withThickness, bool withAlpha = false)
        {
            var model = ModelRoot.CreateModel();
            var mesh = model.CreateMesh("m");
            var primitive = mesh.CreatePrimitive();
            primitive.SetVertexAccessor("POSITION", Floats(model, new float[] { 0, 0, 0, 1, 0, 0, 0, 2, 0 }, DimensionType.VEC3));
            primitive.SetVertexAccessor("NORMAL", Floats(model, new float[] { 0, 0, 1, 0, 0, 1, 0, 0, 1 }, DimensionType.VEC3));
            // With alpha, vertex 1 is (0, 1, 0, 0.5), and the reader is expected to keep just (0,
            // 1, 0).
            primitive.SetVertexAccessor("COLOR_0", withAlpha
                ? Floats(model, new float[] { 1, 0, 0, 1, 0, 1, 0, 0.5f, 0, 0, 1, 1 }, DimensionType.VEC4)
                : Floats(model, new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, DimensionType.VEC3));
            if (withThickness)
                primitive.SetVertexAccessor("_WALLTHICKNESS", Floats(model, new float[] { 0.5f, 0.25f, 2 }, DimensionType.SCALAR));
            var indices = model.CreateAccessor();
            var view = model.UseBufferView(MemoryMarshal.AsBytes<uint>(new uint[] { 0, 1, 2 }).ToArray(), 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER);
            // Three 32-bit indices forming the one triangle 0, 1, 2.
            indices.SetIndexData(view, 0, 3, IndexEncodingType.UNSIGNED_INT);
            primitive.SetIndexAccessor(indices);
            model.UseScene("s").CreateNode("n").Mesh = mesh;
            var stream = new MemoryStream();
            model.WriteGLB(stream);
            return stream.ToArray();
        }

        static (IOReadResult, DMesh3Builder) Read(byte[] bytes)
        {
            var builder = new DMesh3Builder();
            var result = new GLBReader().Read(new BinaryReader(new MemoryStream(bytes)), new ReadOptions(), builder);
            return (result, builder);
        }

        [Fact]
        public void GlbWithWallThicknessGivesMeshAndMetadata()
        {
            var (result, builder) = Read(Triangle(withThickness: true));

            Assert.Equal(IOCode.Ok, result.code);
            DMesh3 mesh = Assert.Single(builder.Meshes);
            Assert.Equal(3, mesh.VertexCount);
            Assert.Equal(new Index3i(0, 1, 2), mesh.GetTriangle(0));
            Assert.Equal(new Vector3d(0, 2, 0), mesh.GetVertex(2));
            Assert.Equal(new Vector3f(0, 0, 1), mesh.GetVertexNormal(1));
            Assert.Equal(new Vector3f(0, 1, 0), mesh.GetVertexColor(1));
            // Metadata is indexed by mesh, here mesh 0, and holds the values as floats in vertex
            // order.
            Assert.Equal(new List<float> { 0.5f, 0.25f, 2 }, builder.Metadata[0]["WALLTHICKNESS"]);
        }

        [Fact]
        public void GlbWithoutWallThicknessHasNoMetadata()
        {
            var (result, builder) = Read(Triangle(withThickness: false));

            Assert.Equal(IOCode.Ok, result.code);
            Assert.Equal(1, Assert.Single(builder.Meshes).TriangleCount);
            // Mesh 0 still gets a metadata entry, only an empty one.
            Assert.Empty(builder.Metadata[0]);

            // Colours with an alpha component load too, as their red, green and blue.
            (result, builder) = Read(Triangle(withThickness: false, withAlpha: true));
            Assert.Equal(IOCode.Ok, result.code);
            Assert.Equal(new Vector3f(0, 1, 0), Assert.Single(builder.Meshes).GetVertexColor(1));
        }

        [Fact]
        public void BrokenStreamIsAParsingError()
        {
            var bytes = Triangle(withThickness: false);
            // Keeping half the bytes cuts the file short; the reader reports a parsing error and
            // builds no mesh.
            var (result, builder) = Read(bytes.Take(bytes.Length / 2).ToArray());

            Assert.Equal(IOCode.FileParsingError, result.code);
            Assert.Empty(builder.Meshes);
        }
    }
}
