using System;
using System.Collections.Generic;
using System.Linq;
using g4;

namespace Geometry.Meshing
{
    /// <summary>
    /// Relaxes a scalar field over a mesh by Jacobi steps: every vertex that is not held fixed moves,
    /// by the fraction factor, toward the weighted mean of its edge neighbours. An edge weighs the
    /// summed weights of the triangles on it divided by its length (zero-length edges are left out).
    /// </summary>
    public static class MeshWeightSolver
    {
        /// <param name="xyz">Vertex positions as x, y, z triples, indexed by vertex id.</param>
        /// <param name="values">The starting value of each vertex.</param>
        /// <param name="boundary">Vertices held at their starting value.</param>
        /// <param name="count">How many steps are taken.</param>
        /// <param name="weights">One weight per triangle.</param>
        /// <returns>The value of each vertex after the steps, and how far each one still is from its
        /// neighbours' weighted mean (0 for a fixed vertex or one without neighbours).</returns>
        public static (List<double>, List<double>) Relax(DMesh3 mesh, double[] xyz, double[] values, int[] boundary, int count, double factor, double[] weights)
        {
            int n = mesh.VertexCount;
            var neighbours = new Dictionary<int, double>[n];
            for (int v = 0; v < n; v++)
                neighbours[v] = new Dictionary<int, double>();
            foreach (int t in mesh.TriangleIndices())
            {
                Index3i tri = mesh.GetTriangle(t);
                foreach (var (a, b) in new[] { (tri.a, tri.b), (tri.b, tri.c), (tri.c, tri.a) })
                {
                    double length = new Vector3d(xyz[3 * a] - xyz[3 * b], xyz[3 * a + 1] - xyz[3 * b + 1], xyz[3 * a + 2] - xyz[3 * b + 2]).Length;
                    if (length == 0)
                        continue;
                    neighbours[a][b] = neighbours[a].GetValueOrDefault(b) + weights[t] / length;
                    neighbours[b][a] = neighbours[b].GetValueOrDefault(a) + weights[t] / length;
                }
            }

            var fixedVertices = new HashSet<int>(boundary);
            double[] current = (double[])values.Clone();
            double[] residual = new double[n];
            for (int step = 0; step <= count; step++)
            {
                double[] next = (double[])current.Clone();
                for (int v = 0; v < n; v++)
                {
                    double weightSum = neighbours[v].Values.Sum();
                    if (fixedVertices.Contains(v) || weightSum == 0)
                        continue;
                    double mean = neighbours[v].Sum(e => e.Value * current[e.Key]) / weightSum;
                    residual[v] = mean - current[v];
                    next[v] = current[v] + factor * residual[v];
                }
                // The last pass only measures what is left.
                if (step < count)
                    current = next;
            }
            return (current.ToList(), residual.ToList());
        }

        /// <summary>
        /// Spreads a weight of 1 from the given vertices: they are held at 1, every other vertex
        /// starts at 0, and as many full steps are taken as the mesh has vertices. The result is
        /// indexed by vertex id.
        /// </summary>
        public static List<double> Solve(DMesh3 mesh, List<int> vertexIds)
        {
            double[] xyz = mesh.Vertices().SelectMany(v => new[] { v.x, v.y, v.z }).ToArray();
            double[] values = new double[mesh.VertexCount];
            foreach (int v in vertexIds)
                values[v] = 1;
            double[] weights = Enumerable.Repeat(1.0, mesh.TriangleCount).ToArray();
            return Relax(mesh, xyz, values, vertexIds.ToArray(), mesh.VertexCount, 1.0, weights).Item1;
        }
    }
}
