using System;
using System.Collections.Generic;
using System.Linq;
using g4;
using Geometry.Meshing;
using Xunit;

namespace Tests.App
{
    public class HexMeshRefinerTests
    {
        static string Groups(List<List<List<int>>> groups) =>
            string.Join(" ; ", groups.Select(depth => string.Join(" | ", depth.Select(g => string.Join(",", g)))));

        // Stage 2 of one unit cell with fill 0.2: a strut along the diagonal, d = 2·sqrt(0.2/(π·√3)).
        static readonly double UnitDiameter = 2 * Math.Sqrt(0.2 / (Math.PI * Math.Sqrt(3)));

        static void AssertLevels(int[] depths, int[] heights, int[] rotations, MeshModel.MeshAttributes attributes)
        {
            Assert.Equal(depths, attributes.Uvs);
            Assert.Equal(heights, attributes.UvMarks);
            Assert.Equal(rotations, attributes.Materials);
        }

        static void AssertPoint(double x, double y, double z, Point3d p)
        {
            Assert.Equal(x, p.x, 4);
            Assert.Equal(y, p.y, 4);
            Assert.Equal(z, p.z, 4);
        }

        [Fact]
        public void UnitHexWithoutMarkedFaceKeepsItsOneCell()
        {
            var (attributes, topology) = HexCells.Row(1);

            var (sameAttributes, sameTopology) = HexMeshRefiner.Refine(attributes, topology, 0, false);

            Assert.Same(attributes, sameAttributes);
            Assert.Same(topology, sameTopology);
            Assert.Equal("0", Groups(attributes.MaterialGroupRefs));
            Assert.Equal(new[] { 0 }, topology.TagMarks);
            Assert.Equal((1, 0, 1), (topology.PrimaryCount, topology.SecondaryCount, topology.TertiaryCount));
            AssertLevels(new[] { 0 }, new[] { 0 }, new[] { 0 }, attributes);
            Assert.Equal(topology.SourcePoints, topology.TargetPoints);
            Assert.Equal(Enumerable.Range(0, 8), topology.Selection);
            Assert.Empty(topology.SelectionBuffer);
        }

        [Theory]
        [InlineData(0, "1 ; 0", new[] { 1, 0 }, new[] { 0, 0 }, new[] { 0, 0 }, 4, 2, 0.0)]
        [InlineData(1, "0 ; 1", new[] { 0, 1 }, new[] { 0, 0 }, new[] { 0, 0 }, 4, 2, 1.0)]
        [InlineData(2, "0 | 1", new[] { 0, 0 }, new[] { 0, 1 }, new[] { 0, 0 }, 2, 1, 0.0)]
        [InlineData(3, "1 | 0", new[] { 0, 0 }, new[] { 1, 0 }, new[] { 0, 0 }, 2, 1, 1.0)]
        [InlineData(4, "0,1", new[] { 0, 0 }, new[] { 0, 0 }, new[] { 0, 1 }, 1, 0, 1.0)]
        [InlineData(5, "1,0", new[] { 0, 0 }, new[] { 0, 0 }, new[] { 1, 0 }, 1, 0, 0.0)]
        public void MarkedFaceGetsAFlatCellInFrontOfOrBehindTheCore(int face, string groups, int[] depths, int[] heights, int[] rotations, int tag, int axis, double side)
        {
            var (attributes, topology) = HexCells.Row(1, null, face);

            HexMeshRefiner.Refine(attributes, topology, 0, false);

            Assert.Equal(groups, Groups(attributes.MaterialGroupRefs));
            AssertLevels(depths, heights, rotations, attributes);
            Assert.Equal(new[] { 0, tag }, topology.TagMarks);
            Assert.Equal((1, 1, 2), (topology.PrimaryCount, topology.SecondaryCount, topology.TertiaryCount));
            Assert.Equal(new[] { 0 }, topology.SelectionBuffer);
            // The flat cell's eight corners are the four corners of the marked face, each twice.
            var flat = topology.TargetPoints.Skip(8).ToList();
            Assert.Equal(8, flat.Count);
            Assert.Equal(4, flat.Distinct().Count());
            Assert.All(flat, p => Assert.Equal(side, new[] { p.x, p.y, p.z }[axis]));
            Assert.Equal(topology.BorderSets[face].OrderBy(n => n), topology.Selection.Skip(8).Distinct().OrderBy(n => n));
        }

        [Fact]
        public void BlockOfTwoRefinesEachMarkedFaceOnceAndReversesTurnedGroups()
        {
            // Both bottom faces (ids 0 and 6): one pass assigns both flat cells from their neighbours.
            var (attributes, topology) = HexCells.Row(2, null, 0, 6);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            Assert.Equal("2,3 ; 0,1", Groups(attributes.MaterialGroupRefs));
            AssertLevels(new[] { 1, 1, 0, 0 }, new[] { 0, 0, 0, 0 }, new[] { 0, 1, 0, 1 }, attributes);
            Assert.Equal(new[] { 0, 1 }, topology.SelectionBuffer);

            // The shared face (id 4) belongs to both cells; only the first one takes the flat cell.
            (attributes, topology) = HexCells.Row(2, null, 4);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            Assert.Equal(new[] { 0 }, topology.SelectionBuffer);
            Assert.All(topology.TargetPoints.Skip(16), p => Assert.Equal(1.0, p.x));

            // A group whose first cell has orientation 2, 3, 6 or 7 runs backwards.
            (attributes, topology) = HexCells.Row(2, new[] { 2, 0 });
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            Assert.Equal("1,0", Groups(attributes.MaterialGroupRefs));
        }

