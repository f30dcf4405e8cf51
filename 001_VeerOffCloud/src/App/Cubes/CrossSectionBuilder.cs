using System;
using System.Collections.Generic;
using ag;
using g4;

namespace App.Cubes
{
    /// <summary>
    /// Cross sections of the mesh, as vectors in GetSections(). Without features there is one section across
    /// the whole mesh: the diagonal of its bounding box (max − min). With features there is one
    /// section along each crease in GetCreases(), from its first vertex to its second. With lockAngle, a
    /// section within angleDeg of a direction already kept is left out.
    /// </summary>
    public static class CrossSectionBuilder
    {
        public static void Build(DMeshGeometry geometry, bool hasFeatures, bool lockAngle, double angleDeg)
        {
            DMesh3 mesh = geometry.GetMesh();
            var sections = new List<Vector3d>();
            if (!hasFeatures)
            {
                AxisAlignedBox3d bounds = mesh.CachedBounds;
                sections.Add(mesh.VertexCount == 0 ? Vector3d.Zero : bounds.Max - bounds.Min);
            }
            else
            {
                foreach (Index2i crease in geometry.GetCreases())
                {
                    Vector3d section = mesh.GetVertex(crease.b) - mesh.GetVertex(crease.a);
                    if (!lockAngle || sections.TrueForAll(kept => Math.Min(kept.AngleR(section), Math.PI - kept.AngleR(section)) * 180 / Math.PI >= angleDeg))
                        sections.Add(section);
                }
            }
            geometry.SetSections(sections);
        }
    }
}
