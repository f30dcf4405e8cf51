/*
 * Checks g4's MeshWelder on a fan of three triangles whose vertices are all unshared, so the seams
 * stay open until welded, and checks the LinearFalloff and WyvillFalloff curves. SplitFan shifts
 * each triangle's copies by k·jitter. A jitter of 0 allows exact welding, while 1e-4 needs a
 * tolerance above that gap. The tests compare vertex counts, averaged colours, boundary-edge
 * counts and falloff values at chosen points.
 */
using System;
using g4;
using Xunit;

namespace Tests.G4
{
    public class MeshWelderTests
    {
        static readonly Vector3f[] CenterColors = { new Vector3f(1, 0, 0), new Vector3f(0, 0, 1), new Vector3f(0, 1, 0) };

        /// <summary>
        /// A fan of three triangles around the origin, each with its own copies of its three
        /// vertices (nine in all, five distinct points), every copy of triangle k moved by k·jitter
        /// along x. The three copies of the centre are red, blue and green.
        /// </summary>
        static DMesh3 SplitFan(double jitter)
        {
            // Normals and colours are enabled so the weld has attributes to merge.
            var mesh = new DMesh3(wantNormals: true, wantColors: true);
            for (int k = 0; k < 3; k++)
            {
                var shift = new Vector3d(k * jitter, 0, 0);
                var up = new Vector3f(0, 0, 1);
                int c = mesh.AppendVertex(new NewVertexInfo(shift, up, CenterColors[k]));
                // Triangle k spans angles k to k + 1 radians, so its second outer point repeats
                // the first outer point of triangle k + 1, giving five distinct points in all.
                int p = mesh.AppendVertex(new NewVertexInfo(new Vector3d(Math.Cos(k), Math.Sin(k), 0) + shift, up, Vector3f.Zero));
                int q = mesh.AppendVertex(new NewVertexInfo(new Vector3d(Math.Cos(k + 1), Math.Sin(k + 1), 0) + shift, up, Vector3f.Zero));
                mesh.AppendTriangle(c, p, q);
            }
            return mesh;
        }

        [Fact]
        public void IdenticalWeldMergesSeamsAndAveragesColours()
        {
            DMesh3 welded = MeshWelder.WeldMesh(SplitFan(0), MeshWelder.Strategy.IdenticalVertexWeld);

            Assert.Equal(5, welded.VertexCount);
            Assert.Equal(3, welded.TriangleCount);
            // Running mean over the three copies of the centre, not a pairwise average.
            Vector3f center = welded.GetVertexColor(0);
            // The three colours (1, 0, 0), (0, 0, 1) and (0, 1, 0) average to 1/3 each; folding
            // them in pairs would give 0.25, 0.5, 0.25 instead.
            Assert.Equal(1 / 3f, center.x, 5);
            Assert.Equal(1 / 3f, center.y, 5);
            Assert.Equal(1 / 3f, center.z, 5);
            Assert.Equal(new Vector3f(0, 0, 1), welded.GetVertexNormal(0));
        }

        [Fact]
        public void EachStrategyOnNearlyCoincidentSeams()
        {
            DMesh3 mesh = SplitFan(1e-4);

            // NoProcessing returns the same instance, not a copy.
            Assert.Same(mesh, MeshWelder.WeldMesh(mesh, MeshWelder.Strategy.NoProcessing));
            // Copies differ by 1e-4 along x, so an exact weld merges nothing.
            Assert.Equal(9, MeshWelder.WeldMesh(mesh, MeshWelder.Strategy.IdenticalVertexWeld).VertexCount);
            // A tolerance of 1e-3 covers the largest gap, 2e-4 between triangles 0 and 2.
            Assert.Equal(5, MeshWelder.WeldMesh(mesh, MeshWelder.Strategy.TolerantVertexWeld, 1e-3).VertexCount);
            // Auto finds the cracks and keeps the tolerant weld, which has fewer boundary edges.
            Assert.Equal(5, MeshWelder.WeldMesh(mesh, MeshWelder.Strategy.AutoBestResult, 1e-3).VertexCount);
            // Below the gap no crack is seen, so the identical weld stands.
            Assert.Equal(9, MeshWelder.WeldMesh(mesh, MeshWelder.Strategy.AutoBestResult, 1e-6).VertexCount);
        }

