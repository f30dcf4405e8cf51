/*
 * Checks a list of meshes for a six-faced, eight-cornered shape and rebuilds each one that passes
 * as a cube mesh with consistent face winding. It then reports which faces of the result are not
 * shared between cubes. SolveInstance sorts the input by mean vertex height and runs each mesh
 * through count, quad and vertex-merge checks. Meshes that pass go to TryCreateCube, which finds
 * the opposite face and the four vertical edges with GetNeighbors and hands the eight ordered
 * corners to CreateCube. Passing and failing meshes are also added to two fields that
 * DrawViewportMeshes paints grey and red, and those fields keep growing across solves until
 * ClearCache empties them.
 */
using Grasshopper.Kernel;
using Rhino.Display;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Tables;

namespace App.Cubes
{
    /// <summary>
    /// Grasshopper Component that converts a list of meshes into unit voxels.
    /// </summary>
    public class CubeFilterComponent : ComponentBase
    {
        /// <summary>
        /// Keep track of converted cubes for visualization.
        /// </summary>
        private readonly List<Mesh> Cubes = new();

        /// <summary>
        /// Keep track of failed meshes for visualization.
        /// </summary>
        private readonly List<Mesh> FailedMeshes = new();

        /// <summary>
        /// Create a new instance of the component.
        /// </summary>
        public CubeFilterComponent() : base(
            StringTable.bD(),
            StringTable.bD(),
            StringTable.bd(),
            ComponentIcons.CubeFilter,
            new Guid(StringTable.bE()),
            StringTable.be(),
            null,
            ComponentCategory.pn)
        {
        }

        /// <summary>
        /// Clears the meshes kept for visualization.
        /// </summary>
        protected override void ClearCache()
        {
            // SolveInstance only ever adds to these lists, so emptying them here is what stops
            // previews from earlier solutions piling up.
            Cubes.Clear();
            FailedMeshes.Clear();
            return;
        }

        /// <summary>
        /// Draws any visuals for this component.
        /// </summary>
        /// <param name="args">The parameters available for previewing purpose.</param>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn while the component is hidden or locked.
            if (Hidden)
                return;

            if (Locked)
                return;

            using DisplayMaterial cubeMaterial = new(Color.FromArgb(220, 220, 220));
            // Transparency runs from 0 (opaque) to 1 (clear), so valid cubes show as faint grey
            // and failures, at 0.3 below, as a stronger red.
            cubeMaterial.Transparency = 0.7;

            using DisplayMaterial failedMaterial = new(Color.FromArgb(220, 0, 0));
            failedMaterial.Transparency = 0.3;

            foreach (Mesh cube in Cubes)
            {
                // The type test also skips null entries, so a null in either list never reaches
                // the display calls.
                if (cube is Mesh)
                {
                    args.Display.DrawMeshShaded(cube, cubeMaterial);
                    args.Display.DrawMeshWires(cube, Color.Black);
                }
            }

            foreach (Mesh failed in FailedMeshes)
            {
                if (failed is Mesh)
                {
                    args.Display.DrawMeshShaded(failed, failedMaterial);
                    args.Display.DrawMeshWires(failed, Color.Black);
                }
            }

            return;
        }

        /// <summary>
        /// Registers all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager inputs)
        {
            // List access passes the whole input list to a single SolveInstance call, which ranks
            // the meshes against each other.
            inputs.AddMeshParameter(
                StringTable.bF(),
                StringTable.bF(),
                StringTable.bf(),
                GH_ParamAccess.list);

            return;
        }

