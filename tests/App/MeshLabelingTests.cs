/*
 * Tests the polyline and labeling helpers on tiny hand-built meshes and point lists whose results
 * can be worked out by hand. They check per-part labels from edge position and area votes, and
 * transfers between vertices and triangles weighted by triangle area. They also check chaining
 * lines into polylines and merging, closing, converting and simplifying polylines, including what
 * each helper leaves in its inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using g4;
using Geometry.Meshing;
using Xunit;
using Ops = Geometry.Meshing.MeshLabelingHelpers.PolylineOps;

namespace Tests.App
{
    public class MeshLabelingTests
    {
        /// <summary>
        /// Four separate triangles. A triangle's line is its first edge: above its centroid (up),
        /// below it (down), level with it on a horizontal triangle (flat), or a vertical edge (steep).
        /// </summary>
        static DMesh3 FourParts() => Meshes.Make(new[]
        {
            new double[] { 0, 1, 1 }, new double[] { 1, 1, 1 }, new double[] { 0, 0, 0 },
            new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 1 },
            new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 },
            new double[] { 0, 0, 0 }, new double[] { 0, 0, 1 }, new double[] { 1, 0, 0 },
        }, new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }, new[] { 9, 10, 11 });

        [Fact]
        public void PartsThatRiseFallLieFlatAndStandSteepGetLabelsThreeFourTwoOne()
        {
            // Triangle 0 has its first edge at z = 1 over a centroid at z = 2/3, so it rises (3).
            // Triangle 1 has its edge at z = 0 under a centroid at z = 1/3 (4). Triangle 2 is
            // horizontal (2), and triangle 3 starts with a vertical edge (1).
            Assert.Equal(new List<int> { 3, 4, 2, 1 }, Ops.ClassifyTriangleIds(FourParts(), false));

            // Each part here is one triangle, so each index list holds that part's label three
            // times.
            var (triangles, indices, lines) = Ops.ClassifyTriangleLabels(FourParts());
            Assert.Equal(new[] { new List<int> { 3 }, new List<int> { 4 }, new List<int> { 2 }, new List<int> { 1 } }, triangles);
            Assert.Equal(new[] { new List<int> { 3, 3, 3 }, new List<int> { 4, 4, 4 }, new List<int> { 2, 2, 2 }, new List<int> { 1, 1, 1 } }, indices);
            Assert.Equal(triangles, lines);

            // A flat triangle and a wall of equal area on their shared edge: half the area is
            // steep, which passes the default fraction 0.05 but not a given 0.6, so the vote makes it flat.
            var wall = Meshes.Make(new[] { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, 0, 1 } },
                new[] { 0, 1, 2 }, new[] { 0, 3, 1 });
            // The two triangles share an edge and so form one part, which is why both always get
            // the same label.
            Assert.Equal(new List<int> { 1, 1 }, Ops.ClassifyTriangleIds(wall, false));
            Assert.Equal(new List<int> { 2, 2 }, Ops.ClassifyTriangleIds(wall, false, steepAreaFraction: 0.6));
            Assert.Equal(new[] { new List<int> { 2, 2 } }, Ops.ClassifyTriangleLabels(wall, steepAreaFraction: 0.6).Item1);
        }

        [Fact]
        public void ATiedGroupGetsOneAndAWholeGroupSharesItsLabel()
        {
            // An inclined quad: its two halves share an edge, one rising and one falling, equal in area.
            var quad = Meshes.Make(new[] { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 1, 1, 1 }, new double[] { 0, 1, 1 } },
                new[] { 3, 2, 0 }, new[] { 0, 1, 2 });
            // The quad's halves share an edge, so they form one part; up and down each hold
            // exactly half its area, and the part gets 1.
            Assert.Equal(new List<int> { 1, 1 }, Ops.ClassifyTriangleIds(quad, false));

            // A lower majority threshold lets "up" win the tie, since up is tested first.
            Assert.Equal(new List<int> { 3, 3 }, Ops.ClassifyTriangleIds(quad, false, majorityFraction: 0.5));
        }

        [Fact]
        public void ScalarsAndVectorsMoveBetweenVerticesAndTriangles()
        {
            // Triangle 0 has area 0.5, triangle 1 area 1.5; vertices 1 and 2 touch both.
            var mesh = Meshes.Make(new[] { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 2, 2, 0 } },
                new[] { 0, 1, 2 }, new[] { 1, 3, 2 });

            // Triangle (0, 1, 2) averages 0, 3 and 6 to 3; triangle (1, 3, 2) averages 3, 9 and 6
            // to 6.
            Assert.Equal(new List<double> { 3, 6 }, Ops.TriangleAverageScalars(mesh, new List<double> { 0, 3, 6, 9 }));
            // Vertices 0 and 3 touch one triangle and take its value. Vertices 1 and 2 take (0.5·1
            // + 1.5·5) / 2 = 4.
            Assert.Equal(new List<double> { 1, 4, 4, 5 }, Ops.TriangleAverageVectors(mesh, new List<double> { 1, 5 }));
            var perVertex = Enumerable.Range(0, 4).Select(i => new Vector3d(3 * i, 0, 0)).ToList();
            Assert.Equal(new List<Vector3d> { new Vector3d(3, 0, 0), new Vector3d(6, 0, 0) }, Ops.TriangleAverageVectors(mesh, perVertex));
            var perTriangle = new List<Vector3d> { new Vector3d(1, 0, 0), new Vector3d(0, 5, 0) };
            // Vertex 1 gets (0.5·(1, 0, 0) + 1.5·(0, 5, 0)) / 2 = (0.25, 3.75, 0).
            Assert.Equal(new Vector3d(0.25, 3.75, 0), Ops.VertexAreaWeightedVectors(mesh, perTriangle)[1]);
        }

        [Fact]
        public void SelectedVertexScalarsSpreadsFromTheSelectedTriangles()
        {
            // Integer division i / 2 lays the six vertices out as pairs at x = 0, 1, 2 and y = 0,
            // 1, giving four triangles in a row.
            var strip = Meshes.Make(Enumerable.Range(0, 6).Select(i => new double[] { i / 2, i % 2, 0 }).ToArray(),
                new[] { 0, 1, 2 }, new[] { 1, 3, 2 }, new[] { 2, 3, 4 }, new[] { 3, 5, 4 });

            var perTriangle = Ops.SelectedVertexScalars(strip, new List<int> { 0 });

            Assert.Equal(1.0, perTriangle[0]);
            // Values fall strictly from the selected triangle toward the far end of the strip but
            // stay above zero.
            Assert.True(perTriangle[1] < 1 && perTriangle[1] > perTriangle[2] && perTriangle[2] > perTriangle[3] && perTriangle[3] > 0);
        }

        /// <summary>
        /// Points lie on y = x², so no three are collinear and each segment is easy to tell apart.
        /// </summary>
        static List<Vector3d> Path(params double[] xs) => xs.Select(x => new Vector3d(x, x * x, 0)).ToList();

        [Fact]
        public void LinesChainIntoOnePolyline()
        {
            var p = Path(0, 1, 2, 3);
            // Segments p2–p3, p1–p0 and p2–p1 are given out of order and with mixed directions,
            // each as a start and an offset to its end.
            var lines = new List<Line3d> { new Line3d(p[2], p[3] - p[2]), new Line3d(p[1], p[0] - p[1]), new Line3d(p[2], p[1] - p[2]) };

            var chained = Assert.Single(Ops.ChainLinesIntoPolylines(lines));
            var vertices = chained.Vertices.ToList();
            // The chain may run in either direction.
            Assert.True(vertices.SequenceEqual(p) || vertices.SequenceEqual(Enumerable.Reverse(p)));

            var (labelled, labels) = Ops.ChainLabeledLines(lines, new List<int> { 7, 8, 9 });
            Assert.Equal(4, Assert.Single(labelled).VertexCount);
            Assert.Equal(new[] { 7, 8, 9 }, Assert.Single(labels).OrderBy(l => l));

            // With tolerance 1e-6, the vertices come out in p's own order. The labels come out as
            // 7, 9, 8, which reverses the label order of the segments along p (8, 9, 7).
            var (grouped, groupLabels) = Ops.GroupLinesByProximity(lines, new List<int> { 7, 8, 9 }, 1e-6);
            Assert.Equal(p, Assert.Single(grouped).Vertices);
            Assert.Equal(new List<int> { 7, 9, 8 }, Assert.Single(groupLabels));

            Assert.Empty(Ops.ChainLinesIntoPolylines(new List<Line3d>()));
            // When there are fewer labels than lines, no polyline is returned.
            Assert.Empty(Ops.ChainLabeledLines(lines, new List<int> { 1 }).Item1);
        }

        [Fact]
        public void OpenPolylinesMergeAtMeetingEndsAndClosedOnesPassThrough()
        {
            var p = Path(0, 1, 2, 3, 4);
            var ring = new PolyLine3d(new[] { p[0], p[4], p[2], p[0] });
            var first = new PolyLine3d(new[] { p[1], p[2] });
            var input = new List<PolyLine3d> { first, ring, new PolyLine3d(new[] { p[3], p[2] }), new PolyLine3d(new[] { p[0], p[1] }) };

            var merged = Ops.ChainLinesIntoPolylines(input);

            // The open pieces are taken out of the list passed in.
            Assert.Empty(input);
            Assert.Equal(2, merged.Count);
            // The open pieces are merged into the first open polyline's own instance, and that
            // merged polyline comes before the closed ring.
            Assert.Same(first, merged[0]);
            // Each joint vertex is kept from both sides.
            Assert.Equal(new[] { p[0], p[1], p[1], p[2], p[2], p[3] }, merged[0].Vertices);
            Assert.Same(ring, merged[1]);
        }

        [Fact]
        public void ClosingHelpersCloseOpenPolylinesAndRejectEmptyInput()
        {
            var open = new PolyLine3d(Path(0, 1, 2));
            var closed = new PolyLine3d(Path(0, 1, 2, 0));

            // An open polyline gets a closed copy and stays unchanged, while one already closed is
            // returned as the same instance.
            var result = Ops.CloseOpenPolylines(new List<PolyLine3d> { open, closed });
            Assert.Equal(Path(0, 1, 2, 0), result[0].Vertices);
            Assert.Equal(3, open.VertexCount);
            Assert.Same(closed, result[1]);
            Assert.Same(closed, Ops.EnsureClosed(closed));
            Assert.Equal(Path(0, 1, 2, 0), Ops.EnsureClosed(open).Vertices);

            // An empty list and an empty polyline each throw ArgumentException with the message
            // text asserted here.
            Assert.Equal("GetText189", Assert.Throws<ArgumentException>(() => Ops.CloseOpenPolylines(new List<PolyLine3d>())).Message);
            Assert.Equal("GetText190", Assert.Throws<ArgumentException>(() => Ops.EnsureClosed(new PolyLine3d())).Message);
        }

        [Fact]
        public void CurvesConvertAndPolylinesSimplifyInPlace()
        {
            Assert.True(Ops.TryConvertCurve(new DCurve3(Path(0, 1)), out var converted));
            Assert.Equal(Path(0, 1), converted.Vertices);
            // A curve with a single vertex does not convert and gives null.
            Assert.False(Ops.TryConvertCurve(new DCurve3(Path(0)), out var none));
            Assert.Null(none);

            // The middle vertex of three nearly collinear ones goes; the kept ones move to the front.
            var line = new PolyLine3d(new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0.001, 0), new Vector3d(2, 0, 0), new Vector3d(2, 5, 0), new Vector3d(0, 5, 0) });
            Assert.Equal(1, Ops.SimplifyPolyline(line, 0.01));
            // The middle point is only 0.001 off the line from (0, 0, 0) to (2, 0, 0), inside the
            // tolerance. The array keeps five slots, so the last one still holds its old value.
            Assert.Equal(new[] { new Vector3d(0, 0, 0), new Vector3d(2, 0, 0), new Vector3d(2, 5, 0), new Vector3d(0, 5, 0), new Vector3d(0, 5, 0) }, line.Vertices);

            var loop = new PolyLine3d(Path(0, 1, 2, 0));
            Assert.Equal(0, Ops.SimplifyPolyline(loop, 100));
        }
    }
}
