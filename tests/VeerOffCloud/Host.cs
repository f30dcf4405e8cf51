using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Tests.VeerOffCloud
{
    /// <summary>Rhino meshes for the components, and the host's reading of a preview.</summary>
    static class Host
    {
        public static readonly int[][] BoxFaces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 1, 2, 6, 5 }, new[] { 0, 4, 7, 3 } };

        /// <summary>Eight corners of the unit box at (x, y, z), then the given faces (3 or 4 indices each), then the colours if any.</summary>
        public static Mesh Box(double x, double y, double z, int[][] faces = null, Color[] colors = null)
        {
            var mesh = new Mesh();
            foreach (var (dx, dy, dz) in new[] { (0, 0, 0), (1, 0, 0), (1, 1, 0), (0, 1, 0), (0, 0, 1), (1, 0, 1), (1, 1, 1), (0, 1, 1) })
                mesh.Vertices.Add(x + dx, y + dy, z + dz);
            foreach (int[] f in faces ?? BoxFaces)
            {
                if (f.Length == 4)
                    mesh.Faces.AddFace(f[0], f[1], f[2], f[3]);
                else
                    mesh.Faces.AddFace(f[0], f[1], f[2]);
            }
            foreach (Color color in colors ?? new Color[0])
                mesh.VertexColors.Add(color);
            return mesh;
        }

        public static List<string> Preview(GH_Component component, bool wires)
        {
            var args = new GH_PreviewArgs();
            component.DrawViewportMeshes(args);
            if (wires)
                component.DrawViewportWires(args);
            return args.Display.Calls;
        }

        /// <summary>One line of what a goo holds, as the host shows it: the text after "name: ".</summary>
        public static string Field(object goo, string name) =>
            goo.ToString().Split('\n').First(line => line.StartsWith(name + ":")).Substring(name.Length + 1).Trim();
    }
}