        /// <summary>
        /// Registers all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager outputs)
        {
            // The first output is a single mesh and the others are lists; SolveInstance sets each
            // one by the same StringTable name used here, so the names must stay matched.
            outputs.AddMeshParameter(
                StringTable.bG(),
                StringTable.bG(),
                StringTable.bg(),
                GH_ParamAccess.item);

            outputs.AddMeshParameter(
                StringTable.bH(),
                StringTable.bH(),
                StringTable.bh(),
                GH_ParamAccess.list);

            outputs.AddIntegerParameter(
                StringTable.bI(),
                StringTable.bI(),
                StringTable.bi(),
                GH_ParamAccess.list);

            outputs.AddIntegerParameter(
                StringTable.bJ(),
                StringTable.bJ(),
                StringTable.bj(),
                GH_ParamAccess.list);

            outputs.AddIntegerParameter(
                StringTable.bK(),
                StringTable.bK(),
                StringTable.bk(),
                GH_ParamAccess.list);

            return;
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="access">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess access)
        {
            List<Mesh> meshes = new();

            // If the input cannot be read, the method returns without setting any output.
            if (!access.GetDataList(StringTable.bF(), meshes))
            {
                return;
            }

            // Each mesh is paired with its input index and its mean vertex Z, and null or
            // vertex-less meshes get double.MaxValue so they sort last. OrderBy is stable, so
            // equal heights keep their input order. Example: inputs with mean Z 5, 1 and null give
            // order [1, 0, 2].
            List<MeshRank<Mesh, int, double>> ranks = meshes
                .Select((mesh, index) => new MeshRank<Mesh, int, double>(mesh, index, mesh == null || mesh.Vertices.Count == 0 ? double.MaxValue : mesh.Vertices.Average(vertex => (double)vertex.Z)))
                .OrderBy(rank => rank.Third())
                .ToList();

            meshes = ranks.Select(rank => rank.First()).ToList();
            // order[i] is the input index of the i-th mesh processed below; warnings and
            // failedIndices use it, so they name a mesh by its input position rather than its
            // sorted position.
            int[] order = ranks.Select(rank => rank.Second()).ToArray();

            List<Mesh> cubes = new();
            List<int> failedIndices = new();

            for (int index = 0; index < meshes.Count; index++)
            {
                Mesh mesh = meshes[index];

                // A null mesh is reported but not added to FailedMeshes, since there is nothing to
                // draw.
                if (mesh == null)
                {
                    failedIndices.Add(order[index]);
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        StringTable.bL() + order[index] + StringTable.bl());

                    continue;
                }

                // Eight vertices and six faces are the counts of a hexahedron; anything else is
                // rejected before any face is inspected.
                if (mesh.Vertices.Count != 8 ||
                    mesh.Faces.Count != 6)
                {
                    failedIndices.Add(order[index]);
                    FailedMeshes.Add(mesh);
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        StringTable.bL() + order[index] + StringTable.bM() +
                        StringTable.bm() +
                        mesh.Vertices.Count + StringTable.bN() +
                        mesh.Faces.Count + StringTable.bn());

                    continue;
                }

                // One non-quad face is enough to reject the mesh, so the scan stops at the first
                // one and names its face number.
                bool hasNonQuad = false;
                for (int faceNumber = 0; faceNumber < mesh.Faces.Count; faceNumber++)
                {
                    MeshFace face = mesh.Faces[faceNumber];
                    if (!face.IsQuad)
                    {
                        hasNonQuad = true;
                        AddRuntimeMessage(
                            GH_RuntimeMessageLevel.Warning,
                            StringTable.bL() + order[index] + StringTable.bO() +
                            faceNumber + StringTable.bo());

                        break;
                    }
                }

                if (hasNonQuad)
                {
                    failedIndices.Add(order[index]);
                    FailedMeshes.Add(mesh);
                    continue;
                }

                // The cleanup works on a copy, so the input mesh, which is what goes into
                // FailedMeshes on a failure, is left unchanged.
                Mesh cleaned = mesh.DuplicateMesh();

                // Merging identical vertices and culling unreferenced ones can only lower the
                // count from eight, so dropping below eight means two corners sat at the same
                // position or a vertex was not used by any face.
                cleaned.Vertices.CombineIdentical(true, true);
                cleaned.Vertices.CullUnused();
                cleaned.Compact();

                if (cleaned.Vertices.Count != 8)
                {
                    failedIndices.Add(order[index]);
                    FailedMeshes.Add(mesh);
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        StringTable.bL() + order[index] + StringTable.bP());

