/*
 * Labels groups of mesh triangles by how each triangle's centroid sits relative to a line paired
 * with it, and chains line segments or polylines into longer polylines. Each labeling method takes
 * triangle groups and their lines from helpers that share one group order. It measures
 * area-weighted slopes and gives one label per group: 1 for steep or mixed, 2 for flat, 3 for up,
 * 4 for down. The averaging methods move values between vertices and triangles. The chaining
 * methods greedily join pieces whose endpoints fall within a tolerance, and the simplify methods
 * thin polylines by recursive farthest-point splitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using g4;
using pa;

namespace Geometry.Meshing {
    public partial class MeshLabelingHelpers {
        public partial class PolylineOps {
            /// <summary>
            /// Returns three per-group label lists in the order triangles, indices, lines, so a
            /// group's label is repeated once for each of its triangles, its index entries and its
            /// lines. Triangle t of a group is paired with lines[t] of the same group. The line
            /// list must therefore have at least as many entries as the triangle list, or the loop
            /// throws.
            /// </summary>
            public static (List<List<int>>, List<List<int>>, List<List<int>>) ClassifyTriangleLabels(DMesh3 mesh, double steepAreaFraction = 0.05, double slopeThreshold = 10.0, double majorityFraction = 0.5001, bool option1 = false, bool option2 = false) {

                List<List<int>> triangleLabels = new List<List<int>>();
                List<List<int>> indexLabels = new List<List<int>>();
                List<List<int>> lineLabels = new List<List<int>>();

                Vector3d up = new Vector3d(0, 0, 1);

                // The three helper results are read by the same groupIndex, so they must list the
                // groups in the same order and have the same count.
                List<List<int>> groups = TriangleGroups(mesh);
                List<List<Line3d>> groupLines = GroupLines(mesh);
                List<List<int>> groupIndices = GroupIndices(mesh);

                for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++) {
                    List<int> triangles = groups[groupIndex];
                    List<Line3d> lines = groupLines[groupIndex];
                    List<int> indices = groupIndices[groupIndex];

                    double steepArea = 0;
                    List<double> slopes = new List<double>();
                    List<double> lineSlopes = new List<double>();

                    // areas[s] is read beside slopes[s] in the vote below, so it must hold one
                    // area per triangle, in the order of triangles.
                    List<double> areas = TriangleAreas(mesh, triangles);

                    List<int> triangleLabel = new List<int>();
                    List<int> lineLabel = new List<int>();
                    List<int> indexLabel = new List<int>();

                    for (int t = 0; t < triangles.Count; t++) {
                        Line3d line = lines[t];

                        Vector3d lineDirection = line.Direction;
                        Vector3d centroid = mesh.GetTriCentroid(triangles[t]);
                        // toLine runs from the centroid to its nearest point on the paired line.
                        // Its angle to +Z is what decides the up, down or flat vote.
                        Vector3d toLine = line.ClosestPoint(centroid) - centroid;
                        lineDirection.Normalize();
                        toLine.Normalize();

                        // Vector3d.AngleD gives 0 to 180 degrees, so 90 minus it runs from +90
                        // (straight up) through 0 (horizontal) to -90 (straight down). For
                        // example, a vector 30 degrees above the horizontal has AngleD 60 and
                        // slope 30.
                        double toLineAngle = Vector3d.AngleD(toLine, up);
                        double lineAngle = Vector3d.AngleD(lineDirection, up);

                        double slope = 90 - toLineAngle;
                        double lineSlope = 90 - lineAngle;

                        slopes.Add(slope);
                        lineSlopes.Add(lineSlope);

                        double area = mesh.GetTriArea(triangles[t]);

                        // A line counts as steep when its direction is within 10 degrees of +Z
                        // (slope 80 or more), or points downward by 45 degrees or more (slope -45
                        // or less). Only those triangles' areas add to steepArea.
                        if (lineSlope >= 80 || lineSlope <= -45) {
                            steepArea += area;
                        }

                    }

                    // A group with zero total area gives NaN, which fails this test and goes on to
                    // the direction vote.
                    if (steepArea / areas.Sum() >= steepAreaFraction) {
                        // Example: group areas 2, 3 and 5 give a total of 10. With the default
                        // fraction of 0.05, a steep area of 0.5 or more labels the whole group 1,
                        // and the slope vote is skipped.
                        triangleLabel = Enumerable.Repeat(1, triangles.Count).ToList();

                        lineLabel = Enumerable.Repeat(1, lines.Count).ToList();

                        indexLabel = Enumerable.Repeat(1, indices.Count).ToList();
                    }
                    else {

                        double downArea = 0;
                        double flatArea = 0;
                        double upArea = 0;

                        // Each triangle's area goes to exactly one bucket. Slopes exactly at plus
                        // or minus slopeThreshold count as flat, since both comparisons are
                        // strict.
                        for (int s = 0; s < slopes.Count(); s++) {
                            if (slopes[s] < (-slopeThreshold)) {
                                downArea += areas[s];
                            }
                            else if (slopes[s] > slopeThreshold) {
                                upArea += areas[s];
                            }
                            else {
                                flatArea += areas[s];
                            }
                        }

                        // With the default 0.5001, a bucket needs strictly more than half the
                        // total area. In the 2, 3, 5 example, an up area of exactly 5 misses the
                        // needed 5.001. Because of this, at most one bucket can pass, unless
                        // majorityFraction is set to 0.5 or less; then the up, down, flat order of
                        // checks decides.
                        double majorityArea = areas.Sum() * majorityFraction;

                        if (upArea >= majorityArea) {
                            triangleLabel = Enumerable.Repeat(3, triangles.Count).ToList();

                            lineLabel = Enumerable.Repeat(3, lines.Count).ToList();

                            indexLabel = Enumerable.Repeat(3, indices.Count).ToList();
                        }
                        else if (downArea >= majorityArea) {
                            triangleLabel = Enumerable.Repeat(4, triangles.Count).ToList();

                            lineLabel = Enumerable.Repeat(4, lines.Count).ToList();

                            indexLabel = Enumerable.Repeat(4, indices.Count).ToList();
                        }
                        else if (flatArea >= majorityArea) {
                            triangleLabel = Enumerable.Repeat(2, triangles.Count).ToList();

                            lineLabel = Enumerable.Repeat(2, lines.Count).ToList();

                            indexLabel = Enumerable.Repeat(2, indices.Count).ToList();
                        }
                        else {
                            // No bucket holds a majority, so the mixed group gets the same label 1
                            // as a steep one.
                            triangleLabel = Enumerable.Repeat(1, triangles.Count).ToList();
                            lineLabel = Enumerable.Repeat(1, lines.Count).ToList();
                            indexLabel = Enumerable.Repeat(1, indices.Count).ToList();
                        }

                    }

                    triangleLabels.Add(triangleLabel);
                    lineLabels.Add(lineLabel);
                    indexLabels.Add(indexLabel);
                }



                // The tuple order is triangles, indices, lines, which differs from the order the
                // lists are declared in. Callers must deconstruct it in this order.
                return (triangleLabels, indexLabels, lineLabels);

            }
            /// <summary>
            /// Runs the same per-group steep test and slope vote as ClassifyTriangleLabels, then
            /// turns the group labels into one label per mesh triangle. The list follows
            /// mesh.TriangleIndices() order, and a triangle in no group gets 0.
            /// </summary>
            public static List<int> ClassifyTriangleIds(DMesh3 mesh, bool flag, double steepAreaFraction = 0.05, double slopeThreshold = 10.0, double majorityFraction = 0.5001) {

                List<List<int>> groupLabels = new List<List<int>>();

                Vector3d up = new Vector3d(0, 0, 1);

                List<List<int>> groups = TriangleGroups(mesh);
                List<List<Line3d>> groupLines = GroupLines(mesh);

                for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++) {
                    List<int> triangles = groups[groupIndex];
                    List<Line3d> lines = groupLines[groupIndex];

                    double steepArea = 0;
                    List<double> slopes = new List<double>();
                    List<double> lineSlopes = new List<double>();

                    List<double> areas = TriangleAreas(mesh, triangles);

                    List<int> label = new List<int>();

                    for (int t = 0; t < triangles.Count; t++) {
                        Line3d line = lines[t];

                        Vector3d lineDirection = line.Direction;
                        Vector3d centroid = mesh.GetTriCentroid(triangles[t]);
                        Vector3d toLine = line.ClosestPoint(centroid) - centroid;
                        lineDirection.Normalize();
                        toLine.Normalize();

                        double toLineAngle = Vector3d.AngleD(toLine, up);
                        double lineAngle = Vector3d.AngleD(lineDirection, up);

                        double slope = 90 - toLineAngle;
                        double lineSlope = 90 - lineAngle;

                        slopes.Add(slope);
                        lineSlopes.Add(lineSlope);

                        double area = mesh.GetTriArea(triangles[t]);

                        if (lineSlope >= 80 || lineSlope <= -45) {
                            steepArea += area;
                        }

                    }

                    // A total area of zero gives NaN here, which fails the test, so such a group
                    // falls through to the direction vote.
                    if (steepArea / areas.Sum() >= steepAreaFraction) {
                        label = Enumerable.Repeat(1, triangles.Count).ToList();
                    }
                    else {

                        double downArea = 0;
                        double flatArea = 0;
                        double upArea = 0;

                        for (int s = 0; s < slopes.Count(); s++) {
                            if (slopes[s] < (-slopeThreshold)) {
                                downArea += areas[s];
                            }
                            else if (slopes[s] > slopeThreshold) {
                                upArea += areas[s];
                            }
                            else {
                                flatArea += areas[s];
                            }
                        }

                        double majorityArea = areas.Sum() * majorityFraction;

                        if (upArea >= majorityArea) {
                            label = Enumerable.Repeat(3, triangles.Count).ToList();
                        }
                        else if (downArea >= majorityArea) {
                            label = Enumerable.Repeat(4, triangles.Count).ToList();
                        }
                        else if (flatArea >= majorityArea) {
                            label = Enumerable.Repeat(2, triangles.Count).ToList();
                        }
                        else {
                            label = Enumerable.Repeat(1, triangles.Count).ToList();
                        }

                    }

                    groupLabels.Add(label);
                }



                // Pairing by position relies on Flatten laying out the labels in the same order as
                // the triangle ids they were built from.
                List<int> flatTriangles = Flatten(groups);
                List<int> flatLabels = Flatten(groupLabels);

                List<int> result = new List<int>();

                Dictionary<int, int> labelByTriangle = new Dictionary<int, int>();

                for (int i = 0; i < flatTriangles.Count; i++) {
                    // A triangle id found in more than one group keeps the label of its last
                    // occurrence, because the indexer overwrites.
                    labelByTriangle[flatTriangles[i]] = flatLabels[i];
                }


                // The result is positional in iteration order. If the mesh has gaps in its
                // triangle ids, result[k] is not the label of triangle id k.
                foreach (int triangleId in mesh.TriangleIndices()) {
                    if (labelByTriangle.TryGetValue(triangleId, out int triangleLabel)) {
                        result.Add(triangleLabel);
                    }
                    else {
                        result.Add(0);
                    }
                }


                return result;

            }

            /// <summary>
            /// Gives one value per triangle, in TriangleIndices order, as the plain mean of its
            /// three corner values. values is indexed by vertex id. For example, corners holding 1,
            /// 2 and 6 give 3.
            /// </summary>
            public static List<double> TriangleAverageScalars(DMesh3 mesh, List<double> values) {

                List<double> result = new List<double>();

                foreach (int triangleId in mesh.TriangleIndices()) {
                    Index3i triangle = mesh.GetTriangle(triangleId);

                    double average = (values[triangle.a] + values[triangle.b] + values[triangle.c]) / 3;

                    result.Add(average);

                }

                return result;

            }

            /// <summary>
            /// Despite the name, this goes the other way from the overload below. It returns one
            /// value per vertex, mixing the values of the triangles around that vertex, and values
            /// is indexed by triangle id.
            /// </summary>
            public static List<double> TriangleAverageVectors(DMesh3 mesh, List<double> values) {

                List<double> result = new List<double>();

                foreach (int vertexId in mesh.VertexIndices()) {
                    List<int> triangleIds = new List<int>();
                    List<double> triangleAreas = new List<double>();

                    // The ids and areas are gathered in step, so weights[i] below belongs to
                    // triangleIds[i].
                    foreach (int triangleId in mesh.VtxTrianglesItr(vertexId)) {
                        triangleIds.Add(triangleId);
                        triangleAreas.Add(mesh.GetTriArea(triangleId));
                    }

                    // The vertex result is the sum of each triangle value times its weight. It is
                    // an area-weighted mean only when NormalizeWeights returns weights summing to
                    // 1. A vertex with no triangles yields 0.
                    List<double> weights = NormalizeWeights(triangleAreas);

                    double sum = 0;

                    for (int i = 0; i < triangleIds.Count; i++) {

                        sum += values[triangleIds[i]] * weights[i];

                    }

                    result.Add(sum);
                }

                return result;

            }

            /// <summary>
            /// The vector form of TriangleAverageScalars: one vector per triangle, the mean of its
            /// three corner vectors, with values indexed by vertex id.
            /// </summary>
            public static List<Vector3d> TriangleAverageVectors(DMesh3 mesh, List<Vector3d> values) {

                List<Vector3d> result = new List<Vector3d>();

                foreach (int triangleId in mesh.TriangleIndices()) {
                    Index3i triangle = mesh.GetTriangle(triangleId);

                    Vector3d average = (values[triangle.a] + values[triangle.b] + values[triangle.c]) / 3;

                    result.Add(average);

                }

                return result;

            }

            /// <summary>
            /// The vector form of the scalar vertex blend: each vertex gets its triangles' vectors,
            /// weighted by the NormalizeWeights result of their areas. values is indexed by
            /// triangle id, and a vertex with no triangles yields Vector3d.Zero.
            /// </summary>
            public static List<Vector3d> VertexAreaWeightedVectors(DMesh3 mesh, List<Vector3d> values) {

                List<Vector3d> result = new List<Vector3d>();

                foreach (int vertexId in mesh.VertexIndices()) {
                    List<int> triangleIds = new List<int>();
                    List<double> triangleAreas = new List<double>();

                    foreach (int triangleId in mesh.VtxTrianglesItr(vertexId)) {
                        triangleIds.Add(triangleId);
                        triangleAreas.Add(mesh.GetTriArea(triangleId));
                    }

                    List<double> weights = NormalizeWeights(triangleAreas);

                    Vector3d sum = Vector3d.Zero;

                    for (int i = 0; i < triangleIds.Count; i++) {

                        sum += values[triangleIds[i]] * weights[i];

                    }

                    result.Add(sum);
                }

                return result;

            }

            /// <summary>
            /// Gathers the corner vertex ids of the selected triangles, shared corners included,
            /// and keeps one of each. These go to MeshWeightSolver.Solve, and the per-vertex result
            /// is averaged onto triangles.
            /// </summary>
            public static List<double> SelectedVertexScalars(DMesh3 mesh, List<int> triangleIds) {

                List<int> vertexIds = new List<int>();
                foreach (int triangleId in triangleIds) {
                    Index3i triangle = mesh.GetTriangle(triangleId);
                    vertexIds.Add(triangle.a);
                    vertexIds.Add(triangle.b);
                    vertexIds.Add(triangle.c);
                }

                (string, HashSet<int>, List<bool>) analysis = FindDuplicates<int>(vertexIds);
                // Only the set from the analysis is used here. Its enumeration order, not the
                // order the triangles were given, sets the order passed to the solver.
                HashSet<int> uniqueVertices = analysis.Item2;

                List<int> uniqueVertexList = uniqueVertices.ToList();

                var vertexValues = MeshWeightSolver.Solve(mesh, uniqueVertexList);

                // The solver's output is indexed by vertex id in TriangleAverageScalars, so the
                // returned list covers every triangle of the mesh, not only the selected ones.
                return TriangleAverageScalars(mesh, vertexValues);
            }

            /// <summary>
            /// Delegates to g4's EpsilonEqual, which compares the two vectors component by
            /// component against epsilon.
            /// </summary>
            public static bool AreEpsilonEqual(Vector3d first, Vector3d second, double epsilon = double.MinValue) {
                return first.EpsilonEqual(second, epsilon);
            }

            /// <summary>
            /// Rebuilds the polyline from a copied vertex array with the new vertex at index, and
            /// assigns the new instance through ref. Each call costs time in proportion to the
            /// vertex count.
            /// </summary>
            public static void InsertVertexAt(ref PolyLine3d polyline, int index, Vector3d vertex) {
                var vertices = (new List<Vector3d>(polyline.ToArray()));
                vertices.Insert(index, vertex);
                Vector3d[] vertexArray = vertices.ToArray();
                polyline = new PolyLine3d(vertexArray);
                return;
            }

            /// <summary>
            /// Greedy chaining: take any unused line as a seed, then keep attaching any unused line
            /// whose endpoint touches either end of the chain. A chain stops when a full pass
            /// attaches nothing. At a junction only one branch continues, and the others later
            /// start chains of their own. The work grows with the square of the line count.
            /// </summary>
            public static List<PolyLine3d> ChainLinesIntoPolylines(List<Line3d> lines, double tolerance = 0.001) {
                if (lines == null || lines.Count == 0) {
                    return new List<PolyLine3d>();
                }

                List<PolyLine3d> result = new List<PolyLine3d>();
                // Lines that compare equal under Line3d equality collapse to one entry. Seeds are
                // taken in the set's enumeration order, not necessarily input order.
                HashSet<Line3d> remaining = new HashSet<Line3d>(lines);

                while (remaining.Count > 0) {
                    PolyLine3d polyline = new PolyLine3d();

                    var seed = remaining.First();
                    remaining.Remove(seed);

                    polyline.AppendVertex(seed.PointAt(0));
                    polyline.AppendVertex(seed.PointAt(1.0));

                    bool extended;
                    // After each attachment the scan restarts on a fresh snapshot, since the
                    // chain's ends have moved and remaining has changed.
                    do {
                        extended = false;

                        foreach (var line in remaining.ToList()) {

                            if (TryAttachLine(ref polyline, line, tolerance)) {
                                remaining.Remove(line);

                                extended = true;

                                break;
                            }

                        }

                    } while (extended);

                    // A seed that nothing attaches to is still emitted as a two-vertex polyline.
                    result.Add(polyline);

                }

                return result;
            }

            /// <summary>
            /// Same greedy chaining as ChainLinesIntoPolylines, also returning the labels of the
            /// lines in each chain. A null or empty input, or label and line counts that differ,
            /// yields two empty lists.
            /// </summary>
            public static (List<PolyLine3d>, List<List<int>>) ChainLabeledLines(List<Line3d> lines, List<int> labels, double tolerance = 0.001) {
                if (lines == null || lines.Count == 0 || labels == null || labels.Count != lines.Count) {
                    return (new List<PolyLine3d>(), new List<List<int>>());
                }

                List<PolyLine3d> polylines = new List<PolyLine3d>();
                List<List<int>> polylineLabels = new List<List<int>>();
                // If equal lines appear more than once, the label of the last one wins, because
                // the indexer overwrites.
                Dictionary<Line3d, int> labelByLine = new Dictionary<Line3d, int>();
                HashSet<Line3d> remaining = new HashSet<Line3d>(lines);

                // Map lines to labels
                for (int i = 0; i < lines.Count; i++) {
                    labelByLine[lines[i]] = labels[i];
                }

                while (remaining.Count > 0) {
                    PolyLine3d polyline = new PolyLine3d();
                    // Labels go in the order lines were attached, not in vertex order along the
                    // polyline. A line prepended at the start still has its label added at the
                    // end.
                    List<int> chainLabels = new List<int>();
                    var seed = remaining.First();
                    remaining.Remove(seed);

                    polyline.AppendVertex(seed.PointAt(0));
                    polyline.AppendVertex(seed.PointAt(1.0));
                    chainLabels.Add(labelByLine[seed]); // Use the label of the seed line

                    bool extended;
                    do {
                        extended = false;

                        foreach (var line in remaining.ToList()) {
                            if (TryAttachLine(ref polyline, line, tolerance)) {
                                remaining.Remove(line);
                                chainLabels.Add(labelByLine[line]); // Append labels as lines are added
                                extended = true;
                                break;
                            }
                        }

                    } while (extended);

                    polylines.Add(polyline);
                    polylineLabels.Add(chainLabels);
                }

                return (polylines, polylineLabels);
            }

            /// <summary>
            /// Maps a point to an integer cell by flooring each coordinate over cellSize. Flooring
            /// keeps negative points in their own cell: with cellSize 1, x = 2.5 maps to 2 and x =
            /// -0.5 maps to -1.
            /// </summary>
            private static GridCell ToGridCell(Vector3d point, double cellSize) {
                return new GridCell(
                    (int)Math.Floor(point.x / cellSize),
                    (int)Math.Floor(point.y / cellSize),
                    (int)Math.Floor(point.z / cellSize)
                );
            }

            /// <summary>
            /// Chains lines using a spatial hash of endpoints, with the cell size equal to the
            /// tolerance, so each lookup checks only nearby cells instead of every line. Seeds are
            /// taken in input order. Null inputs or mismatched counts give empty lists, and an
            /// empty input gives empty lists through the loops.
            /// </summary>
            public static (List<PolyLine3d>, List<List<int>>) GroupLinesByProximity(List<Line3d> lines, List<int> labels, double tolerance = 1e-6) {

                if (lines == null || labels == null || lines.Count != labels.Count) {
                    return (new List<PolyLine3d>(), new List<List<int>>());
                }

                HashSet<int> used = new HashSet<int>();
                List<PolyLine3d> polylines = new List<PolyLine3d>();
                List<List<int>> polylineLabels = new List<List<int>>();

                // Each line is registered under the cells of both its endpoints. A line whose two
                // ends share a cell appears twice in that cell's list.
                Dictionary<GridCell, List<(int, Vector3d)>> grid = new Dictionary<GridCell, List<(int, Vector3d)>>();

                for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++) {
                    Line3d line = lines[lineIndex];
                    Vector3d start = line.PointAt(0).ToVector3d();
                    Vector3d end = line.PointAt(1).ToVector3d();

                    foreach (var point in new[] { start, end }) {
                        GridCell cell = ToGridCell(point, tolerance);
                        if (!grid.ContainsKey(cell)) {
                            grid[cell] = new List<(int, Vector3d)>();
                        }
                        grid[cell].Add((lineIndex, point));
                    }
                }

                // used marks every line already placed in some chain, so each line lands in
                // exactly one output polyline.
                for (int seedIndex = 0; seedIndex < lines.Count; seedIndex++) {
                    if (!used.Contains(seedIndex)) {
                        Line3d seedLine = lines[seedIndex];
                        PolyLine3d polyline = new PolyLine3d();
                        List<int> chainLabels = new List<int>();

                        Vector3d seedStart = seedLine.PointAt(0).ToVector3d();
                        Vector3d seedEnd = seedLine.PointAt(1).ToVector3d();
                        polyline.AppendVertex(seedStart);
                        polyline.AppendVertex(seedEnd);
                        used.Add(seedIndex);
                        chainLabels.Add(labels[seedIndex]);

                        // The frontier grows both ends of the chain. The flag true means the
                        // endpoint is the chain's end, so matches are appended, and false means
                        // its start, so matches go in at index 0.
                        Queue<(Vector3d, bool)> frontier = new Queue<(Vector3d, bool)>();
                        frontier.Enqueue((seedEnd, true));
                        frontier.Enqueue((seedStart, false));

                        while (frontier.Count > 0) {
                            // Example: the seed runs from (0,0,0) to (1,0,0). Dequeuing ((1,0,0),
                            // true) finds a candidate starting at (1,0,0) and ending at (1,1,0).
                            // It appends (1,1,0) and enqueues ((1,1,0), true) so the chain keeps
                            // growing from there.
                            var (endpoint, atEnd) = frontier.Dequeue();

                            bool attached = false;
                            // Only the cells NeighborCells gives for the endpoint's cell are
                            // searched. The match itself is an exact distance test, strictly under
                            // tolerance, on the candidate's own endpoints.
                            foreach (GridCell cell in NeighborCells(ToGridCell(endpoint, tolerance))) {
                                if (!attached && grid.TryGetValue(cell, out var candidates)) {
                                    foreach (var (candidateIndex, candidatePoint) in candidates) {
                                        if (!used.Contains(candidateIndex)) {
                                            Line3d candidate = lines[candidateIndex];
                                            Vector3d candidateStart = candidate.PointAt(0).ToVector3d();
                                            Vector3d candidateEnd = candidate.PointAt(1).ToVector3d();

                                            // Each endpoint takes the first unused match it finds,
                                            // in whichever neighbouring cell, because of the break
                                            // and attached. A vertex where three or more lines meet
                                            // still joins only one of them per dequeued endpoint.
                                            if ((candidateStart - endpoint).Length < tolerance) {
                                                used.Add(candidateIndex);
                                                if (atEnd) polyline.AppendVertex(candidateEnd);
                                                else polyline.InsertVertex(0, candidateEnd);
                                                chainLabels.Add(labels[candidateIndex]);
                                                frontier.Enqueue((candidateEnd, atEnd));
                                                attached = true;
                                                break;
                                            }
                                            else if ((candidateEnd - endpoint).Length < tolerance) {
                                                used.Add(candidateIndex);
                                                if (atEnd) polyline.AppendVertex(candidateStart);
                                                else polyline.InsertVertex(0, candidateStart);
                                                chainLabels.Add(labels[candidateIndex]);
                                                frontier.Enqueue((candidateStart, atEnd));
                                                attached = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        polylines.Add(polyline);
                        polylineLabels.Add(chainLabels);
                    }
                }

                return (polylines, polylineLabels);
            }


            /// <summary>
            /// Tries four joins in a fixed order: line start at chain end, line end at chain end,
            /// line start at chain start, line end at chain start. The first match adds the line's
            /// far endpoint, so the touching point is not repeated. Matches at the end are
            /// appended; matches at the start go through InsertVertexAt, which replaces the
            /// polyline instance.
            /// </summary>
            private static bool TryAttachLine(ref PolyLine3d polyline, Line3d line, double tolerance) {
                if (AreEpsilonEqual(line.Origin, polyline.End, tolerance)) {
                    polyline.AppendVertex(line.PointAt(1.0));
                    return true;

                }
                else if (AreEpsilonEqual(line.PointAt(1.0).ToVector3d(), polyline.End, tolerance)) {
                    polyline.AppendVertex(line.Origin);
                    return true;

                }
                else if (AreEpsilonEqual(line.Origin, polyline.Start, tolerance)) {
                    InsertVertexAt(ref polyline, 0, line.PointAt(1.0).ToVector3d());
                    return true;

                }
                else if (AreEpsilonEqual(line.PointAt(1.0).ToVector3d(), polyline.Start, tolerance)) {
                    InsertVertexAt(ref polyline, 0, line.Origin);
                    return true;

                }

                return false;

            }

            /// <summary>
            /// Takes polylines from the front of the given list and merges open ones end to end.
            /// The caller's list is consumed and is empty on return, and the polyline objects taken
            /// from it are extended in place.
            /// </summary>
            public static List<PolyLine3d> ChainLinesIntoPolylines(List<PolyLine3d> polylines, double tolerance = 0.001) {
                if (polylines == null || polylines.Count == 0) {
                    return new List<PolyLine3d>();
                }

                List<PolyLine3d> result = new List<PolyLine3d>();

                // A polyline closed within 1e-4 passes through unchanged, and is also skipped as a
                // merge partner below.
                while (polylines.Count > 0) {
                    PolyLine3d current = polylines[0];
                    polylines.RemoveAt(0);

                    if (current.IsClosed(epsilon: 1e-4)) {
                        result.Add(current);
                    }
                    else {
                        bool merged;
                        do {
                            merged = false;

                            for (int i = 0; i < polylines.Count; i++) {
                                PolyLine3d other = polylines[i];
                                if (!other.IsClosed(epsilon: 1e-4)) {
                                    if (AreEpsilonEqual(current.End, other.Start, tolerance)) {
                                        // All of the other polyline's vertices are added, so the
                                        // touching vertex is present from both sides. After each
                                        // merge the scan restarts, because current's ends have
                                        // changed.
                                        current.AddVertices(other.Vertices, false);
                                        polylines.RemoveAt(i);
                                        merged = true;
                                        break;
                                    }
                                    else if (AreEpsilonEqual(current.End, other.End, tolerance)) {
                                        current.AddVertices(other.Vertices.Reverse(), false);
                                        polylines.RemoveAt(i);
                                        merged = true;
                                        break;
                                    }
                                    else if (AreEpsilonEqual(current.Start, other.End, tolerance)) {
                                        current.PrependVertices(other.Vertices.Reverse(), false);
                                        polylines.RemoveAt(i);
                                        merged = true;
                                        break;
                                    }
                                    else if (AreEpsilonEqual(current.Start, other.Start, tolerance)) {
                                        current.PrependVertices(other.Vertices, false);
                                        polylines.RemoveAt(i);
                                        merged = true;
                                        break;
                                    }
                                }
                            }
                        }
                        while (merged);

                        result.Add(current);
                    }
                }

                return result;
            }
            /// <summary>
            /// Throws on a null or empty list. An open polyline is replaced by a copy with its
            /// start vertex appended; a closed one is returned as the same instance. With the
            /// default double.Epsilon, only endpoints that match almost exactly count as closed.
            /// </summary>
            public static List<PolyLine3d> CloseOpenPolylines(List<PolyLine3d> polylines, double tolerance = double.Epsilon) {
                if (polylines == null || polylines.Count == 0) {
                    throw new ArgumentException(StringResources.GetText189());
                }

                List<PolyLine3d> result = new List<PolyLine3d>();

                foreach (PolyLine3d polyline in polylines) {
                    if (!polyline.IsClosed(tolerance)) {
                        PolyLine3d closed = new PolyLine3d(polyline);
                        closed.AppendVertex(polyline.Start);
                        result.Add(closed);
                    }
                    else {
                        result.Add(polyline);
                    }
                }

                return result;
            }

            /// <summary>
            /// Single-polyline form of CloseOpenPolylines. It throws on null or no vertices, and
            /// returns the input instance when already closed, otherwise a closed copy.
            /// </summary>
            public static PolyLine3d EnsureClosed(PolyLine3d polyline, double tolerance = double.Epsilon) {
                if (polyline == null || polyline.Count() == 0) {
                    throw new ArgumentException(StringResources.GetText190());
                }

                if (!polyline.IsClosed(tolerance)) {
                    PolyLine3d closed = new PolyLine3d(polyline);
                    closed.AppendVertex(polyline.Start);
                    return closed;
                }

                return polyline;
            }

            /// <summary>
            /// Copies the curve's vertices into a new polyline. With fewer than two vertices it
            /// returns false and leaves the out value null.
            /// </summary>
            public static bool TryConvertCurve(DCurve3 curve, out PolyLine3d polyline) {
                polyline = null;

                // Check if the curve has at least two vertices
                if (curve.VertexCount < 2) {
                    return false;
                }

                // Initialize the PolyLine3d
                polyline = new PolyLine3d();

                // Append each vertex from DCurve3 to PolyLine3d
                foreach (Vector3d vertex in curve.Vertices) {
                    polyline.AppendVertex(vertex);
                }

                return polyline.VertexCount > 0;
            }

            /// <summary>
            /// Runs Ramer–Douglas–Peucker simplification and returns how many vertices were
            /// dropped. Kept vertices are written, in order, to the front of the passed polyline.
            /// </summary>
            public static int SimplifyPolyline(PolyLine3d polyline, double tolerance) {

                int vertexCount = polyline.VertexCount;
                if (vertexCount < 3) {
                    return 0;
                }

                // A polyline of three or four vertices whose start exactly equals its end is a
                // small closed loop. It is left as is, because simplifying between two identical
                // endpoints would drop its shape.
                if (vertexCount < 5) {
                    if (polyline.Start.Equals(polyline.End)) {
                        return 0;
                    }
                }

                // Both endpoints are always kept. MarkKeptVertices sets true for each interior
                // vertex that must stay.
                bool[] keep = new bool[vertexCount];

                keep[0] = true;
                keep[vertexCount - 1] = true;

                MarkKeptVertices(polyline, keep, tolerance, 0, vertexCount - 1);

                int keptCount = 0;
                // In-place compaction: keptCount never passes i, so each write goes to a slot
                // already read.
                for (int i = 0; i < keep.Length; i++) {
                    if (keep[i]) {
                        polyline[keptCount] = polyline[i];
                        keptCount++;
                    }
                }

                if (keptCount < 2) {
                    polyline = new PolyLine3d();
                    return keep.Length;
                }

                // The return value counts dropped vertices. For example, 5 vertices with 3 kept
                // returns 2.
                polyline = new PolyLine3d(polyline.Vertices.Take(keptCount).ToArray(), false);

                return keep.Length - keptCount;
            }

            /// <summary>
            /// Recursive step: among the vertices strictly between start and end, find the one
            /// farthest from the start–end segment. Squared distances are compared so no square
            /// root is needed. On ties, the earlier index wins because the comparison is strict.
            /// </summary>
            private static void MarkKeptVertices(PolyLine3d polyline, bool[] keep, double tolerance, int start, int end) {
                if (end <= start + 1) {
                    return; // No points between start and end
                }

                // Example: start (0,0,0), end (4,0,0) and a middle vertex (2,1,0) give a squared
                // distance of 1. With a tolerance of 0.5 (squared 0.25), that vertex is kept and
                // both halves are checked again.
                Segment3d segment = new Segment3d(polyline[start], polyline[end]);
                double maxDistanceSquared = 0;
                int farthestIndex = start;

                // Find the point furthest from the segment between start and end
                for (int i = start + 1; i < end; i++) {
                    double distanceSquared = segment.DistanceSquared(polyline[i]);
                    if (distanceSquared > maxDistanceSquared) {
                        maxDistanceSquared = distanceSquared;
                        farthestIndex = i;
                    }
                }

                // If the furthest point is beyond the tolerance, keep it and recurse on both halves
                if (maxDistanceSquared > (tolerance * tolerance)) {
                    // Recursing on both halves at the kept vertex means each sub-segment is tested
                    // only against its own interior vertices. The recursion depth can reach the
                    // vertex count.
                    keep[farthestIndex] = true;
                    MarkKeptVertices(polyline, keep, tolerance, start, farthestIndex);
                    MarkKeptVertices(polyline, keep, tolerance, farthestIndex, end);
                }
            }

        }
    }
}
