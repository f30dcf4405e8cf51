using System.Linq;
using System.Numerics;
using System.Collections.Generic;

namespace g4
{
    /// <summary>
    ///     Collection of methods which provide different strategies for welding meshes together and returning a new mesh.
    /// </summary>
    public static class MeshWelder
    {
        /// <summary>
        ///     Enumeration of available mesh welding strategies.
        /// </summary>
        public enum Strategy
        {
            /// <summary>
            ///     No mesh welding.
            /// </summary>
            NoProcessing = 0,
            /// <summary>
            ///     Weld vertices that have identical positions.
            /// </summary>
            IdenticalVertexWeld = 1,
            /// <summary>
            ///     Weld vertices that are within tolerance of each other.
            /// </summary>
            TolerantVertexWeld = 2,
            /// <summary>
            ///     Weld identical vertices, and use tolerant welding instead if that leaves fewer boundary edges where cracks are found.
            /// </summary>
            AutoBestResult = 3
        }

        /// <summary>
        ///     Welds vertices using the specified strategy.
        /// </summary>
        /// <param name="mesh">The mesh to weld</param>
        /// <param name="strategy">The welding strategy to use</param>
        /// <param name="weldTolerance">The max distance between vertices before they will not be welded</param>
        /// <returns>A new weled mesh</returns>
        public static DMesh3 WeldMesh(DMesh3 mesh, Strategy strategy = Strategy.AutoBestResult, double weldTolerance = 1e-6f)
        {
            // NoProcessing and unknown values return the input mesh itself. Every other strategy
            // returns a newly built mesh.
            switch (strategy)
            {
            case Strategy.AutoBestResult:
                return WeldMeshAuto(mesh, weldTolerance);
            case Strategy.TolerantVertexWeld:
                return WeldMeshTolerant(mesh, weldTolerance);
            case Strategy.IdenticalVertexWeld:
                return WeldMeshIdentical(mesh);
            case Strategy.NoProcessing:
            default:
                return mesh;
            }
        }

        /// <summary>
        ///     Welds all identical vertices in the specified mesh, checking the result for cracks.
        /// </summary>
        /// <param name="mesh">The mesh to weld</param>
        /// <param name="weldTolerance">The  max distance between vertices before they will not be welded</param>
        /// <returns>A new welded mesh</returns>
        /// <remarks>If the resulting mesh has errors, such as splits from lack of welds between faces, we fall back
        /// on the more memory and time intensive WeldMeshTolerant strategy when it yields fewer boundary edges</remarks>
        public static DMesh3 WeldMeshAuto(DMesh3 mesh, double weldTolerance = 1e-6f)
        {
            DMesh3 identicalMesh = WeldMeshIdentical(mesh);

            int numBoundaryEdges;
            // Two boundary vertices within tolerance of each other show a seam that tolerant
            // welding might close. Only then is the costlier tolerant weld run.
            if(CheckForCracks(identicalMesh, out numBoundaryEdges, weldTolerance))
            {
                DMesh3 tolerantMesh = WeldMeshTolerant(mesh, weldTolerance);
                // The tolerant result must have strictly fewer boundary edges. On a tie the
                // identical weld is kept.
                if (_countBoundaryEdges(tolerantMesh) < numBoundaryEdges)
                {
                    return tolerantMesh;
                }
                return identicalMesh;
            }
            return identicalMesh;
        }

