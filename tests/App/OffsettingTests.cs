/*
 * Exercises the App.Offsetting classes with small exact inputs. Closed outlines are offset inward
 * into rings spaced one tool radius apart, lying one radius below the outline; the mesh variant
 * picks that radius from per-vertex values. Other tests cover contour levels shifted along a
 * mesh's value range, duplicate flags, interval intersection, interval JSON in both directions,
 * weight relaxation on a fan, and polyline extraction by level. Results come back as tuples whose
 * message strings are compared whole, so any change to their wording or order fails these tests.
 */
using System.Collections.Generic;
using System.Linq;
using App.Offsetting;
using g4;
using Xunit;

namespace Tests.App
{
    public class OffsettingTests
    {
        /// <summary>
        /// A single right triangle shared as a static field by several tests, so no test may modify
        /// it. Its three vertices set the length a list needs to be read as one value per vertex,
        /// as in the radius test below.
        /// </summary>
        static readonly DMesh3 Triangle = Meshes.Make(new[] { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 } }, new[] { 0, 1, 2 });

        /// <summary>
        /// Checks a ring as a closed, axis-aligned square. Four corners plus the repeated start
        /// make five vertices, all at height z, and x and y both span exactly min to max. Equality
        /// is exact, so the offsets must land on exact coordinates.
        /// </summary>
        static void AssertSquareRing(PolyLine3d ring, double min, double max, double z)
        {
            Assert.Equal(5, ring.VertexCount);
            Assert.Equal(ring.Start, ring.End);
            Assert.All(ring, v => Assert.Equal(z, v.z));
            Assert.Equal(min, ring.Min(v => v.x));
            Assert.Equal(max, ring.Max(v => v.x));
            Assert.Equal(min, ring.Min(v => v.y));
            Assert.Equal(max, ring.Max(v => v.y));
        }

        /// <summary>
        /// Compares a (message, values) tuple. Array equality is element by element, and a null
        /// expected array matches only a null result.
        /// </summary>
        static void AssertResult(string message, double[] values, (string, double[]) actual)
        {
            Assert.Equal(message, actual.Item1);
            Assert.Equal(values, actual.Item2);
        }

        [Fact]
        public void OffsetPolylinesGivesOneClosedInwardRingPerLevelBelowTheOutline()
        {
            var rings = new MeshContourOffsetter().OffsetPolylines(new List<PolyLine3d> { Meshes.Square(10, 5) }, toolRadius: 1);

            // Step 1 (the radius), seven steps fit the 7.07 reach, four leave a ring; z = 5 − 1.
            Assert.Equal(4, rings.Count);
            // Ring k spans k to 10 − k in x and y; for example, ring 4 spans 4 to 6. An inset of 5
            // would reach the centre and leave no area.
            for (int level = 1; level <= 4; level++)
                AssertSquareRing(rings[level - 1], level, 10 - level, 4);
        }

        [Fact]
        public void RingsAroundAnInwardCornerStaySimpleAfterSimplification()
        {
            var l = new PolyLine3d(new[] { new Vector3d(0, 0, 0), new Vector3d(10, 0, 0), new Vector3d(10, 5, 0),
                                           new Vector3d(5, 5, 0), new Vector3d(5, 10, 0), new Vector3d(0, 10, 0) });
            var rings = new MeshContourOffsetter().OffsetPolylines(new List<PolyLine3d> { l }, toolRadius: 1);

            // The L inset by 1 and 2, with a quarter-circle arc of the round join at (5, 5):
            // lengths 30 + π/2 and 20 + π.
            Assert.Equal(2, rings.Count);
            // Every ring repeats its start as its end, and the area helper below depends on that.
            Assert.All(rings, r => Assert.Equal(r.Start, r.End));
            Assert.All(rings, r => Assert.All(r, v => Assert.Equal(-1, v.z)));
            // Shoelace formula over consecutive vertex pairs. The closing edge is counted only
            // because the last vertex equals the first, and the absolute value makes the result
            // independent of winding direction.
            double Area(PolyLine3d r) => System.Math.Abs(Enumerable.Range(1, r.VertexCount - 1).Sum(i => r[i - 1].x * r[i].y - r[i].x * r[i - 1].y)) / 2;
            // Areas and lengths are compared within 0.05 rather than exactly, because the round
            // join adds an arc and π terms.
            Assert.Equal(39.215, Area(rings[0]), 0.05);
            Assert.Equal(11.858, Area(rings[1]), 0.05);
            Assert.Equal(31.571, rings[0].GetTotalLength(), 0.05);
            Assert.Equal(23.142, rings[1].GetTotalLength(), 0.05);
        }

