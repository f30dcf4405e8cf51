using Clipper2Lib;
using g4;
using Geometry.Meshing;

namespace App.Offsetting
{
    /// <summary>
    /// Moves outlines between g4 polylines and Clipper's planar paths: a path keeps x and y, and a
    /// polyline made from a path lies at z = 0 until the caller sets its height.
    /// </summary>
    public static class PathConverter
    {
        /// <summary>Distance between the two points.</summary>
        public static double Distance(Vector3d center, Vector3d vertex)
        {
            return center.Distance(vertex);
        }

        public static PolyLine3d ToPolyline(PathD path)
        {
            var polyline = new PolyLine3d();
            foreach (PointD point in path)
                polyline.AppendVertex(new Vector3d(point.x, point.y, 0));
            return polyline;
        }

        public static PathD ToPath(PolyLine3d polyline)
        {
            var path = new PathD();
            foreach (Vector3d vertex in polyline)
                path.Add(new PointD(vertex.x, vertex.y));
            return path;
        }

        /// <summary>
        /// Simplification in place: MeshLabelingHelpers.PolylineOps.SimplifyPolyline compacts the
        /// kept vertices to the front, and the removed ones are then dropped from the end.
        /// </summary>
        public static int Simplify(PolyLine3d polyline, double tolerance)
        {
            int removed = MeshLabelingHelpers.PolylineOps.SimplifyPolyline(polyline, tolerance);
            polyline.RemoveLastVertices(removed);
            return removed;
        }
    }
}