        /// <summary>
        ///     Welds all identical vertices in the specified mesh.
        /// </summary>
        /// <param name="mesh">The mesh to weld</param>
        /// <returns>A new welded mesh</returns>
        public static DMesh3 WeldMeshIdentical(DMesh3 mesh)
        {
            DMesh3Builder builder = new DMesh3Builder();
            // UVs are not requested here, so this weld drops texture coordinates.
            builder.AppendNewMesh(mesh.HasVertexNormals, mesh.HasVertexColors, false, false);

            // mapV is indexed by the source vertex ID and holds the welded index. Triangles are
            // rebuilt through it.
            int vcount = mesh.MaxVertexID;
            // This array of mappings from the old vertex indices to the new welded vertex indices
            int[] mapV = new int[ vcount ];

            // The welding algorithm uses a KeyValuePair dictionary to store the mapping from old vertex index to welded vertex index,
            // and to determine if a vertex has already been welded to a new one
            Dictionary<Vector3d, int> weldedMap = new Dictionary<Vector3d, int>();
            Dictionary<Vector3d, int> mergeCounts = new Dictionary<Vector3d, int>();

            foreach (int vid in mesh.VertexIndices()) 
            {
                Vector3d v = mesh.GetVertex(vid);

                // copy the vertex from the mesh args into the builder, but only if an identical vertex doesn't exist in the builder already
                int existingV;
                // Exact position match. Vertices differing by any amount stay separate, which is
                // what can leave seams for WeldMeshAuto to find.
                if (weldedMap.TryGetValue(v, out existingV)) {

                    mapV[vid] = existingV;
                    // If we have other data like normals, colors, we need to merge those
                    if (mesh.HasVertexNormals) { _mergeNormals(mesh, vid, builder.Meshes[0], existingV, mergeCounts[v]); }
                    if (mesh.HasVertexColors) { _mergeColors(mesh, vid, builder.Meshes[0], existingV, mergeCounts[v]); }

                    // Counted per position, so the next merge onto this vertex weights the running
                    // mean correctly.
                    mergeCounts[v] += 1;

                } else {
                    Vector3d vNew = new Vector3d( v.x, v.y, v.z);
                    // We are dropping whatever other data, such as uv mapping, so this routine is really 
                    // more for non-textured geometry.
                    Vector3f normal = mesh.HasVertexNormals ? mesh.GetVertexNormal(vid) : Vector3f.Zero;
                    Vector3f color = mesh.HasVertexColors ? mesh.GetVertexColor(vid) : Vector3f.Zero; 

                    NewVertexInfo info = new NewVertexInfo( vNew, normal, color);
                    info.bHaveN = mesh.HasVertexNormals;
                    info.bHaveC = mesh.HasVertexColors;

                    int iNew = builder.AppendVertex(info);

                    weldedMap[v] = iNew;
                    mergeCounts[v] = 1;

                    mapV[vid] = iNew;
                }
            }

            // Triangles are added only after every vertex has been mapped, since any corner may
            // refer to any vertex.
            _appendMappedTriangles(mesh, builder, mapV);

            return builder.Meshes[0];
        }

