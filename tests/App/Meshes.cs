/*
 * Builds test geometry. Make appends each coordinate triple as a vertex with zero normal and zero
 * colour, then each index triple as a triangle, so indices refer to positions in the vertex list.
 * Square returns the four corners of a square at height z and does not repeat the first.
 */
using g4;

namespace Tests.App
{
    /// <summary>Builds small test meshes from vertex coordinates and triangle index triples.</summary>
    static class Meshes
    {
        public static DMesh3 Make(double[][] vertices, params int[][] triangles)
        {
            var mesh = new DMesh3();
            foreach (var v in vertices)
                mesh.AppendVertex(new NewVertexInfo(new Vector3d(v[0], v[1], v[2]), Vector3f.Zero, Vector3f.Zero));
            foreach (var t in triangles)
                mesh.AppendTriangle(t[0], t[1], t[2]);
            return mesh;
        }

        public static PolyLine3d Square(double size, double z)
        {
            return new PolyLine3d(new[] { new Vector3d(0, 0, z), new Vector3d(size, 0, z), new Vector3d(size, size, z), new Vector3d(0, size, z) });
        }
    }
}
