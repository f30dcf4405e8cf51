/*
 * Builds flat, concentric toolpath rings inside the first polyline. A step size comes from the
 * tool radius through GetOffsetLineParameters. The outline is offset inward with round joins, and
 * the longest path of each level is kept. Every ring is dropped to a single height below the
 * outline's lowest point, then simplified and passed to FinishRings. The second method repeats
 * this pipeline with a radius averaged from per-vertex radii.
 */
using Clipper2Lib;
using g4;
using Geometry.Meshing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Offsetting
{
    public class MeshContourOffsetter
    {
        public List<PolyLine3d> OffsetPolylines(List<PolyLine3d> polylines, double toolRadius, double range = 10, bool output = true)
        {
            List<double> zValues = new List<double>();

            // Only the first polyline is read. Its lowest z becomes the base height for every
            // ring.
            foreach (var point in polylines[0])
            {
                zValues.Add(point.z);
            }
            double minZ = zValues.Min();

            var lineParameter = MeshLabelingHelpers.GetOffsetLineParameters(toolRadius);
            // The largest centroid-to-vertex distance bounds how many inward steps are allowed.
            double maxDistance = 0;
            var center = polylines[0].GetCentroid();
            foreach (var vertex in polylines[0])
            {
                double distance = PathConverter.Distance(center, vertex);
                if (distance > maxDistance) maxDistance = distance;
            }

            // Both offsets divide the radius by divisors from GetOffsetLineParameters.
            // maxOffsetTool is the distance of each inward pass, and dh, twice the smaller offset,
            // is how far the rings sit below minZ.
            var minOffsetTool = toolRadius / lineParameter.OffsetDivisor;
            var maxOffsetTool = toolRadius / lineParameter.StepDivisor;
            var dh = 2 * minOffsetTool;

            // For example, a range of 10 and a step of 0.5 give 20 passes. If maxDistance is 6,
            // then 20 × 0.5 = 10 exceeds it, so times becomes (int)(6 / 0.5) = 12. This cap can
            // reduce times to 0 when maxDistance is less than one step.
            int times = Math.Max(1, (int)(range / maxOffsetTool));

            if (times * maxOffsetTool > maxDistance)
            {
                times = (int)(maxDistance / maxOffsetTool);
            }

            PathD outlinePath = PathConverter.ToPath(polylines[0]);
            PathsD outlinePaths = new PathsD();
            outlinePaths.Add(outlinePath);
            // The outline is wrapped as a single-path set. OffsetInward yields one group of paths
            // per level.
            var levels = MeshLabelingHelpers.PolylineOps.OffsetInward(outlinePaths, maxOffsetTool, times, JoinType.Round);

            List<PolyLine3d> rings = new List<PolyLine3d>();
            foreach (var level in levels)
            {
                var levelPaths = new List<PolyLine3d>();
                foreach (PathD pathD in level)
                {
                    var toolpath = PathConverter.ToPolyline(pathD);
                    levelPaths.Add(toolpath);
                }

                // When a level splits into several paths, only the longest by total length is
                // kept. Each level therefore adds at most one ring, and empty levels add none.
                if (levelPaths.Any())
                {
                    PolyLine3d tool = levelPaths.OrderByDescending(a => a.GetTotalLength()).First();
                    rings.Add(tool);
                }
            }

            foreach (var pl in rings)
            {
                // Vector3d is a struct, so the modified copy must be written back into pl[i]. The
                // result is that all rings lie on the plane z = minZ − dh.
                for (int i = 0; i < pl.Count(); i++)
                {
                    Vector3d node = pl[i];
                    node.z = minZ - dh;
                    pl[i] = node;
                }
                // Simplification uses a fixed tolerance of 0.05 on each ring in place.
                PathConverter.Simplify(pl, 0.05);
            }

            return MeshLabelingHelpers.PolylineOps.FinishRings(rings, true, false);
        }

        public List<PolyLine3d> OffsetMeshPolylines(DMesh3 mesh, List<double> toolRadii, List<PolyLine3d> polylines, double range = 10, bool output = true)
        {
            List<PolyLine3d> toolpaths = new List<PolyLine3d>();

            // The radius defaults to 2. toolRadii is used, as its average, only when it holds one
            // radius per mesh vertex. The mesh serves only for this null check and vertex count.
            double tool_R = 2;
            // A null mesh returns an empty list before the polylines are touched.
            if (mesh == null) return toolpaths;
            if (toolRadii.Count == mesh.VertexCount)
            {
                tool_R = toolRadii.Average();
            }

            List<double> zValues = new List<double>();

            foreach (var point in polylines[0])
            {
                zValues.Add(point.z);
            }
            double minZ = zValues.Min();

            // From here the steps match OffsetPolylines, with tool_R as the radius.
            var lineParameter = MeshLabelingHelpers.GetOffsetLineParameters(tool_R);
            double maxDistance = 0;
            var center = polylines[0].GetCentroid();
            foreach (var vertex in polylines[0])
            {
                double distance = PathConverter.Distance(center, vertex);
                if (distance > maxDistance) maxDistance = distance;
            }

            var minOffsetTool = tool_R / lineParameter.OffsetDivisor;
            var maxOffsetTool = tool_R / lineParameter.StepDivisor;
            var dh = 2 * minOffsetTool;

            int times = Math.Max(1, (int)(range / maxOffsetTool));

            if (times * maxOffsetTool > maxDistance)
            {
                times = (int)(maxDistance / maxOffsetTool);
            }

            PathD outlinePath = PathConverter.ToPath(polylines[0]);
            PathsD outlinePaths = new PathsD();
            outlinePaths.Add(outlinePath);
            var levels = MeshLabelingHelpers.PolylineOps.OffsetInward(outlinePaths, maxOffsetTool, times, JoinType.Round);

            List<PolyLine3d> rings = new List<PolyLine3d>();
            foreach (var level in levels)
            {
                var levelPaths = new List<PolyLine3d>();
                foreach (PathD pathD in level)
                {
                    var toolpath = PathConverter.ToPolyline(pathD);
                    levelPaths.Add(toolpath);

                }
                if (levelPaths.Any())
                {
                    PolyLine3d tool = levelPaths.OrderByDescending(a => a.GetTotalLength()).First();
                    rings.Add(tool);
                }
            }

            foreach (var pl in rings)
            {
                for (int i = 0; i < pl.Count(); i++)
                {
                    Vector3d node = pl[i];
                    node.z = minZ - dh;
                    pl[i] = node;
                }
                PathConverter.Simplify(pl, 0.05);
            }

            toolpaths = MeshLabelingHelpers.PolylineOps.FinishRings(rings, true, false);

            return toolpaths;
        }
    }
}
