/*
 * Drives the cube filter component as a host would: meshes go into input 0, one solve runs, and
 * the outputs, warnings and preview draw calls are checked. As the assertions read them, output 0
 * is one combined mesh, output 1 the rebuilt cubes, output 2 the rejected input indices, output 3
 * the accepted inputs in height order, and output 4 the indices of faces kept from the combined
 * mesh. Each test builds fresh unit boxes with Host.Box; only the last test solves the same
 * component twice.
 */
using System.Collections.Generic;
using System.Linq;
using App.Cubes;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Tests.VeerOffCloud
{
    public class CubeFilterComponentTests
    {
        /// <summary>What the host does: hand the meshes to the input, run one solve.</summary>
        static CubeFilterComponent Solve(params Mesh[] meshes)
        {
            var component = new CubeFilterComponent();
            // Data is filled directly, so a null Mesh variable passed to Solve arrives as one null
            // element, which the rejection test relies on.
            component.Params.Input[0].Data.AddRange(meshes);
            component.ComputeData();
            return component;
        }

        /// <summary>
        /// Outputs come back as plain object lists, so the expected values below are boxed ints or
        /// meshes.
        /// </summary>
        static List<object> Output(GH_Component component, int index) => component.Params.Output[index].Data;

        /// <summary>
        /// The mesh pass alone emits both a shaded call and a wire call for each drawn mesh, so
        /// skipping the wire pass still shows outlines.
        /// </summary>
        static List<string> Preview(GH_Component component) => Host.Preview(component, wires: false);

        [Fact]
        public void OneBoxBecomesOneOrientedCube()
        {
            var component = Solve(Host.Box(0, 0, 0));

            var combined = (Mesh)Assert.Single(Output(component, 0));
            // A lone box keeps its eight corners and six quads, since no face can be shared with
            // another cube.
            Assert.Equal((8, 6), (combined.Vertices.Count, combined.Faces.Count));
            var cube = (Mesh)Assert.Single(Output(component, 1));
            // The first argument asks for a closed solid, and the out flags report consistent
            // winding and open edges.
            Assert.True(cube.IsManifold(true, out bool oriented, out bool hasBoundary));
            Assert.True(oriented);
            Assert.False(hasBoundary);
            // Every face points out of the box, whichever way round the input's faces run.
            var reversed = Solve(Host.Box(0, 0, 0, Host.BoxFaces.Select(face => face.Reverse().ToArray()).ToArray()));
            foreach (Mesh rebuilt in new[] { cube, (Mesh)Output(reversed, 1)[0] })
                Assert.All(Enumerable.Range(0, 6), face => Assert.True(rebuilt.FaceNormals[face] * (rebuilt.Faces.GetFaceCenter(face) - new Point3d(0.5, 0.5, 0.5)) > 0));
            Assert.Empty(Output(component, 2));
            Assert.Equal(new object[] { 0 }, Output(component, 3));
            // All six faces survive, so the kept-face indices run from 0 to 5.
            Assert.Equal(Enumerable.Range(0, 6).Cast<object>(), Output(component, 4));
            Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // Accepted cubes are drawn light grey at 0.7 transparency, with black wires.
            Assert.Equal(new[] { "DrawMeshShaded mesh(8 vertices, 6 faces, 0 colours) material(rgb(220,220,220), transparency 0.7)", "DrawMeshWires mesh(8 vertices, 6 faces) rgb(0,0,0)" }, Preview(component));
        }

        [Fact]
        public void CubesAreOrderedByMeanHeightAndFacesTwoCubesShareAreLeftOut()
        {
            // Input 0 is lifted above the two boxes that share their x = 1 face.
            var component = Solve(Host.Box(0, 0, 3), Host.Box(0, 0, 0), Host.Box(1, 0, 0));

            // Input 0 spans z 3 to 4 (mean 3.5) and inputs 1 and 2 span 0 to 1 (mean 0.5), so the
            // lifted box comes last and the tied pair keeps input order.
            Assert.Equal(new object[] { 1, 2, 0 }, Output(component, 3));
            Assert.Equal(3, Output(component, 1).Count);
            var combined = (Mesh)Output(component, 0)[0];
            // The combined mesh still holds all 18 faces; only output 4 drops the shared pair.
            Assert.Equal((24, 18), (combined.Vertices.Count, combined.Faces.Count));
            // Cube 0's face 3 (x = 1) and cube 1's face 2 (x = 1) are the shared pair.
            Assert.Equal(Enumerable.Range(0, 18).Except(new[] { 3, 8 }).Cast<object>(), Output(component, 4));
        }

        [Fact]
        public void EachRejectedMeshIsNamedInAWarningAndDrawnRed()
        {
            // The third face becomes a triangle, so the mesh has one non-quad face, at index 2.
            int[][] withTriangle = { Host.BoxFaces[0], Host.BoxFaces[1], new[] { 0, 1, 5 }, Host.BoxFaces[3], Host.BoxFaces[4], Host.BoxFaces[5] };
            Mesh collapsed = Host.Box(0, 0, 0);
            // Moving corner 7 onto corner 6 at (1, 1, 1) collapses the box while keeping all six
            // faces.
            collapsed.Vertices.SetVertex(7, 1, 1, 1);
            // These tables keep six quads over the eight corners but join them in orders that do
            // not form a box, and each is expected to raise its own warning.
            int[][] noTop = { new[] { 0, 1, 2, 3 }, new[] { 0, 4, 5, 6 }, new[] { 1, 7, 4, 5 }, new[] { 2, 6, 7, 4 }, new[] { 3, 5, 6, 7 }, new[] { 0, 5, 7, 1 } };
            int[][] twoUpper = { new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 7, 6 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            int[][] sharedUpper = { new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 }, new[] { 0, 4, 1, 2 }, new[] { 2, 6, 3, 1 }, new[] { 5, 6, 7, 4 }, new[] { 6, 7, 4, 5 } };
            // Each case pairs a mesh with its exact warning text and whether it is drawn red; the
            // null mesh is warned about but not drawn.
            var cases = new (Mesh Mesh, string Warning, bool Drawn)[]
            {
                (null, "bL0bl", false),
                (Host.Box(0, 0, 0, new[] { Host.BoxFaces[0], Host.BoxFaces[1] }), "bL0bMbm8bN2bn", true),
                (Host.Box(0, 0, 0, withTriangle), "bL0bO2bo", true),
                (collapsed, "bL0bP", true),
                (Host.Box(0, 0, 0, noTop), "bL0bpbs", true),
                (Host.Box(0, 0, 0, twoUpper), "bL0bpbT1bt2bU", true),
                (Host.Box(0, 0, 0, sharedUpper), "bL0bpbu", true),
            };

            foreach (var (mesh, warning, drawn) in cases)
            {
                var component = Solve(mesh);

                // A single warning per rejected mesh, with input 0 listed in output 2 and no cube
                // built.
                Assert.Equal(new[] { warning }, component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
                Assert.Equal(new object[] { 0 }, Output(component, 2));
                Assert.Empty(Output(component, 1));
                // Output 0 still holds one combined mesh, only empty.
                Assert.Empty(((Mesh)Output(component, 0)[0]).Vertices);
                // A drawn rejection shows as one red shaded call plus one wire call.
                Assert.Equal(drawn ? 2 : 0, Preview(component).Count(call => call.Contains("rgb(220,0,0)") || call.StartsWith("DrawMeshWires")));
            }
        }

        [Fact]
        public void EachSolveStartsWithAnEmptyPreviewAndNothingIsDrawnWhenHidden()
        {
            // The good cube and the rejected one-face mesh each add two calls, giving four.
            var component = Solve(Host.Box(0, 0, 0), Host.Box(0, 0, 5, new[] { Host.BoxFaces[0] }));
            Assert.Equal(4, Preview(component).Count);

            // Re-solving must clear the previous draw list, so only the new box's two calls
            // remain.
            component.Params.Input[0].Data.Clear();
            component.Params.Input[0].Data.Add(Host.Box(0, 0, 0));
            component.ComputeData();
            Assert.Equal(2, Preview(component).Count);

            // Hiding the component stops drawing even though its solved data stays.
            component.Hidden = true;
            Assert.Empty(Preview(component));
        }
    }
}