        /// <summary>
        ///     Welds all vertices in the specified mesh that are within a particular tolerance 
        /// </summary>
        /// <param name="mesh">The mesh to weld</param>
        /// <param name="weldTolerance">The  max distance between vertices before they will not be welded</param>
        /// <returns>A new welded mesh</returns>
        /// <remarks>This is a costly function, and should be used with caution.</remarks>
        public static DMesh3 WeldMeshTolerant(DMesh3 mesh, double weldTolerance = 1e-6f)
        {
            // We pass the refID setting of -1 as the default, otherwise the hash grid could return 0, which is frequently a valid ID

            DMesh3Builder builder = new DMesh3Builder();
            builder.AppendNewMesh(mesh.HasVertexNormals, mesh.HasVertexColors, mesh.HasVertexUVs, false);

            var vcount = mesh.VertexCount;
            // This array of mappings from the old indices to the new index vertices is used to build the triangles
            int[] mapV = new int[mesh.MaxVertexID];

            // Make a grid proportional to the size of the bounding box.
            // Determine a reasonable max dim based on the vertex count
            AxisAlignedBox3d bounds = AxisAlignedBox3d.Empty;
            foreach(Vector3d v in mesh.Vertices()) {
                bounds.Contain(v);
            }
            // Finer grids for larger meshes. Each later test overrides the earlier one, so the
            // largest threshold passed wins: 150,000 vertices gives 512.
            var maxDim = 256;
            if(vcount > 100000) {
                maxDim = 512;
            }
            if(vcount > 1000000) {
                maxDim = 1024;
            }
            if(vcount > 2000000) {
                maxDim = 2048;
            }
            if(vcount > 5000000) {
                maxDim = 4096;
            }
            // Cell size is the longest box side split into maxDim cells. For example, a 10-unit
            // box with 256 cells gives cells of about 0.039.
            var grid = new PointHashGrid3d<int>(bounds.MaxDim / maxDim, -1);

            Dictionary<Vector3d, int> mergeCounts = new Dictionary<Vector3d, int>();

            // Position array of the welded vertices, used to measure distances against grid points.
            var pos = new Vector3d[vcount];

            foreach (int vid in mesh.VertexIndices())
            {
                var nv = mesh.GetVertex(vid);
                // Get the near vertex first.
                var nn = grid.FindNearestInRadius(nv, weldTolerance, (existingVidX) => {
                    return nv.Distance(pos[existingVidX]);
                });
                // If no point is within tolerance, add a new one to the grid.
                if(nn.Key == -1) {
                    var vNew = new Vector3d(nv.x, nv.y, nv.z);
                    var normal = mesh.HasVertexNormals ? mesh.GetVertexNormal(vid) : Vector3f.Zero;
                    var color = mesh.HasVertexColors ? mesh.GetVertexColor(vid) : Vector3f.Zero;
                    NewVertexInfo info = new NewVertexInfo(vNew, normal, color);
                    info.bHaveN = mesh.HasVertexNormals;
                    info.bHaveC = mesh.HasVertexColors;

                    // Find our spot in the new builder based on the vertices we've either matched/created.
                    int iNew = builder.AppendVertex(info);
                    // Insert only after appending, so the grid ID is the new vertex index that
                    // mapV and pos use.
                    grid.InsertPoint(iNew, nv);
                    mergeCounts[nv] = 1;

                    mapV[vid] = iNew;
                    // Only the representative position is recorded. Later vertices merged into it
                    // do not change it.
                    pos[iNew] = nv;

                    // Otherwise there's a point nearby already inserted into the grid so we should use that instead of a new point.
                } else {
                    mapV[vid] = nn.Key;
                    var candidateVtx = builder.Meshes[0].GetVertex(nn.Key);

                    // If we have other data like normals, colors, we need to merge those
                    if (mesh.HasVertexNormals) { _mergeNormals(mesh, vid, builder.Meshes[0], nn.Key, mergeCounts[candidateVtx]); }
                    if (mesh.HasVertexColors) { _mergeColors(mesh, vid, builder.Meshes[0], nn.Key, mergeCounts[candidateVtx]); }

                    mergeCounts[candidateVtx] += 1;
                }
            }
            _appendMappedTriangles(mesh, builder, mapV);

            return builder.Meshes[0];
        }


        /// <summary>
        ///     Checks the specified mesh to determine if cracks are present
        /// </summary>
        /// <param name="mesh">The mesh to check</param>
        /// <param name="boundaryEdgeCount">The number of boundary edges</param>
        /// <param name="crackTolerance">The distance used to determine if vertices on border edges are too close, and thus, cracks exist</param>
        /// <returns>True if cracks exist, false if not</returns>
        /// <remarks>This is a coarse way of checking for cracks. Because a strategy of "duplicate removal" will yield
        /// a lot of boundary edges, we want a way to differentiate actual duplicates from a similar number of actual boundary edges.
        /// This strategy checks all boundary edges to see if they overlap.</remarks>
        public static bool CheckForCracks(DMesh3 mesh, out int boundaryEdgeCount, double crackTolerance = 1e-6f)
        {
            // Assigned before any return so the out value holds on every path. It is complete
            // before the grid search starts, because all edges are counted first.
            boundaryEdgeCount = 0;
            MeshVertexSelection boundaries = new MeshVertexSelection(mesh);

            foreach (int eid in mesh.BoundaryEdgeIndices())
            {
                Index2i ev = mesh.GetEdgeV(eid);
                boundaries.Select(ev.a);
                boundaries.Select(ev.b);
                boundaryEdgeCount++;
            }

            // No boundary edges means the mesh is closed, so there can be no cracks to report.
            if (boundaries.Count == 0)
            {
                return false;
            }

            AxisAlignedBox3d bounds = mesh.CachedBounds;
            //enumerateBoundary edges to fill grid
            var grid = new PointHashGrid3d<int>((bounds.MaxDim / 128), -1);

            foreach (int vertexIndex in boundaries)
            {
                Vector3d pos = mesh.GetVertex(vertexIndex);
                // Search happens before insert, so a vertex never finds itself. It is only
                // compared with boundary vertices inserted earlier.
                KeyValuePair<int, double> res = grid.FindNearestInRadius(pos, crackTolerance, (int existing_vid) => {
                    return pos.Distance(mesh.GetVertex(existing_vid));
                } );
                // crack tolerance should be really small.
                if (res.Key != -1)
                {
                    // The first close pair is enough. The remaining boundary vertices are not
                    // checked.
                    return true;
                }
                grid.InsertPoint(vertexIndex, pos);
            }

            return false;
        }

