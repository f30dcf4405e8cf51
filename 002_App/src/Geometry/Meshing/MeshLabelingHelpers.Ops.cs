using System;
using System.Collections.Generic;
using System.Linq;
using App.Offsetting;
using Clipper2Lib;
using g4;

namespace Geometry.Meshing {
    public partial class MeshLabelingHelpers {
        /// <summary>Divisors of the tool radius: R / OffsetDivisor is the small offset, R / StepDivisor the inward step.</summary>
        public class OffsetLineParameters {
            public double OffsetDivisor;
            public double StepDivisor;
        }

        /// <summary>
        /// The same ratios for every radius: the rings step inward by one tool radius (StepDivisor = 1, half
        /// the tool's diameter) and the small offset is half a radius (OffsetDivisor = 2), so the rings
        /// are lowered by 2·R/OffsetDivisor = one radius below the outline.
        /// </summary>
        public static OffsetLineParameters GetOffsetLineParameters(double toolRadius) {
            return new OffsetLineParameters { OffsetDivisor = 2, StepDivisor = 1 };
        }

        public partial class PolylineOps {
            /// <summary>
            /// Offset contour levels: each target value moved by distance·scale (upward for mode 0,
            /// downward for any other mode), kept when it lies within the range of the vertex values,
            /// so that a contour at that level exists on the mesh. Item1 is 1 for a closed mesh and
            /// 2 for one with a boundary, or 0 when no level is left.
            /// </summary>
            public static (int, List<double>) OffsetContourLevels(DMesh3 mesh, List<double> vertexValues, List<double> targetValues, double distance, int mode, double scale) {
                double shift = (mode == 0 ? 1 : -1) * distance * scale;
                double min = vertexValues.DefaultIfEmpty(0).Min();
                double max = vertexValues.DefaultIfEmpty(0).Max();
                List<double> levels = targetValues.Select(t => t + shift).Where(l => l >= min && l <= max).ToList();
                if (levels.Count == 0) {
                    return (0, levels);
                }
                return (mesh.BoundaryEdgeIndices().Any() ? 2 : 1, levels);
            }

            /// <summary>
            /// Offsets the paths inward step, 2·step … times·step (Clipper2, closed polygons), one
            /// PathsD per level; a level the outline is too small for is empty.
            /// </summary>
            public static List<PathsD> OffsetInward(PathsD paths, double step, int times, JoinType joinType) {
                List<PathsD> levels = new List<PathsD>();
                for (int level = 1; level <= times; level++) {
                    levels.Add(Clipper.InflatePaths(paths, -step * level, joinType, EndType.Polygon));
                }
                return levels;
            }

            /// <summary>
            /// Finishes offset rings: with chain, polylines whose ends meet are merged first
            /// (ChainLinesIntoPolylines); with close, each open one is closed (CloseOpenPolylines).
            /// An empty list gives an empty list.
            /// </summary>
            public static List<PolyLine3d> FinishRings(List<PolyLine3d> polylines, bool close, bool chain) {
                if (polylines.Count == 0) {
                    return new List<PolyLine3d>();
                }
                List<PolyLine3d> result = chain ? ChainLinesIntoPolylines(new List<PolyLine3d>(polylines)) : polylines;
                return close ? CloseOpenPolylines(result) : result;
            }

            /// <summary>
            /// Takes the curves whose value (values[i], one per curve) equals level, turns each into
            /// a polyline (TryConvertCurve; a curve of fewer than two vertices is skipped) and
            /// simplifies it within tolerance (PathConverter.Simplify, dropping the vertices it removed).
            /// The curves lie on the mesh; the mesh itself is not read.
            /// </summary>
            public static List<PolyLine3d> ExtractLevelPolylines(DMesh3 mesh, List<DCurve3> curves, List<double> values, double tolerance, int level) {
                List<PolyLine3d> result = new List<PolyLine3d>();
                for (int i = 0; i < curves.Count; i++) {
                    if (values[i] == level && TryConvertCurve(curves[i], out PolyLine3d polyline)) {
                        PathConverter.Simplify(polyline, tolerance);
                        result.Add(polyline);
                    }
                }
                return result;
            }

