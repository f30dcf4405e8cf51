using System;
using System.Collections.Generic;
using ag;
using g4;

namespace App.Cubes
{
    /// <summary>
    /// Creases are the edges shared by exactly two triangles whose normals turn by at least the
    /// threshold angle (the dihedral angle, in degrees). FindRidges takes those that fold outward (a ridge: the far
    /// corner of the second triangle lies behind the first triangle's plane); FindValleys does the same
    /// for the other side (a valley). Each pass replaces GetCreases() with the creases it found.
    /// </summary>
    public static class EdgeCreaseProcessor
    {
        public static void FindRidges(DMeshGeometry geometry, double angleDeg) => geometry.SetCreases(Find(geometry.GetMesh(), angleDeg, outward: true));

        public static void FindValleys(DMeshGeometry geometry, double angleDeg) => geometry.SetCreases(Find(geometry.GetMesh(), angleDeg, outward: false));

        private static List<Index2i> Find(DMesh3 mesh, double angleDeg, bool outward)
        {
            var edgeTriangles = new Dictionary<(int, int), List<int>>();
            foreach (int t in mesh.TriangleIndices())
            {
                Index3i tri = mesh.GetTriangle(t);
                foreach (var (u, v) in new[] { (tri.a, tri.b), (tri.b, tri.c), (tri.c, tri.a) })
                {
                    var key = (Math.Min(u, v), Math.Max(u, v));
                    if (!edgeTriangles.TryGetValue(key, out var list))
                        edgeTriangles[key] = list = new List<int>();
                    list.Add(t);
                }
            }

            var creases = new List<Index2i>();
            foreach (var (edge, triangles) in edgeTriangles)
            {
                if (triangles.Count != 2)
                    continue;
                Vector3d n1 = Normal(mesh, triangles[0]);
                Vector3d n2 = Normal(mesh, triangles[1]);
                if (Vector3d.AngleD(n1, n2) < angleDeg)
                    continue;
                Index3i second = mesh.GetTriangle(triangles[1]);
                int far = second.a != edge.Item1 && second.a != edge.Item2 ? second.a : second.b != edge.Item1 && second.b != edge.Item2 ? second.b : second.c;
                bool foldsOutward = (mesh.GetVertex(far) - mesh.GetVertex(edge.Item1)).Dot(n1) < 0;
                if (foldsOutward == outward)
                    creases.Add(new Index2i(edge.Item1, edge.Item2));
            }
            return creases;
        }

        private static Vector3d Normal(DMesh3 mesh, int t)
        {
            Index3i tri = mesh.GetTriangle(t);
            return (mesh.GetVertex(tri.b) - mesh.GetVertex(tri.a)).Cross(mesh.GetVertex(tri.c) - mesh.GetVertex(tri.a));
        }
    }
}