        [Fact]
        public void OffsetMeshPolylinesTakesTheMeanRadiusOnlyWithOneRadiusPerVertex()
        {
            var offsetter = new MeshContourOffsetter();
            var outline = new List<PolyLine3d> { Meshes.Square(10, 5) };

            // Three radii for the three-vertex Triangle count as one per vertex. Their mean, (0.5
            // + 1 + 1.5) / 3 = 1, gives the same four rings as a radius of 1.
            var perVertex = offsetter.OffsetMeshPolylines(Triangle, new List<double> { 0.5, 1, 1.5 }, outline);
            Assert.Equal(4, perVertex.Count);
            AssertSquareRing(perVertex[0], 1, 9, 4);

            // Any other count keeps the radius of 2: steps of 2, rings 4 units lower.
            var fallback = offsetter.OffsetMeshPolylines(Triangle, new List<double> { 5 }, outline);
            // With radius 2 the insets are 2 and 4, spanning 2 to 8 and 4 to 6; an inset of 6
            // would pass the centre at 5. The rings sit at z = 5 − 2 = 3.
            Assert.Equal(2, fallback.Count);
            AssertSquareRing(fallback[1], 4, 6, 3);

            // A null mesh with an empty radius list gives an empty result rather than an
            // exception.
            Assert.Empty(offsetter.OffsetMeshPolylines(null, new List<double>(), outline));
        }

        [Fact]
        public void OutlineSmallerThanOneStepGivesNoRings()
        {
            // A side of 1 puts the centre 0.5 from each edge, so the first inset of 1 already
            // passes it.
            Assert.Empty(new MeshContourOffsetter().OffsetPolylines(new List<PolyLine3d> { Meshes.Square(1, 0) }, toolRadius: 1));
        }