        [Fact]
        public void SortByQualityOrdersTheGroupsOfADepthByWhereTheyLie()
        {
            // The front face (y = 0) of the first cell: the flat cell forms height group 1.
            var (attributes, topology) = HexCells.Row(2, null, 2);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            Assert.Equal("0,1 | 2", Groups(attributes.MaterialGroupRefs));
            Assert.Equal(new[] { 0, 0, 1 }, attributes.UvMarks);

            (attributes, topology) = HexCells.Row(2, null, 2);
            HexMeshRefiner.Refine(attributes, topology, 0, true);
            // The flat cell lies at y = 0, the cores around y = 0.5: it comes first, and each
            // height follows its group, the cores' to position 1 and the flat cell's to 0.
            Assert.Equal("2 | 0,1", Groups(attributes.MaterialGroupRefs));
            Assert.Equal(new[] { 1, 1, 0 }, attributes.UvMarks);

            // Bottom and back faces: depth 0 holds only the back's flat cell, behind an empty group,
            // so it is not ranked and keeps its height; at depth 1 the bottom's flat cell follows its group.
            (attributes, topology) = HexCells.Row(1, null, 0, 3);
            HexMeshRefiner.Refine(attributes, topology, 0, true);
            Assert.Equal(" | 1 ; 0 | 2", Groups(attributes.MaterialGroupRefs));
            Assert.Equal(new[] { 0, 1, 1 }, attributes.UvMarks);
        }

