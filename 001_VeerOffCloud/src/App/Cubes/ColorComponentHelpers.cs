using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ag;
using g4;
using Geometry.Meshing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Mesh = Rhino.Geometry.Mesh;

namespace App.Cubes
{
    /// <summary>Reading a component's number tree, and the colour mapping of its preview.</summary>
    public static class ColorComponentHelpers
    {
        /// <summary>
        /// The numbers in branch path of the tree; an empty list (isEmpty true) when that branch is
        /// missing or holds nothing. name is the input the tree came from.
        /// </summary>
        public static List<double> BranchValues(GH_Structure<GH_Number> tree, GH_Path path, string name, out bool isEmpty)
        {
            List<double> values = tree.PathExists(path) ? tree[path].Select(number => number.Value).ToList() : new List<double>();
            isEmpty = values.Count == 0;
            return values;
        }

        public class ColorMappingResult
        {
            /// <summary>The shaded preview mesh, carrying vertex colours; null when there is none.</summary>
            public Mesh PreviewMesh;
            public List<Rhino.Geometry.Point3d> LandmarkPoints = new List<Rhino.Geometry.Point3d>();
            public List<Color> LandmarkColors = new List<Color>();
            public List<List<Rhino.Geometry.Point3d>> Polylines = new List<List<Rhino.Geometry.Point3d>>();
            public List<Color> PolylineColors = new List<Color>();
        }

        /// <summary>
        /// Every triangle takes the palette colour of its label from
        /// MeshLabelingHelpers.PolylineOps.ClassifyTriangleIds (keys 0–4), on a preview mesh whose
        /// triangles have corners of their own, so each is one flat colour (null for a mesh without
        /// triangles). The creases in GetCreases() are chained into polylines
        /// (MeshLabelingHelpers.PolylineOps.ChainLabeledLines), each coloured by the label of the
        /// triangle its first crease borders; the two ends of each polyline are its key points, in its
        /// colour.
        /// </summary>
        public static ColorMappingResult MapColors(DMeshGeometry geometry, Dictionary<int, Color> palette)
        {
            DMesh3 mesh = geometry.GetMesh();
            var result = new ColorMappingResult();
            if (mesh.TriangleCount == 0)
                return result;
            List<int> labels = MeshLabelingHelpers.PolylineOps.ClassifyTriangleIds(mesh, false);

            result.PreviewMesh = new Mesh();
            foreach (int t in mesh.TriangleIndices())
            {
                Index3i tri = mesh.GetTriangle(t);
                int first = result.PreviewMesh.Vertices.Count;
                foreach (int v in new[] { tri.a, tri.b, tri.c })
                {
                    result.PreviewMesh.Vertices.Add(ToRhino(mesh.GetVertex(v)));
                    result.PreviewMesh.VertexColors.Add(palette[labels[t]]);
                }
                result.PreviewMesh.Faces.AddFace(first, first + 1, first + 2);
            }

            var lines = new List<Line3d>();
            var lineLabels = new List<int>();
            foreach (Index2i crease in geometry.GetCreases())
            {
                Vector3d start = mesh.GetVertex(crease.a);
                lines.Add(new Line3d(start, mesh.GetVertex(crease.b) - start));
                lineLabels.Add(labels[mesh.VtxTrianglesItr(crease.a).First(t => mesh.VtxTrianglesItr(crease.b).Contains(t))]);
            }
            var (polylines, polylineLabels) = MeshLabelingHelpers.PolylineOps.ChainLabeledLines(lines, lineLabels);
            for (int i = 0; i < polylines.Count; i++)
            {
                Color color = palette[polylineLabels[i][0]];
                result.Polylines.Add(polylines[i].Vertices.Select(ToRhino).ToList());
                result.PolylineColors.Add(color);
                result.LandmarkPoints.Add(ToRhino(polylines[i].Start));
                result.LandmarkPoints.Add(ToRhino(polylines[i].End));
                result.LandmarkColors.Add(color);
                result.LandmarkColors.Add(color);
            }
            return result;
        }

        private static Rhino.Geometry.Point3d ToRhino(g4.Vector3d v) => new Rhino.Geometry.Point3d(v.x, v.y, v.z);
    }
}
