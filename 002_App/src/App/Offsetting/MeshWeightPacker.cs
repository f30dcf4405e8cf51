/*
 * Prepares inputs for MeshWeightSolver.Relax and returns its results. Empty triangle weights are
 * replaced with defaults and the points are flattened into a coordinate array. The result holds a
 * message listing the relaxed values, the relaxed and residual lists, and a per-triangle list.
 */
using g4;
using Geometry.Meshing;
using pa;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace App.Offsetting
{
    public class MeshWeightPacker
    {
        public (string, List<double>, List<double>, List<double>) PackMeshWeights(DMesh3 mesh, List<Vector3d> points, List<double> values, List<int> boundaryIndices, int count, double factor, List<double> weights, bool flag) 
        {
            // Each boundary index must lie in [0, VertexCount), or the assignment throws.
            var boundaryVertice = new bool[mesh.VertexCount];
            for (int i = 0; i < boundaryIndices.Count; i++)
            {
                boundaryVertice[boundaryIndices[i]] = true;
            }
            // An empty weight list becomes a weight of 1 for every triangle.
            if(weights.Count==0)
            {
                weights = new List<double>(new double[mesh.TriangleCount]);
                for(int i = 0; i < mesh.TriangleCount; i ++)
                {
                    weights[i] = 1;
                }
            }

            // Points are flattened into consecutive x, y, z triples. For example, (1,2,3) and
            // (4,5,6) become [1,2,3,4,5,6].
            var verticeList = points.SelectMany(v => new List<double> { v.x, v.y, v.z }).ToList();
            var (relaxed, residuals) = MeshWeightSolver.Relax(mesh, verticeList.ToArray(), values.ToArray(), boundaryIndices.ToArray(), count, factor, weights.ToArray());

            // The last list is returned as all zeros, one per triangle.
            var triangleZeros = new List<double>(new double[mesh.TriangleCount]);

            return (StringResources.GetText29() + string.Join(StringResources.GetText10(), relaxed), relaxed, residuals, triangleZeros);
        }
    }
}
