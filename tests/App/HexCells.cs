/*
 * Builds the two stage-1 input records for a straight row of unit hex cells and wraps the stage-2
 * call for tests. Row walks the cells in order and gives one node to each integer grid point and
 * one id to each set of four nodes, so neighbouring cells share both; Struts hands a pair from Row
 * (after stage 1 has run on it) to the full Refine overload.
 */
using System.Collections.Generic;
using System.Linq;
using g4;
using Geometry.Meshing;

namespace Tests.App
{
    /// <summary>
    /// Stage 1 input for a row of unit hex cells along x. Corners follow the facets table
    /// (0–3 at z = 0, 4–7 at z = 1; faces 0/1 bottom/top, 2/3 at y = 0/1, 4/5 at x = right/left);
    /// a face shared by two cells has one id. All cells sit in group [0][0], cell k at rotation k.
    /// </summary>
    static class HexCells
    {
        static readonly int[][] Offsets = { new[] { 0, 0, 0 }, new[] { 1, 0, 0 }, new[] { 1, 1, 0 }, new[] { 0, 1, 0 }, new[] { 0, 0, 1 }, new[] { 1, 0, 1 }, new[] { 1, 1, 1 }, new[] { 0, 1, 1 } };
        static readonly int[][] Facets = { new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 3, 2, 6, 7 }, new[] { 1, 2, 6, 5 }, new[] { 0, 3, 7, 4 } };

        public static (MeshModel.MeshAttributes, MeshModel.MeshTopology) Row(int cells, int[] tags = null, params int[] marked)
        {
            var nodes = new List<Point3d>();
            var nodeIds = new Dictionary<(int, int, int), int>();
            var corners = new List<int>();
            var faces = new List<List<int>>();
            var faceIds = new Dictionary<string, int>();
            var seams = new List<List<int>>();
            for (int k = 0; k < cells; k++)
            {
                var cell = Offsets.Select(o =>
                {
                    // Keyed by grid coordinates, so the right corners of cell k and the left
                    // corners of cell k + 1 (both at x = k + 1) are one node: two cells get 12
                    // nodes, not 16.
                    var key = (k + o[0], o[1], o[2]);
                    if (!nodeIds.TryGetValue(key, out int id))
                    {
                        nodeIds[key] = id = nodes.Count;
                        nodes.Add(new Point3d(key.Item1, key.Item2, key.Item3));
                    }
                    return id;
                }).ToList();
                corners.AddRange(cell);
                seams.Add(Facets.Select(f =>
                {
                    var face = f.Select(c => cell[c]).ToList();
                    // Sorting makes the key independent of corner order, so a face reached again
                    // from the next cell still matches; the stored face keeps the order of the
                    // cell that made it. For two cells, cell 1's left face reuses id 4 and its
                    // other faces take 6–10.
                    string key = string.Join(",", face.OrderBy(n => n));
                    if (!faceIds.TryGetValue(key, out int id))
                    {
                        faceIds[key] = id = faces.Count;
                        faces.Add(face);
                    }
                    return id;
                }).ToList());
            }
            // AnchorPoints holds each node once, and SourcePoints holds eight positions per cell,
            // so shared corners repeat; null tags become all zero.
            var topology = new MeshModel.MeshTopology
            {
                AnchorPoints = nodes,
                SourcePoints = corners.Select(c => nodes[c]).ToList(),
                SeamSets = seams,
                BorderSets = faces,
                Tags = tags ?? new int[cells],
                OffsetMarks = marked,
            };
            // Visibility takes the per-cell node ids, and the one group lists the cells in row
            // order.
            var attributes = new MeshModel.MeshAttributes
            {
                NormalMarks = new int[cells],
                Colors = new int[cells],
                ColorMarks = Enumerable.Range(0, cells).ToArray(),
                Visibility = corners,
                MaterialGroupSets = new List<List<List<int>>> { new List<List<int>> { Enumerable.Range(0, cells).ToList() } },
            };
            return (attributes, topology);
        }

        /// <summary>Stage 2 with no weights or values, as its simplest caller runs it.</summary>
        public static MeshModel.MeshTopology Struts(MeshModel.MeshAttributes attributes, MeshModel.MeshTopology topology, List<double> fillFactors,
            int orderMode = 1, int offsetMode = 1, double angleLimit = 0, double minDiameter = 0.1, double? maxDiameter = null)
        {
            // A single empty list fills all five weight and value slots.
            var none = new List<double>();
            return HexMeshRefiner.Refine(attributes, topology, 0, false, minDiameter, maxDiameter, fillFactors, none, none, none, none, none, orderMode, offsetMode, angleLimit);
        }
    }
}
