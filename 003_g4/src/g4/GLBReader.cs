/*
 * Loads the first primitive of the first mesh in a binary glTF stream into an IMeshBuilder, with
 * optional normals, vertex colors and a per-vertex wall thickness channel. The BinaryReader and
 * TextReader overloads both funnel into the Stream overload.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Numerics;

using g4;
using System.Linq;
using SharpGLTF.Schema2;

namespace g4 {

	internal class GLBReader : IMeshReader
	{
		public IOReadResult Read(BinaryReader reader, ReadOptions options, IMeshBuilder builder)
		{
			return Read(reader.BaseStream, options, builder);
		}

		public IOReadResult Read(TextReader reader, ReadOptions options, IMeshBuilder builder)
		{
			// The whole text is read and re-encoded as UTF-8 into a memory stream for the Stream
			// overload.
			return Read(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(reader.ReadToEnd())), options, builder);
		}

		public IOReadResult Read(Stream stream, ReadOptions options, IMeshBuilder builder)
        {
			try
			{
                // The callback throws for any request for an external resource, so only content
                // held inside the stream itself can be read.
                var modelRoot = ReadContext.Create(f => throw new NotSupportedException()).ReadSchema2(stream);
				// Only the first mesh and its first primitive are used; any further meshes or
				// primitives are ignored.
				var mesh = modelRoot.LogicalMeshes[0].Primitives[0];
                List<Vector3f> vertices = mesh.GetVertexAccessor("POSITION").AsVector3Array().ToList().ConvertAll(vec3 => new Vector3f(vec3.X, vec3.Y, vec3.Z));

                List<Vector3f> normals = mesh.VertexAccessors.ContainsKey("NORMAL") ? mesh.GetVertexAccessor("NORMAL").AsVector3Array().ToList().ConvertAll(vec3 => new Vector3f(vec3.X, vec3.Y, vec3.Z)) : null;
                // COLOR_0 may hold three or four components; red, green and blue are kept.
                List<Vector3f> colors = mesh.VertexAccessors.ContainsKey("COLOR_0") ? mesh.GetVertexAccessor("COLOR_0").AsColorArray().ToList().ConvertAll(vec4 => new Vector3f(vec4.X, vec4.Y, vec4.Z)) : null;

                List<float> thicknesses = null;
                // Any failure reading _WALLTHICKNESS, such as the accessor being absent, leaves
                // thicknesses null while the mesh itself still loads.
                try
                {
                    var t = mesh.GetVertexAccessor("_WALLTHICKNESS").AsScalarArray().ToList();
                    if (t is not null)
                        thicknesses = t;
                }
                catch (Exception)
                {
                    thicknesses = null;
                }

                List<int> indices = mesh.GetIndices().ToList().ConvertAll(i => (int)i);

                if (thicknesses is not null) {
                    builder.AppendNewMesh(DMesh3Builder.Build(vertices, indices, normals, colors));
                    builder.AppendMetaData("WALLTHICKNESS", thicknesses);
                }
                else
                    builder.AppendNewMesh(DMesh3Builder.Build(vertices, indices, normals, colors));
				return new IOReadResult(IOCode.Ok, "");
            }
			catch (Exception e)
			{
				Console.WriteLine(e.Message + "\n" + e.StackTrace);
                return new IOReadResult(IOCode.FileParsingError, e.Message + "\n" + e.StackTrace);
			}
        }
    }
}
