using System.Collections.Generic;
using System.Linq;
using ag;
using g4;
using Mesh = Rhino.Geometry.Mesh;
using MeshFace = Rhino.Geometry.MeshFace;

namespace App.Cubes
{
    /// <summary>
    /// Rhino meshes to g4 meshes: Rhino vertex i becomes vertex i, each quad becomes the triangles
    /// (A, B, C) and (A, C, D), and vertex colours, where the Rhino mesh has one per vertex, come
    /// along as r, g, b in 0..1.
    /// </summary>
    public static class RhinoMeshConverter
    {
        public static DMesh3 ToDMesh(Mesh mesh)
        {
            bool hasColors = mesh.VertexColors.Count == mesh.Vertices.Count;
            var result = new DMesh3(false, hasColors);
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Rhino.Geometry.Point3d p = mesh.Vertices.Point3dAt(i);
                var color = hasColors ? new Vector3f(mesh.VertexColors[i].R / 255f, mesh.VertexColors[i].G / 255f, mesh.VertexColors[i].B / 255f) : Vector3f.Zero;
                result.AppendVertex(new NewVertexInfo(new Vector3d(p.X, p.Y, p.Z), Vector3f.Zero, color) { bHaveN = false, bHaveC = hasColors });
            }
            foreach (MeshFace face in mesh.Faces)
            {
                result.AppendTriangle(face.A, face.B, face.C);
                if (face.IsQuad)
                    result.AppendTriangle(face.A, face.C, face.D);
            }
            return result;
        }
    }

    public static class MeshConverter
    {
        /// <summary>
        /// A copy with the live vertices renumbered 0..n-1 in id order and the triangles after
        /// them, keeping normals and colours as the raw floats they are.
        /// </summary>
        public static DMesh3 CompactCopy(DMesh3 mesh)
        {
            var copy = new DMesh3(mesh.HasVertexNormals, mesh.HasVertexColors, mesh.HasVertexUVs);
            var newIds = new int[mesh.MaxVertexID];
            foreach (int v in mesh.VertexIndices())
            {
                var info = new NewVertexInfo(mesh.GetVertex(v),
                    mesh.HasVertexNormals ? mesh.GetVertexNormal(v) : Vector3f.Zero,
                    mesh.HasVertexColors ? mesh.GetVertexColor(v) : Vector3f.Zero);
                newIds[v] = copy.AppendVertex(info);
            }
            foreach (Index3i t in mesh.Triangles())
                copy.AppendTriangle(newIds[t.a], newIds[t.b], newIds[t.c]);
            return copy;
        }

        /// <summary>
        /// The mesh's own value of each vertex: the grey level, (r + g + b) / 3, of the colour it
        /// arrived with. A mesh without vertex colours gives no values.
        /// </summary>
        public static void SetGreyValues(DMeshGeometry geometry)
        {
            DMesh3 mesh = geometry.GetMesh();
            geometry.SetValues(mesh.HasVertexColors
                ? mesh.VertexIndices().Select(mesh.GetVertexColor).Select(c => (double)(c.x + c.y + c.z) / 3).ToList()
                : new List<double>());
        }
    }
}