                    continue;
                }

                // TryCreateCube repeats the count and quad checks against the cleaned copy; the
                // corner list it returns is discarded here.
                if (!TryCreateCube(cleaned, out Mesh cube, out _, out string reason))
                {
                    failedIndices.Add(order[index]);
                    FailedMeshes.Add(mesh);
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        StringTable.bL() + order[index] + StringTable.bp() + reason);

                    continue;
                }

                // Each cube goes both to the local output list and to the preview field.
                cubes.Add(cube);
                Cubes.Add(cube);
            }

            // combined gathers every cube in output order; with no valid cube it stays an empty
            // mesh and is still output.
            Mesh combined = new();
            foreach (Mesh cube in cubes)
            {
                combined.Append(cube);
            }

            combined.Normals.ComputeNormals();
            combined.Compact();

            // faceOwners groups faces by position, and faceIndex is a running count over every
            // cube's faces, taken cube by cube in output order.
            Dictionary<string, List<int>> faceOwners = new();
            int faceIndex = 0;

            foreach (Mesh cube in cubes)
            {
                for (int faceNumber = 0; faceNumber < cube.Faces.Count; faceNumber++)
                {
                    MeshFace face = cube.Faces[faceNumber];

                    int[] vertexIndices = face.IsQuad ?
                        new[] { face.A, face.B, face.C, face.D } :
                        new[] { face.A, face.B, face.C };

                    // The key is the face's corner coordinates, rounded to six decimals and then
                    // sorted, so two faces on the same four points match whatever their winding or
                    // starting corner, and rounding lets nearly equal coordinates match.
                    string key = string.Join(StringTable.bQ(), vertexIndices.Select(vertex => cube.Vertices.Point3dAt(vertex)).Select(point => $"{Math.Round(point.X, 6)}{StringTable.HL()}{Math.Round(point.Y, 6)}{StringTable.HL()}{Math.Round(point.Z, 6)}").OrderBy(text => text));
                    if (!faceOwners.TryGetValue(key, out var owners))
                    {
                        owners = new List<int>();
                        faceOwners[key] = owners;
                    }

                    owners.Add(faceIndex);
                    faceIndex++;
                }
            }

            // A key with one owner is a face that no other cube touches, and faces shared by two
            // cubes drop out. Example: two stacked cubes give 12 faces, the touching pair shares a
            // key, and 10 unshared indices remain.
            List<int> unsharedFaces = faceOwners
                .Where(pair => pair.Value.Count == 1)
                .Select(pair => pair.Value[0])
                .ToList();

            // Outputs are set by name, matching RegisterOutputParams; failedIndices and order both
            // use input numbering.
            access.SetData(StringTable.bG(), combined);
            access.SetDataList(StringTable.bH(), cubes);
            access.SetDataList(StringTable.bI(), failedIndices);
            access.SetDataList(StringTable.bJ(), order);
            access.SetDataList(StringTable.bK(), unsharedFaces);

            return;
        }

        /// <summary>
        /// Converts a mesh into a unit voxel, if possible.
        /// </summary>
        /// <param name="mesh">The mesh to abstractize.</param>
        /// <param name="cube">The unit voxel, if successful.</param>
        /// <param name="corners">The eight 3D points that make up an idealized voxel.</param>
        /// <param name="reason">Explains what happened.</param>
        /// <returns>True if this is a successful voxel, otherwise false.</returns>
        private static bool TryCreateCube(Mesh mesh, out Mesh cube, out List<Point3d> corners, out string reason)
        {
            // Both outs stay null on every failure path; only reason is set on every path.
            cube = null;
            corners = null;

            // These checks guard the indexing below: faces are read as four corners each, and
            // GetNeighbors sizes its table for exactly eight vertices.
            if (mesh.Vertices.Count != 8)
            {
                reason = StringTable.bq() + mesh.Vertices.Count;
                return false;
            }

            if (mesh.Faces.Count != 6)
            {
                reason = StringTable.bR() + mesh.Faces.Count;
                return false;
            }

            for (int faceNumber = 0; faceNumber < mesh.Faces.Count; faceNumber++)
            {
                if (!mesh.Faces[faceNumber].IsQuad)
                {
                    reason = StringTable.br() + faceNumber + StringTable.bS();

                    return false;
                }
            }

            List<int[]> faces = new();
            for (int faceNumber = 0; faceNumber < mesh.Faces.Count; faceNumber++)
            {
                MeshFace face = mesh.Faces[faceNumber];
                faces.Add(new[] { face.A, face.B, face.C, face.D });
            }

            // Face 0 is taken as the bottom whatever its direction. The top is the first face that
            // shares no vertex with it, which in a closed hexahedron is the opposite face; if
            // every face touches face 0, the mesh is rejected.
            int[] bottom = faces[0];
            int[] top = faces.FirstOrDefault(face => !face.Intersect(bottom).Any());
            if (top == null)
            {
                reason = StringTable.bs();
                return false;
            }

            // neighbors[v] holds every vertex joined to v by a face edge, which is what lets each
            // bottom corner find the top corner above it.
            List<HashSet<int>> neighbors = GetNeighbors(faces);

            HashSet<int> topVertices = new(top);
            List<int> upper = new();

            foreach (int vertex in bottom)
            {
                // In a hexahedron each bottom corner has exactly one edge up to the top face, and
                // zero or several matches mean the faces are not joined that way. upper[i] is thus
                // the top corner above bottom[i].
                List<int> matches = neighbors[vertex].Where(topVertices.Contains).ToList();
                if (matches.Count != 1)
                {
                    reason = StringTable.bT() + vertex + StringTable.bt() + matches.Count + StringTable.bU();

                    return false;
                }
                upper.Add(matches[0]);
            }

            // Two bottom corners leading to the same top corner would leave a top vertex without a
            // partner, so all four must differ.
            if (upper.Distinct().Count() != 4)
            {
                reason = StringTable.bu();
                return false;
            }

            // Corners 0 to 3 follow the bottom face's order and corners 4 to 7 lie over them,
            // which is the layout CreateCube's face list relies on.
            List<int> cornerIndices = bottom.Concat(upper).ToList();
            corners = cornerIndices.Select(index => new Point3d(mesh.Vertices[index])).ToList();

            cube = CreateCube(corners);
            reason = StringTable.bV();

            return true;
        }

        /// <summary>
        /// Converts a list of faces into a list of neighboring vertices.
        /// </summary>
        /// <param name="faces">The faces to convert.</param>
        /// <returns>The neighboring vertices for each vertex.</returns>
        private static List<HashSet<int>> GetNeighbors(List<int[]> faces)
        {
            // Vertex indices are assumed to lie in 0 to 7; a larger index would throw when used to
            // index this list.
            List<HashSet<int>> neighbors = new();

            for (int vertex = 0; vertex < 8; vertex++)
            {
                neighbors.Add(new HashSet<int>());
            }

            foreach (int[] face in faces)
            {
                // Consecutive face corners, wrapping from the fourth back to the first, are edges.
                // An edge shared by two faces is added twice, but the sets keep it once. Example:
                // face {0,1,2,3} gives 0-1, 1-2, 2-3 and 3-0.
                for (int corner = 0; corner < 4; corner++)
                {
                    int current = face[corner];
                    int next = face[(corner + 1) % 4];
                    neighbors[current].Add(next);
                    neighbors[next].Add(current);
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Converts eight points to a uniform voxelized mesh.
        /// </summary>
        /// <param name="points">The eight 3D points to convert.</param>
        /// <returns>The idealized voxelized mesh.</returns>
        private static Mesh CreateCube(List<Point3d> points)
        {
            // Vertices are added in the given order, so vertex i is points[i] and the face indices
            // below refer to the corner layout directly.
            Mesh cube = new();

            foreach (Point3d point in points)
            {
                cube.Vertices.Add(point);
            }

            // Faces follow the corner layout of TryCreateCube: 0-3 bottom, 4-7 top, then four
            // sides joining corner i to corner i+4. All six are wound the same way round, so the
            // cube is oriented.
            cube.Faces.AddFace(0, 3, 2, 1);
            cube.Faces.AddFace(4, 5, 6, 7);
            cube.Faces.AddFace(0, 1, 5, 4);
            cube.Faces.AddFace(2, 3, 7, 6);
            cube.Faces.AddFace(1, 2, 6, 5);
            cube.Faces.AddFace(0, 4, 7, 3);

            // These windings point outward when the bottom corners run anticlockwise seen from the
            // top; for corners that run the other way every face is turned round.
            if (Vector3d.CrossProduct(points[1] - points[0], points[3] - points[0]) * (points[4] - points[0]) < 0)
            {
                // Flip with only the last flag set reverses face winding and leaves normals alone,
                // since they are recomputed next. Example: p0 at the origin, p1 (1,0,0), p3
                // (0,1,0) and p4 (0,0,1) give a cross product of (0,0,1) and a dot product of 1,
                // so there is no flip.
                cube.Flip(false, false, true);
            }

            // Normals are computed after any flip, so they follow the final winding.
            cube.Normals.ComputeNormals();
            cube.Compact();

            return cube;
        }
    }
}