        [Fact]
        public void StrutOfOneCellIsSizedFromItsFillAndExtendedAtBothEnds()
        {
            var (attributes, topology) = HexCells.Row(1);
            HexMeshRefiner.Refine(attributes, topology, 0, false);

            var result = HexCells.Struts(attributes, topology, new List<double> { 0.2 });

            Assert.Same(topology, result);
            var chain = Assert.Single(result.Segments);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 1) }, chain.PointsReadOnly);
            // Each end moves half of (4 − d) along the unit diagonal.
            double e = 0.5 * (4 - UnitDiameter) / Math.Sqrt(3);
            var outline = Assert.Single(result.SegmentSets);
            Assert.Equal(2, outline.Count);
            AssertPoint(-e, -e, -e, outline[0]);
            AssertPoint(1 + e, 1 + e, 1 + e, outline[1]);
            Assert.Equal(UnitDiameter, Assert.Single(Assert.Single(result.CurveKnots)), 12);
            Assert.Equal(0.2, Assert.Single(Assert.Single(result.CurveSamples)), 12);
            double section = Math.PI * UnitDiameter * UnitDiameter / 4;
            Assert.Equal(new[] { section, section }, Assert.Single(result.Curves), new RoundedComparer());
        }

        sealed class RoundedComparer : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => Math.Abs(a - b) < 1e-12;
            public int GetHashCode(double value) => 0;
        }

        [Fact]
        public void DiametersAreClampedAndFlatCellsSizedFromTheirArea()
        {
            var (attributes, topology) = HexCells.Row(1);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            var thick = HexCells.Struts(attributes, topology, new List<double> { 0.2 }, minDiameter: 0.5);
            Assert.Equal(0.5, thick.CurveKnots[0][0]);
            // The density follows the clamped diameter: π·0.25²·√3 over a unit volume.
            Assert.Equal(Math.PI * 0.0625 * Math.Sqrt(3), thick.CurveSamples[0][0], 12);

            (attributes, topology) = HexCells.Row(1);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            Assert.Equal(0.2, HexCells.Struts(attributes, topology, new List<double> { 0.2 }, maxDiameter: 0.2).CurveKnots[0][0]);

            // A flat cell on the bottom face: its strut is the face diagonal, and its thickness
            // k·sqrt(fill)·area over that length returns the fill as density.
            (attributes, topology) = HexCells.Row(1, null, 0);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            var result = HexCells.Struts(attributes, topology, new List<double> { 0.3 });
            double k = 2 * Math.Sqrt(2) / Math.Sqrt(Math.Sqrt(3) * Math.PI);
            Assert.Equal(k * Math.Sqrt(0.3) / Math.Sqrt(2), result.CurveKnots[0][0], 12);
            Assert.Equal(0.3, result.CurveSamples[0][0], 12);
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 0) }, result.Segments[0].PointsReadOnly);
            Assert.Equal(2, result.SegmentSets.Count);
        }

        [Fact]
        public void ChainOfThreeStrutsGivesOneOutlineInEachOffsetMode()
        {
            // Tags 0, 1, 0 turn the middle cell's diagonal so that the three struts zigzag end to end.
            var (attributes, topology) = HexCells.Row(3, new[] { 0, 1, 0 });
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            var fill = new List<double> { 0.2, 0.2, 0.2 };
            var extended = Assert.Single(HexCells.Struts(attributes, topology, fill, offsetMode: 1, angleLimit: -90).SegmentSets);

            // Mode 1: ends extended along the struts, joints pushed 0.4 along the bisector and
            // 0.65·(4 − d) along the turn.
            double e = 0.5 * (4 - UnitDiameter) / Math.Sqrt(3);
            double turn = 0.65 * (4 - UnitDiameter) / Math.Sqrt(2);
            Assert.Equal(4, extended.Count);
            AssertPoint(-e, -e, -e, extended[0]);
            AssertPoint(1.4, 1 + turn, 1 + turn, extended[1]);
            AssertPoint(2.4, -turn, -turn, extended[2]);
            AssertPoint(3 + e, 1 + e, 1 + e, extended[3]);

            (attributes, topology) = HexCells.Row(3, new[] { 0, 1, 0 });
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            var shifted = Assert.Single(HexCells.Struts(attributes, topology, fill, offsetMode: 4, angleLimit: -90).SegmentSets);

            // Mode 4: the lone start has its star of eight rebuilt by three mirrorings (through
            // y = 1, x = 1, z = 0). The signed U sum of the eight directions is
            // (−4/√5 − 4/3, 4/√5 − 4/3, 0) and the V sum points up; both unit sums move the start by 4 − d.
            Assert.Equal(4, shifted.Count);
            var u = new Vector3d(-4 / Math.Sqrt(5) - 4.0 / 3, 4 / Math.Sqrt(5) - 4.0 / 3, 0);
            u.Normalize();
            AssertPoint(u.x * (4 - UnitDiameter), u.y * (4 - UnitDiameter), 4 - UnitDiameter, shifted[0]);

            // A lone strut in mode 4: its outline runs from start to end and keeps its diameter.
            (attributes, topology) = HexCells.Row(1);
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            var lone = HexCells.Struts(attributes, topology, new List<double> { 0.2 }, offsetMode: 4);
            Assert.Equal(2, Assert.Single(lone.SegmentSets).Count);
            Assert.Equal(UnitDiameter, Assert.Single(Assert.Single(lone.CurveKnots)), 12);
        }

        [Theory]
        [InlineData(0, new[] { 0.1, 0.2, 0.3 })]
        [InlineData(1, new[] { 0.1, 0.3, 0.2 })]
        [InlineData(2, new[] { 0.3, 0.1, 0.2 })]
        [InlineData(3, new[] { 0.3, 0.2, 0.1 })]
        [InlineData(4, new[] { 0.3, 0.2, 0.1 })]
        public void StrutsBelowTheAngleLimitAreReversedAndRegroupedByOrderMode(int orderMode, double[] fillOrder)
        {
            // The middle strut falls at 35°, below the limit 0: it is reversed and, in modes 1–4,
            // moved behind the rising ones. Each cell has its own fill, so the diameters show the order.
            var (attributes, topology) = HexCells.Row(3, new[] { 0, 1, 0 });
            HexMeshRefiner.Refine(attributes, topology, 0, false);
            var fill = new List<double> { 0.1, 0.2, 0.3 };

            var result = HexCells.Struts(attributes, topology, fill, orderMode, angleLimit: 0);

            var expected = fillOrder.Select(f => 2 * Math.Sqrt(f / (Math.PI * Math.Sqrt(3))));
            Assert.Equal(expected, result.CurveKnots.Select(g => Assert.Single(g)), new RoundedComparer());
            Assert.Equal(3, result.SegmentSets.Count);
            Assert.Equal(1, result.SegmentSets.Count(o => o[0].x > o[1].x));
        }

        [Fact]
        public void WeightsAndValuesFollowTheStrutsIntoTheirOwnSlots()
        {
            var (attributes, topology) = HexCells.Row(1);
            HexMeshRefiner.Refine(attributes, topology, 0, false);

            var result = HexMeshRefiner.Refine(attributes, topology, 0, false, 0.1, null, new List<double> { 0.2 }, new List<double> { 0.7 },
                new List<double> { 1 }, new List<double> { 2 }, new List<double> { 3 }, new List<double> { 4 }, 1, 1, 0);

            Assert.Equal(0.7, result.CurveBuffer.Single().Single());
            Assert.Equal(new[] { 1.0, 2, 3, 4 }, new[] { result.CurveWeights, result.CurveBounds, result.CurveTangents, result.CurveNormals }.Select(g => g.Single().Single()));
            // The stage-2 inputs are not overwritten by its results.
            Assert.Equal(8, result.AnchorPoints.Count);
            Assert.Equal(6, result.BorderSets.Count);
        }
    }
}