        /// <summary>
        /// Counts every boundary edge of the mesh. WeldMeshAuto compares this against the count
        /// from CheckForCracks.
        /// </summary>
        private static int _countBoundaryEdges(DMesh3 mesh)
        {
            int numBoundaryEdges = 0;
            foreach (int eid in mesh.BoundaryEdgeIndices())
            {
                numBoundaryEdges++;
            }
            return numBoundaryEdges;
        }

        /// <summary>
        ///     Copies over triangles from an old mesh to a new mesh.
        /// </summary>
        /// <remarks>
        ///     Highly important note. since tolerant welding may map two vertices to the same location, 
        ///     there's a very good chance there are triangles that were built across a wide area with
        ///     over-compressed vertices, which now exist as invalid triangles with duplicate vertices. Check for these.
        /// </remarks>
        /// <param name="oldMesh">The mesh to copy from</param>
        /// <param name="builder">The mesh to copy to</param>
        /// <param name="mapV">The mapping of the old mesh's vertices to the new ones</param>
        private static void _appendMappedTriangles(DMesh3 oldMesh, DMesh3Builder builder, int[] mapV)
        {
            foreach(Index3i tri in oldMesh.Triangles()) {
                var vA = mapV[tri.a];
                var vB = mapV[tri.b];
                var vC = mapV[tri.c];
                // Welding can map two corners of a triangle to one vertex. Such collapsed
                // triangles are skipped instead of appended.
                if(vA != vB && vA != vC && vB != vC) {
                    builder.AppendTriangle(vA, vB, vC);
                }
            }
        }

        /// <summary>
        ///     Merges normals from one mesh onto the arithmetic mean of normals in a target mesh.
        /// </summary>
        /// <param name="oldMesh">The source mesh</param>
        /// <param name="oldVertexIndex">The vertex in the source mesh</param>
        /// <param name="newMesh">The target mesh</param>
        /// <param name="newVertexIndex">The vertex index in the target mesh</param>
        /// <param name="mergeCount">The number of other normals that were merged to create the average normal in the target</param>
        private static void _mergeNormals(DMesh3 oldMesh, int oldVertexIndex, DMesh3 newMesh, int newVertexIndex, int mergeCount)
        {
            Vector3f meanNormal = oldMesh.GetVertexNormal(oldVertexIndex);
            Vector3f newNormal = newMesh.GetVertexNormal(newVertexIndex);
            // Running mean: the stored normal already averages mergeCount normals, so the new one
            // is weighted 1 and the old mean mergeCount. With mergeCount 2, stored (0,0,1) and
            // incoming (1,0,0) this gives (1,0,2)/3 ≈ (0.333,0,0.667). The result is stored
            // without rescaling, so its length can fall below one.
            Vector3f finalNormal = (meanNormal + newNormal * (float)mergeCount) / (float)(mergeCount + 1);
            newMesh.SetVertexNormal(newVertexIndex, finalNormal);
        }

        /// <summary>
        ///     Merges colors from one mesh onto the arithmetic mean of colors in a target mesh.
        /// </summary>
        /// <param name="oldMesh">The source mesh</param>
        /// <param name="oldVertexIndex">The vertex in the source mesh</param>
        /// <param name="newMesh">The target mesh</param>
        /// <param name="newVertexIndex">The vertex index in the target mesh</param>
        /// <param name="mergeCount">The number of other colors that were merged to create the average color in the target</param>
        private static void _mergeColors(DMesh3 oldMesh, int oldVertexIndex, DMesh3 newMesh, int newVertexIndex, int mergeCount)
        {
            Vector3f meanColor = oldMesh.GetVertexColor(oldVertexIndex);
            Vector3f newColor = newMesh.GetVertexColor(newVertexIndex);
            // Same running mean as the normals. With mergeCount 1, stored (1,0,0) and incoming
            // (0,0,1) the colour becomes (0.5,0,0.5).
            Vector3f finalColor = (meanColor + newColor * (float)mergeCount) / (float)(mergeCount + 1);
            newMesh.SetVertexColor(newVertexIndex, finalColor);
        }
    }
}
