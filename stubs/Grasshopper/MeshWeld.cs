// Stand-in for the host (RhinoCommon's Mesh.Weld, which the Rhino3dm package lacks). It welds for
// real: coincident vertices whose normals differ by at most the angle become one vertex, so an angle
// of π merges every coincident vertex. It lives in the global namespace, the way the instance
// method it replaces is in reach of every caller.
using System.Collections.Generic;
using Rhino.Geometry;

public static class MeshWeldExtensions
{
    public static void Weld(this Mesh mesh, double angleToleranceRadians)
    {
        if (mesh.Normals.Count != mesh.Vertices.Count)
            mesh.Normals.ComputeNormals();

        // Each vertex maps to the first earlier vertex at the same position within the angle.
        var kept = new Dictionary<Point3f, List<int>>();
        var target = new int[mesh.Vertices.Count];
        for (int v = 0; v < mesh.Vertices.Count; v++)
        {
            target[v] = v;
            if (!kept.TryGetValue(mesh.Vertices[v], out List<int> same))
                kept[mesh.Vertices[v]] = same = new List<int>();
            foreach (int other in same)
            {
                if (Vector3d.VectorAngle(new Vector3d(mesh.Normals[v]), new Vector3d(mesh.Normals[other])) <= angleToleranceRadians)
                {
                    target[v] = other;
                    break;
                }
            }
            if (target[v] == v)
                same.Add(v);
        }

        for (int f = 0; f < mesh.Faces.Count; f++)
        {
            MeshFace face = mesh.Faces[f];
            if (face.IsQuad)
                mesh.Faces.SetFace(f, target[face.A], target[face.B], target[face.C], target[face.D]);
            else
                mesh.Faces.SetFace(f, target[face.A], target[face.B], target[face.C]);
        }
        mesh.Vertices.CullUnused();
        mesh.Normals.ComputeNormals();
        mesh.Compact();
    }
}
