using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using g4;

namespace ag
{
    /// <summary>
    /// What the colour components hand on for one mesh: the g4 mesh itself (the stored instance,
    /// not a copy), its orientation, the main value of each vertex, five value channels, the creases
    /// the last crease pass found and the cross-section vectors. Every list starts empty.
    /// </summary>
    public class DMeshGeometry
    {
        private DMesh3 mesh = new DMesh3();
        private Quaterniond orientation = Quaterniond.Identity;
        private List<double> values = new List<double>();
        private readonly List<double>[] channels = { new List<double>(), new List<double>(), new List<double>(), new List<double>(), new List<double>() };
        private List<Index2i> creases = new List<Index2i>();
        private List<Vector3d> sections = new List<Vector3d>();

        public DMesh3 GetMesh() => mesh;
        public void SetMesh(DMesh3 value) => mesh = value;
        public void SetOrientation(Quaterniond value) => orientation = value;

        /// <summary>The main value of each vertex.</summary>
        public List<double> GetValues() => values;
        public void SetValues(List<double> value) => values = value;

        // Channels 1 to 5, as VertexValueSet's First to Fifth; ToString names them F, D, d, E and e.
        public void SetFirst(List<double> value) => channels[0] = value;
        public void SetSecond(List<double> value) => channels[1] = value;
        public void SetThird(List<double> value) => channels[2] = value;
        public void SetFourth(List<double> value) => channels[3] = value;
        public void SetFifth(List<double> value) => channels[4] = value;

        /// <summary>The creases found by the last EdgeCreaseProcessor pass, as vertex id pairs.</summary>
        public List<Index2i> GetCreases() => creases;
        public void SetCreases(List<Index2i> value) => creases = value;

        /// <summary>The cross-section vectors made by CrossSectionBuilder.</summary>
        public IEnumerable<Vector3d> GetSections() => sections;
        public void SetSections(List<Vector3d> value) => sections = value;

        /// <summary>What the geometry holds, one item a line, as a host shows it.</summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.Append($"{mesh.VertexCount} vertices, {mesh.TriangleCount} triangles, orientation ({orientation.x}, {orientation.y}, {orientation.z}, {orientation.w})");
            text.Append("\nvalues: " + Join(values));
            string[] names = { "F", "D", "d", "E", "e" };
            for (int i = 0; i < channels.Length; i++)
                text.Append($"\n{names[i]}: " + Join(channels[i]));
            text.Append($"\ncreases: {creases.Count}" + string.Concat(creases.Select(c => $" {c.a}-{c.b}")));
            text.Append($"\nsections: {sections.Count}" + string.Concat(sections.Select(v => $" ({Format(v.x)}, {Format(v.y)}, {Format(v.z)})")));
            return text.ToString();
        }

        private static string Join(List<double> list) => string.Join(" ", list.Select(Format));

        private static string Format(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);
    }
}