        [Fact]
        public void TolerantWeldDropsTrianglesThatCollapse()
        {
            var mesh = new DMesh3();
            mesh.AppendVertex(new NewVertexInfo(new Vector3d(0, 0, 0), Vector3f.Zero, Vector3f.Zero));
            mesh.AppendVertex(new NewVertexInfo(new Vector3d(1e-5, 0, 0), Vector3f.Zero, Vector3f.Zero));
            mesh.AppendVertex(new NewVertexInfo(new Vector3d(0, 1, 0), Vector3f.Zero, Vector3f.Zero));
            mesh.AppendTriangle(0, 1, 2);

            // Vertices 0 and 1 are 1e-5 apart and merge. The triangle is then left with only two
            // distinct vertices and is dropped, while both remaining vertices are kept.
            DMesh3 welded = MeshWelder.WeldMeshTolerant(mesh, 1e-3);

            Assert.Equal(2, welded.VertexCount);
            Assert.Equal(0, welded.TriangleCount);
        }

        [Fact]
        public void CheckForCracksCountsBoundaryEdgesAndFindsCloseBoundaryVertices()
        {
            // Unwelded, none of the 3 × 3 = 9 edges is shared, so all nine are boundary edges, and
            // copies within 1e-3 of each other mark a crack.
            Assert.True(MeshWelder.CheckForCracks(SplitFan(1e-4), out int split, 1e-3));
            Assert.Equal(9, split);

            DMesh3 welded = MeshWelder.WeldMeshIdentical(SplitFan(0));
            // After the weld, two centre edges are each shared by two triangles, giving 9 − 2 × 2
            // = 5 boundary edges with no close boundary vertices left.
            Assert.False(MeshWelder.CheckForCracks(welded, out int open, 1e-3));
            Assert.Equal(5, open);
        }
    }

    public class FalloffTests
    {
        [Fact]
        public void LinearFalloffWithAndWithoutConstantRange()
        {
            var plain = new LinearFalloff();
            // These values fit 1 − t clamped to 0..1: 0.25 gives 0.75, −3 gives 1, and 2 gives 0.
            Assert.Equal(0.75, plain.FalloffT(0.25), 12);
            Assert.Equal(1.0, plain.FalloffT(-3));
            Assert.Equal(0.0, plain.FalloffT(2));

            // Duplicate keeps the ConstantRange of 0.5. Any t up to 0.5 gives 1, and beyond it t
            // is rescaled, (0.75 − 0.5) / 0.5 = 0.5, giving 0.5.
            var held = (LinearFalloff)new LinearFalloff { ConstantRange = 0.5 }.Duplicate();
            Assert.Equal(1.0, held.FalloffT(0.25));
            Assert.Equal(0.5, held.FalloffT(0.75), 12);
        }

        [Fact]
        public void WyvillFalloffWithAndWithoutConstantRange()
        {
            var plain = new WyvillFalloff();
            Assert.Equal(1.0, plain.FalloffT(0));
            // These values fit (1 − t²)³: t = 0.5 gives 0.75³ = 0.421875, and past 1 the result is
            // 0.
            Assert.Equal(0.421875, plain.FalloffT(0.5), 12);
            Assert.Equal(0.0, plain.FalloffT(1.5));

            // With a range of 0.5, t = 0.75 rescales to 0.5 and gives the same 0.421875, while t =
            // 1 maps to 1 and gives 0.
            var held = (WyvillFalloff)new WyvillFalloff { ConstantRange = 0.5 }.Duplicate();
            Assert.Equal(1.0, held.FalloffT(0.25));
            Assert.Equal(0.421875, held.FalloffT(0.75), 12);
            Assert.Equal(0.0, held.FalloffT(1));
        }
    }
}
