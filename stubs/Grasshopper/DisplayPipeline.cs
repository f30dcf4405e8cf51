// Stand-in for the host's display pipeline (Rhino.Display), which cannot run here. It renders
// nothing: it records each call it is asked to draw, so a host can show or check them.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle { ActivePoint, RoundSimple }

    public class DisplayMaterial : System.IDisposable
    {
        public DisplayMaterial() : this(Color.White) { }

        public DisplayMaterial(Color diffuse)
        {
            Diffuse = diffuse;
        }

        public Color Diffuse { get; set; }
        public double Transparency { get; set; }

        /// <summary>The host releases the material's display resources here; the stand-in holds none.</summary>
        public void Dispose() { }
    }

    public class DisplayPipeline
    {
        /// <summary>One line per draw call, in order.</summary>
        public List<string> Calls { get; } = new List<string>();

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material)
        {
            Calls.Add($"DrawMeshShaded mesh({mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces, {mesh.VertexColors.Count} colours) material({Name(material.Diffuse)}, transparency {material.Transparency})");
        }

        public void DrawMeshWires(Mesh mesh, Color color)
        {
            Calls.Add($"DrawMeshWires mesh({mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces) {Name(color)}");
        }

        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness)
        {
            Calls.Add($"DrawPolyline {polyline.Count()} points {Name(color)} thickness {thickness}");
        }

        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color)
        {
            Calls.Add($"DrawPoint ({point.X}, {point.Y}, {point.Z}) {style} radius {radius} {Name(color)}");
        }

        private static string Name(Color color) => $"rgb({color.R},{color.G},{color.B})";
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewArgs
    {
        Rhino.Display.DisplayPipeline Display { get; }
    }

    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public Rhino.Display.DisplayPipeline Display { get; } = new Rhino.Display.DisplayPipeline();
    }
}
