/*
 * Checks the curves, the mesh and the values in that order, then calls ExtractLevelPolylines with
 * the tolerance and level. Any missing input returns an empty list with its own message.
 */
using g4;
using Geometry.Meshing;
using pa;
using System.Collections.Generic;

namespace App.Offsetting
{
    public class PolylineExtractor
    {
        public (string, List<PolyLine3d>) ExtractPolylines(DMesh3 mesh, List<DCurve3> curves, List<double> values, double tolerance = 0.3, int level = 2)
        {
            var toolpath = new List<PolyLine3d>();
            string message = StringResources.GetText13();
            if (curves == null)
            {
                // Unlike ContourBuilder, a failure replaces the starting message instead of
                // appending to it.
                message = StringResources.GetText11();
                return (message, toolpath);
            }

            if (mesh == null)
            {
                message = StringResources.GetText12();
                return (message, toolpath);
            }

            if (values == null)
            {
                message = StringResources.GetText30();
                return (message, toolpath);
            }

            // The tolerance of 0.3 and level of 2 are defaults passed through unchanged.
            toolpath = MeshLabelingHelpers.PolylineOps.ExtractLevelPolylines(mesh, curves, values, tolerance, level);

            return (message, toolpath);
        }
    }
}
