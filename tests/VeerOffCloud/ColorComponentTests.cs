/*
 * Drives the Grasshopper components VertexColorComponent and MeshVertexColorizer without a canvas.
 * The helpers put meshes, a number tree and VertexValueSet inputs straight into the input
 * parameters, run ComputeData once, and read back the output goo and runtime messages. Host
 * supplies the box meshes and reads output fields and preview draw calls as strings, so
 * expectations are text such as space-separated value lists. Errors are compared as exact joined
 * codes, and each failing case also expects no output.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ag;
using App.Cubes;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Tests.VeerOffCloud
{
    public class ColorComponentTests
    {
        /// <summary>
        /// Eight copies of a value joined by spaces, the field text for one value spread over a
        /// box's eight vertices, e.g. "0.5 0.5 0.5 0.5 0.5 0.5 0.5 0.5".
        /// </summary>
        static string Eighths(double value) => string.Join(" ", Enumerable.Repeat(value, 8));

        /// <summary>What the host does: meshes, the number tree (branch i for mesh i) and value sets in, one solve.</summary>
        static VertexColorComponent VertexColor(Mesh[] meshes, double[][] values, params VertexValueSet[] sets)
        {
            var tree = new GH_Structure<GH_Number>();
            for (int i = 0; i < values.Length; i++)
                foreach (double value in values[i])
                    tree.Append(new GH_Number(value), new GH_Path(i));
            var component = new VertexColorComponent();
            // Input order is meshes, number tree, value sets.
            component.Params.Input[0].Data.AddRange(meshes);
            component.Params.Input[1].Data.Add(tree);
            component.Params.Input[2].Data.AddRange(sets);
            component.ComputeData();
            return component;
        }

        static MeshVertexColorizer Colorize(Mesh mesh, params VertexValueSet[] sets)
        {
            var component = new MeshVertexColorizer();
            component.Params.Input[0].Data.Add(mesh);
            component.Params.Input[1].Data.AddRange(sets);
            component.ComputeData();
            return component;
        }

        /// <summary>
        /// Channels go to the constructor in index order 0 to 4; unset channels stay null.
        /// </summary>
        static VertexValueSet Set(List<double>[] channels, bool creases = false, bool bothSides = false) =>
            new VertexValueSet(channels[0], channels[1], channels[2], channels[3], channels[4], creases, bothSides);

        static VertexValueSet Channel(int index, params double[] values)
        {
            var channels = new List<double>[5];
            channels[index] = values.ToList();
            return Set(channels);
        }

        static List<object> Goos(GH_Component component) => component.Params.Output[0].Data;

        /// <summary>
        /// Messages are joined with |, so an empty string means no error.
        /// </summary>
        static string Errors(GH_Component component) => string.Join("|", component.RuntimeMessages(GH_RuntimeMessageLevel.Error));

        /// <summary>
        /// One colour per box corner, in vertex order.
        /// </summary>
        static readonly Color[] Corners = { Color.Black, Color.Red, Color.Yellow, Color.Lime, Color.Blue, Color.Magenta, Color.White, Color.Cyan };

        /// <summary>A coloured unit box whose six faces each bring their own eight corners: 48 vertices before welding.</summary>
        static Mesh SplitBox()
        {
            var split = new Mesh();
            foreach (int[] face in Host.BoxFaces)
                split.Append(Host.Box(0, 0, 0, new[] { face }, Corners));
            return split;
        }

        [Fact]
        public void OneValueIsSpreadOverTheMeshAndAFullListIsKept()
        {
            // Mesh 0 gets one value, spread to its eight vertices; mesh 1 gets eight values, one
            // per vertex, kept as given.
            var component = VertexColor(new[] { Host.Box(0, 0, 0), Host.Box(0, 0, 3) }, new[] { new[] { 0.5 }, new double[] { 0, 1, 2, 3, 4, 5, 6, 7 } });

            Assert.Empty(Errors(component));
            Assert.Equal(2, Goos(component).Count);
            Assert.Equal(Eighths(0.5), Host.Field(Goos(component)[0], "values"));
            Assert.Equal("0 1 2 3 4 5 6 7", Host.Field(Goos(component)[1], "values"));
            // No value set was given, so the expected field text is empty.
            Assert.Equal("", Host.Field(Goos(component)[0], "F"));
            // Without crease processing the one section spans the box, min to max.
            Assert.Equal("1 (1, 1, 1)", Host.Field(Goos(component)[0], "sections"));
            // Two shaded-preview calls for the two meshes.
            Assert.Equal(2, Host.Preview(component, wires: false).Count);

            // The mesh is welded on a copy; the one handed in keeps its own vertices.
            Mesh split = SplitBox();
            // One value still fills exactly eight vertices, the count of the welded box, not 48.
            Assert.Equal(Eighths(0.5), Host.Field(Goos(VertexColor(new[] { split }, new[] { new[] { 0.5 } }))[0], "values"));
            Assert.Equal(48, split.Vertices.Count);
        }

        [Fact]
        public void ValueSetsAreSharedOrMatchedOnePerMesh()
        {
            var boxes = new[] { Host.Box(0, 0, 0), Host.Box(0, 0, 3) };
            var values = new[] { new[] { 0.5 }, new[] { 0.5 } };

            // One set is shared by both meshes.
            var shared = VertexColor(boxes, values, Channel(0, 0.25));
            Assert.All(Goos(shared), goo => Assert.Equal(Eighths(0.25), Host.Field(goo, "F")));

            // Two sets for two meshes pair by index. Mesh 0 takes channel 0 and mesh 1 takes
            // channel 1, each leaving the other slot empty.
            var perMesh = VertexColor(new[] { Host.Box(0, 0, 0), Host.Box(0, 0, 3) }, values, Channel(0, 0.25), Channel(1, 0.75));
            Assert.Equal((Eighths(0.25), ""), (Host.Field(Goos(perMesh)[0], "F"), Host.Field(Goos(perMesh)[0], "D")));
            Assert.Equal(("", Eighths(0.75)), (Host.Field(Goos(perMesh)[1], "F"), Host.Field(Goos(perMesh)[1], "D")));

            // Three sets for two meshes fit neither rule, so the solve stops with no output.
            var tooMany = VertexColor(new[] { Host.Box(0, 0, 0), Host.Box(0, 0, 3) }, values, Channel(0, 1), Channel(0, 1), Channel(0, 1));
            Assert.Equal("CA3Ca2Bf", Errors(tooMany));
            Assert.Empty(Goos(tooMany));
        }

        [Theory]
        [InlineData(0, "F", "BH")]
        [InlineData(1, "D", "CB")]
        [InlineData(2, "d", "Cb")]
        [InlineData(3, "E", "CC")]
        [InlineData(4, "e", "Cc")]
        public void EachChannelLandsInItsSlotOrReportsAWrongLength(int channel, string slot, string error)
        {
            // Eight values match the eight vertices and land in the slot of that channel.
            var stored = VertexColor(new[] { Host.Box(0, 0, 0) }, new[] { new[] { 0.5 } }, Channel(channel, 0, 1, 2, 3, 4, 5, 6, 7));
            Assert.Equal("0 1 2 3 4 5 6 7", Host.Field(Goos(stored)[0], slot));

            // Two values for eight vertices fail. The expected text is the channel's own code
            // followed by a suffix shared by every channel.
            var wrong = VertexColor(new[] { Host.Box(0, 0, 0) }, new[] { new[] { 0.5 } }, Channel(channel, 1, 2));
            Assert.Equal(error + "2Bh8Bf", Errors(wrong));
            Assert.Empty(Goos(wrong));
        }

        [Fact]
        public void CreasesOfABoxAreFoundOnTheirSideAndGiveTheSections()
        {
            // There are no channel values at all; only the crease flags differ between the two
            // solves.
            var channels = new List<double>[5];

            var creases = VertexColor(new[] { Host.Box(0, 0, 0) }, new[] { new[] { 0.5 } }, Set(channels, creases: true));
            object goo = Goos(creases)[0];
            // The twelve box edges fold outward by 90°; the quads' diagonals are flat.
            Assert.StartsWith("12 ", Host.Field(goo, "creases"));
            Assert.StartsWith("12 ", Host.Field(goo, "sections"));
            // With wires on, the preview draws polylines.
            Assert.Contains(Host.Preview(creases, wires: true), call => call.StartsWith("DrawPolyline"));

            // The second pass looks for inward folds: a box has none, so the one spanning section is back.
            var bothSides = VertexColor(new[] { Host.Box(0, 0, 0) }, new[] { new[] { 0.5 } }, Set(channels, creases: true, bothSides: true));
            Assert.Equal("0", Host.Field(Goos(bothSides)[0], "creases"));
            Assert.Equal("1 (1, 1, 1)", Host.Field(Goos(bothSides)[0], "sections"));
        }

        [Fact]
        public void InputsThatCannotBeUsedStopTheSolveWithTheirMessage()
        {
            // No meshes, three values for an eight-vertex box, and no values each stop the solve
            // with an error.
            Assert.Equal("BD", Errors(VertexColor(new Mesh[0], new double[0][])));
            Assert.Equal("Be3BF8Bf", Errors(VertexColor(new[] { Host.Box(0, 0, 0) }, new[] { new double[] { 1, 2, 3 } })));
            Assert.Equal("Be0BF8Bf", Errors(VertexColor(new[] { Host.Box(0, 0, 0) }, new double[0][])));

            // A box with no faces yields a warning rather than an error, and still no output.
            var invalid = VertexColor(new[] { Host.Box(0, 0, 0, new int[0][]) }, new[] { new[] { 0.5 } });
            Assert.Equal(new[] { "bZ" }, invalid.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Goos(invalid));

            // Three triangles on one edge are not manifold.
            var fin = Host.Box(0, 0, 0, new[] { new[] { 0, 1, 4 }, new[] { 0, 1, 3 }, new[] { 0, 1, 7 } });
            // Both components give the same error for this mesh.
            Assert.Equal("bz", Errors(VertexColor(new[] { fin }, new[] { new[] { 0.5 } })));
            Assert.Equal("bz", Errors(Colorize(Host.Box(0, 0, 0, new[] { new[] { 0, 1, 4 }, new[] { 0, 1, 3 }, new[] { 0, 1, 7 } }, Corners))));
        }

        [Fact]
        public void ColorizerTakesTheValuesFromTheMeshColours()
        {
            // Channel 2 has one value, spread to eight vertices. Channel 4 is an empty list and
            // ends up like an absent channel, with an empty field.
            var component = Colorize(Host.Box(0, 0, 0, null, Corners), Set(new[] { null, null, new List<double> { 0.5 }, null, new List<double>() }, creases: true));

            Assert.Empty(Errors(component));
            // Grey here is the mean of the three colour components over 255: black gives 0, red
            // 1/3 ≈ 0.3333, yellow 2/3 ≈ 0.6667 and white 1, matching the corner order.
            object goo = Assert.Single(Goos(component));
            // Each value is the grey level of its corner's colour.
            Assert.Equal("0 0.3333 0.6667 0.3333 0.3333 0.6667 1 0.6667", Host.Field(goo, "values"));
            Assert.Equal(Eighths(0.5), Host.Field(goo, "d"));
            Assert.Equal("", Host.Field(goo, "e"));
            Assert.StartsWith("12 ", Host.Field(goo, "creases"));
            // The preview mesh has 12 triangles, each with its own three vertices, so 12 × 3 = 36,
            // with one colour per vertex.
            Assert.StartsWith("DrawMeshShaded mesh(36 vertices, 12 faces, 36 colours)", Assert.Single(Host.Preview(component, wires: false)));

            // The mesh is welded on a copy; the one handed in keeps its own vertices.
            Mesh split = SplitBox();
            // The split box gives the same eight grey values as the plain box.
            Assert.Equal("0 0.3333 0.6667 0.3333 0.3333 0.6667 1 0.6667", Host.Field(Assert.Single(Goos(Colorize(split))), "values"));
            Assert.Equal(48, split.Vertices.Count);
        }

        [Fact]
        public void ColorizerRejectsAMeshWithoutColours()
        {
            var component = Colorize(Host.Box(0, 0, 0));

            // Without vertex colours there is nothing to derive values from, so the solve stops
            // with an error and no output.
            Assert.Equal("CH", Errors(component));
            Assert.Empty(Goos(component));
        }
    }
}