        [Fact]
        public void BuildOffsetContoursKeepsTheShiftedLevelsOnTheMesh()
        {
            var builder = new ContourBuilder();

            // Each level is shifted by the offset: 1 → 2, 8 → 9, 20 → 21. 21 lies above the
            // largest mesh value 10 and is dropped. In every case here the second item equals the
            // number of levels kept.
            var (message, type, levels) = builder.BuildOffsetContours(Triangle, new List<double> { 0, 5, 10 }, new List<double> { 1, 8, 20 }, 1);
            Assert.Equal("GetText23", message);
            Assert.Equal(2, type);
            Assert.Equal(new List<double> { 2, 9 }, levels);

            var tetrahedron = Meshes.Make(new[] { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, 0, 1 } },
                new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 1, 2, 3 }, new[] { 0, 3, 2 });
            // On the tetrahedron, level 1 shifted by 0.5 gives 1.5, which lies inside the values 0
            // to 3, so one level is kept.
            Assert.Equal(1, builder.BuildOffsetContours(tetrahedron, new List<double> { 0, 1, 2, 3 }, new List<double> { 1 }, 0.5).Item2);
            // Level 10 shifted to 11 exceeds the largest value 10, leaving no levels and a second
            // item of 0.
            Assert.Equal((0, 0), Count(builder.BuildOffsetContours(Triangle, new List<double> { 0, 5, 10 }, new List<double> { 10 }, 1)));
        }

        /// <summary>
        /// Reduces a result to (second item, number of levels) so one assertion checks both.
        /// </summary>
        static (int, int) Count((string, int, List<double>) result) => (result.Item2, result.Item3.Count);

        [Fact]
        public void BuildOffsetContoursReportsTheFirstMissingInput()
        {
            var builder = new ContourBuilder();
            var values = new List<double> { 0, 5, 10 };
            // Inputs are checked in the order mesh, values, value count, levels. Each failure
            // keeps the leading text of the success message and appends its own text.
            Assert.Equal("GetText23GetText24", builder.BuildOffsetContours(null, values, values, 1).Item1);
            Assert.Equal("GetText23GetText25", builder.BuildOffsetContours(Triangle, null, values, 1).Item1);
            // One value for the three-vertex Triangle is rejected as a count mismatch.
            Assert.Equal("GetText23GetText26", builder.BuildOffsetContours(Triangle, new List<double> { 1 }, values, 1).Item1);
            // A null level list still returns an empty list rather than null, so callers can
            // iterate the result.
            var (message, type, levels) = builder.BuildOffsetContours(Triangle, values, null, 1);
            Assert.Equal(("GetText23GetText27", 0), (message, type));
            Assert.Empty(levels);
        }

        [Fact]
        public void DistinctWithDuplicateFlagsMarksLaterRepeats()
        {
            // For the input 1, 2, 1, 3, 2, the first 1 and the first 2 are unflagged, their
            // repeats at positions 2 and 4 are flagged, and 3 appears once.
            var (message, set, flags) = new DuplicateTracker().DistinctWithDuplicateFlags(new List<double> { 1, 2, 1, 3, 2 });

            // The set is sorted before comparing, since its enumeration order is not asserted.
            Assert.Equal(new[] { 1.0, 2, 3 }, set.OrderBy(v => v));
            Assert.Equal(new[] { false, false, true, false, true }, flags);
            // The message carries the flags in input order, False False True False True, between
            // fixed texts.
            Assert.Equal("GetText141GetText152GetText153GetText16FalseGetText15FalseGetText15TrueGetText15FalseGetText15True", message);
        }

        [Fact]
        public void IntersectIntervalsNarrowsToTheCommonPart()
        {
            var intersector = new IntervalIntersector();

            // For [0, 5], [2, 8] and [1, 4], the largest start is 2 and the smallest end is 4,
            // giving [2, 4].
            AssertResult("GetText202GetText154GetText21", new[] { 2.0, 4 }, intersector.IntersectIntervals(new[] { new double[] { 0, 5 }, new double[] { 2, 8 }, new double[] { 1, 4 } }));
            // A single interval gives null values and its own message.
            AssertResult("GetText17", (double[])null, intersector.IntersectIntervals(new[] { new double[] { 0, 5 } }));
            // [0, 1] and [2, 3] already share nothing, so the result is null whatever the third
            // interval is.
            AssertResult("GetText22", (double[])null, intersector.IntersectIntervals(new[] { new double[] { 0, 1 }, new double[] { 2, 3 }, new double[] { 0, 9 } }));
        }

        [Fact]
        public void ParseIntersectionReadsTheIntervalKeys()
        {
            var reader = new IntervalJsonReader();

            // [1, 3] and [3, 5] touch at 3, and that touch counts as the common part [3, 3].
            AssertResult("GetText203GetText153GetText21", new[] { 3.0, 3 }, reader.ParseIntersection("[{\"GetText18\":1,\"GetText19\":3},{\"GetText18\":3,\"GetText19\":5}]"));
            AssertResult("GetText22", (double[])null, reader.ParseIntersection("[{\"GetText18\":1,\"GetText19\":2},{\"GetText18\":3,\"GetText19\":5}]"));
            AssertResult("GetText17", (double[])null, reader.ParseIntersection("[{\"GetText18\":1,\"GetText19\":2}]"));
            // Objects without the expected keys throw KeyNotFoundException instead of returning a
            // message.
            Assert.Throws<KeyNotFoundException>(() => reader.ParseIntersection("[{\"start\":1,\"end\":2},{\"start\":1,\"end\":2}]"));
        }

        [Fact]
        public void CenterAndWidthBecomeStartAndEnd()
        {
            // Start = centre − width / 2 = 10 − 2 = 8 and End = 10 + 2 = 12, with the two keys
            // given in differing case.
            AssertResult("{\"Start\":8,\"End\":12}", new[] { 8.0, 12 }, new IntervalJsonReader().ParseCenterWidth("{\"center\":10,\"WIDTH\":4}"));
            // A negative width is not rejected. 10 − (−4) / 2 = 12 becomes Start and 8 becomes
            // End, so the pair comes out reversed.
            AssertResult("{\"Start\":12,\"End\":8}", new[] { 12.0, 8 }, new IntervalJsonWriter().SerializeInterval(10, -4));
        }

        [Fact]
        public void PackMeshWeightsRelaxesTheFreeVertices()
        {
            // A square fan around a free centre vertex; the corners are held at 0, 0, 1, 1.
            var points = new List<Vector3d> { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(1, 1, 0), new Vector3d(0, 1, 0), new Vector3d(0.5, 0.5, 0) };
            var mesh = Meshes.Make(points.Select(p => new[] { p.x, p.y, p.z }).ToArray(), new[] { 4, 0, 1 }, new[] { 4, 1, 2 }, new[] { 4, 2, 3 }, new[] { 4, 3, 0 });

            // Vertices 0 to 3 are held and vertex 4 is free. One iteration with a full step and no
            // triangle weights moves it to the mean of its four neighbours, (0 + 0 + 1 + 1) / 4 =
            // 0.5, leaving nothing still to move.
            var (message, values, remaining, zeros) = new MeshWeightPacker().PackMeshWeights(mesh, points, new List<double> { 0, 0, 1, 1, 0 }, new List<int> { 0, 1, 2, 3 }, 1, 1.0, new List<double>(), false);

            Assert.Equal(new List<double> { 0, 0, 1, 1, 0.5 }, values);
            Assert.Equal(new List<double> { 0, 0, 0, 0, 0 }, remaining);
            Assert.Equal(new List<double> { 0, 0, 0, 0 }, zeros);
            Assert.Equal("GetText290GetText100GetText101GetText101GetText100.5", message);

            // Half steps, and a heavier weight on the triangles next to the corners held at 1.
            var half = new MeshWeightPacker().PackMeshWeights(mesh, points, new List<double> { 0, 0, 1, 1, 0 }, new List<int> { 0, 1, 2, 3 }, 1, 0.5, new List<double> { 1, 3, 3, 3 }, false);
            // Edge weights 4, 4, 6, 6 (over equal lengths): mean 0.6, half of it taken, 0.3 still to go.
            Assert.Equal(0.3, half.Item2[4], 12);
            // Edge 4–0 lies in the triangles weighted 1 and 3, giving 4, and edge 4–2 lies in two
            // weighted 3, giving 6. So the target is (4·0 + 4·0 + 6·1 + 6·1) / 20 = 0.6, the half
            // step reaches 0.3, and 0.6 − 0.3 remains.
            Assert.Equal(0.3, half.Item3[4], 12);
        }

        [Fact]
        public void ExtractPolylinesSimplifiesTheCurvesOfLevelTwo()
        {
            var curves = new List<DCurve3>
            {
                new DCurve3(new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0.01, 0), new Vector3d(2, 0, 0), new Vector3d(3, 0, 0) }),
                new DCurve3(new[] { new Vector3d(0, 5, 0), new Vector3d(1, 5, 0) }),
                new DCurve3(new[] { new Vector3d(0, 9, 0) }),
            };

            // Levels 2, 1, 2 select curves 0 and 2 at the default level. The one-point curve gives
            // no polyline, and curve 0's 0.01 bump falls within the default tolerance, leaving
            // only its two ends.
            var (message, polylines) = new PolylineExtractor().ExtractPolylines(Triangle, curves, new List<double> { 2, 1, 2 });

            Assert.Equal("GetText13", message);
            var polyline = Assert.Single(polylines);
            Assert.Equal(new[] { new Vector3d(0, 0, 0), new Vector3d(3, 0, 0) }, polyline.Vertices);

            // A given level and tolerance are the ones used: level 1 now, and a bump of 0.01 is kept.
            polyline = Assert.Single(new PolylineExtractor().ExtractPolylines(Triangle, curves, new List<double> { 1, 2, 1 }, tolerance: 0.001, level: 1).Item2);
            Assert.Equal(curves[0].Vertices, polyline.Vertices);
        }

        [Fact]
        public void ExtractPolylinesReportsTheFirstMissingInput()
        {
            var extractor = new PolylineExtractor();
            var curves = new List<DCurve3>();
            var values = new List<double>();
            // Null curves, a null mesh and null values each give their own message.
            Assert.Equal("GetText11", extractor.ExtractPolylines(Triangle, null, values).Item1);
            Assert.Equal("GetText12", extractor.ExtractPolylines(null, curves, values).Item1);
            Assert.Equal("GetText30", extractor.ExtractPolylines(Triangle, curves, null).Item1);
            // ResultMessages.Message is static, so its expected value depends on the calls made
            // just before it in this test.
            Assert.Equal("GetText28", ResultMessages.Message);
        }
    }
}