            /// <summary>
            /// The parts of the mesh: triangles joined through shared edges, each group in
            /// ascending triangle id, groups in the order of their lowest id.
            /// </summary>
            private static List<List<int>> TriangleGroups(DMesh3 mesh) {
                List<List<int>> groups = new List<List<int>>();
                bool[] seen = new bool[mesh.TriangleCount];
                foreach (int start in mesh.TriangleIndices()) {
                    if (seen[start]) {
                        continue;
                    }
                    List<int> group = new List<int>();
                    Stack<int> pending = new Stack<int>();
                    pending.Push(start);
                    seen[start] = true;
                    while (pending.Count > 0) {
                        int t = pending.Pop();
                        group.Add(t);
                        Index3i tri = mesh.GetTriangle(t);
                        foreach (var (a, b) in new[] { (tri.a, tri.b), (tri.b, tri.c), (tri.c, tri.a) }) {
                            foreach (int other in mesh.VtxTrianglesItr(a)) {
                                Index3i o = mesh.GetTriangle(other);
                                if (!seen[other] && (o.a == b || o.b == b || o.c == b)) {
                                    seen[other] = true;
                                    pending.Push(other);
                                }
                            }
                        }
                    }
                    group.Sort();
                    groups.Add(group);
                }
                return groups;
            }

            /// <summary>
            /// One line per triangle of each group, in the group's order: the triangle's first
            /// edge, from vertex a (PointAt(0)) to vertex b (PointAt(1)).
            /// </summary>
            private static List<List<Line3d>> GroupLines(DMesh3 mesh) {
                return TriangleGroups(mesh).Select(group => group.Select(t => {
                    Index3i tri = mesh.GetTriangle(t);
                    return new Line3d(mesh.GetVertex(tri.a), mesh.GetVertex(tri.b) - mesh.GetVertex(tri.a));
                }).ToList()).ToList();
            }

            /// <summary>The vertex ids each group uses, ascending.</summary>
            private static List<List<int>> GroupIndices(DMesh3 mesh) {
                return TriangleGroups(mesh).Select(group => group.SelectMany(t => {
                    Index3i tri = mesh.GetTriangle(t);
                    return new[] { tri.a, tri.b, tri.c };
                }).Distinct().OrderBy(v => v).ToList()).ToList();
            }

            private static List<double> TriangleAreas(DMesh3 mesh, List<int> triangleIds) {
                return triangleIds.Select(mesh.GetTriArea).ToList();
            }

            /// <summary>The inner lists one after another, in order.</summary>
            private static List<T> Flatten<T>(List<List<T>> lists) {
                return lists.SelectMany(list => list).ToList();
            }

            /// <summary>Each value divided by their sum, so the weights add up to 1.</summary>
            private static List<double> NormalizeWeights(List<double> values) {
                double sum = values.Sum();
                return values.Select(v => v / sum).ToList();
            }

            /// <summary>DuplicateTracker.DistinctWithDuplicateFlags, for any element type.</summary>
            private static (string, HashSet<T>, List<bool>) FindDuplicates<T>(List<T> values) {
                return new DuplicateTracker().DistinctWithDuplicateFlags(values);
            }

            /// <summary>A cubic cell of a spatial hash, by its integer coordinates.</summary>
            private readonly record struct GridCell(int X, int Y, int Z);

            /// <summary>The cell itself and its 26 neighbours.</summary>
            private static IEnumerable<GridCell> NeighborCells(GridCell cell) {
                for (int dx = -1; dx <= 1; dx++) {
                    for (int dy = -1; dy <= 1; dy++) {
                        for (int dz = -1; dz <= 1; dz++) {
                            yield return new GridCell(cell.X + dx, cell.Y + dy, cell.Z + dz);
                        }
                    }
                }
            }
        }
    }
}
