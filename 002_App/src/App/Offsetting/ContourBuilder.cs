/*
 * Validates a mesh, its per-vertex values and the target values in turn, then hands them to
 * OffsetContourLevels. The result is a message, a mesh type and a list of values. Any failed check
 * returns at once with mesh type 0, an empty list and a message that has a further StringResources
 * text appended.
 */
using Clipper2Lib;
using g4;
using Geometry.Meshing;
using pa;
using System.Collections.Generic;

namespace App.Offsetting
{
    public class ContourBuilder
    {
        public (string, int, List<double>) BuildOffsetContours(DMesh3 mesh, List<double> vertexValues, List<double> targetValues, double distance, int mode = 0, double scale = 1)
        {
            // Every check appends to this starting text, so a failure message keeps it as a
            // prefix. A success returns it unchanged.
            string message = StringResources.GetText23();
            int meshType = 0;
            var values = new List<double>();
            if (mesh == null)
            {
                message = message + StringResources.GetText24();
                return (message, meshType, values);
            }
            if (vertexValues == null)
            {
                message += StringResources.GetText25();
                return (message, meshType, values);
            }

            // Requires exactly one value per mesh vertex. For example, a mesh with 100 vertices
            // needs 100 values.
            if (vertexValues.Count != mesh.VertexCount)
            {
                message += StringResources.GetText26();
                return (message, meshType, values);
            }

            if (targetValues == null)
            {
                message += StringResources.GetText27();
                return (message, meshType, values);
            }

            (meshType, values) = MeshLabelingHelpers.PolylineOps.OffsetContourLevels(mesh, vertexValues, targetValues, distance, mode, scale);

            return (message, meshType, values);
        }
    }
}
