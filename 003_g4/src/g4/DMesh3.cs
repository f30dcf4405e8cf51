using System;
using System.Collections.Generic;
using System.Linq;

namespace g4
{
    /// <summary>
    /// Triangle mesh with dense ids: vertices and triangles are numbered 0..Count-1 in the order
    /// they were appended, and nothing is removed, so VertexCount equals MaxVertexID. Optional
    /// per-vertex normals and colours are stored as given (colours are not clamped). Edges are
    /// the distinct vertex pairs of the triangles, numbered in the order they first occur; a
    /// boundary edge belongs to exactly one triangle.
    /// </summary>
    public class DMesh3
    {
        private readonly List<Vector3d> vertices = new List<Vector3d>();
        private List<Vector3f> normals;
        private List<Vector3f> colors;
        private readonly List<Index3i> triangles = new List<Index3i>();
        private readonly List<List<int>> vertexTriangles = new List<List<int>>();

        // Edge table, built on first use and dropped when a triangle is appended.
        private List<Index2i> edges;
        private List<int> edgeTriangleCounts;

        public DMesh3(bool wantNormals = false, bool wantColors = false, bool wantUVs = false)
        {
            if (wantNormals) normals = new List<Vector3f>();
            if (wantColors) colors = new List<Vector3f>();
            HasVertexUVs = wantUVs;
        }

        public int VertexCount => vertices.Count;

        public int TriangleCount => triangles.Count;

        public int MaxVertexID => vertices.Count;

        public bool HasVertexNormals => normals != null;

        public bool HasVertexColors => colors != null;

        public bool HasVertexUVs { get; }

        public bool IsVertex(int vid) => vid >= 0 && vid < vertices.Count;

        /// <summary>Appends a vertex; a normal or colour the info lacks is stored as zero.</summary>
        public int AppendVertex(NewVertexInfo info)
        {
            vertices.Add(info.v);
            normals?.Add(info.bHaveN ? info.n : Vector3f.Zero);
            colors?.Add(info.bHaveC ? info.c : Vector3f.Zero);
            vertexTriangles.Add(new List<int>());
            return vertices.Count - 1;
        }

        public int AppendTriangle(int a, int b, int c)
        {
            int tid = triangles.Count;
            triangles.Add(new Index3i(a, b, c));
            vertexTriangles[a].Add(tid);
            vertexTriangles[b].Add(tid);
            vertexTriangles[c].Add(tid);
            edges = null;
            return tid;
        }

        /// <summary>Turns colours on, every vertex starting with the given colour.</summary>
        public void EnableVertexColors(Vector3f initialColor)
        {
            colors = Enumerable.Repeat(initialColor, vertices.Count).ToList();
        }

        public Vector3d GetVertex(int vid) => vertices[vid];

        public IEnumerable<Vector3d> Vertices() => vertices;

        public IEnumerable<int> VertexIndices() => Enumerable.Range(0, vertices.Count);

        public Vector3f GetVertexNormal(int vid) => normals[vid];

        public void SetVertexNormal(int vid, Vector3f normal) => normals[vid] = normal;

        public Vector3f GetVertexColor(int vid) => colors[vid];

        public void SetVertexColor(int vid, Vector3f color) => colors[vid] = color;

        public Index3i GetTriangle(int tid) => triangles[tid];

        public IEnumerable<Index3i> Triangles() => triangles;

        public IEnumerable<int> TriangleIndices() => Enumerable.Range(0, triangles.Count);

        /// <summary>The triangles that use the vertex, in the order they were appended.</summary>
        public IEnumerable<int> VtxTrianglesItr(int vid) => vertexTriangles[vid];

        public double GetTriArea(int tid)
        {
            Index3i t = triangles[tid];
            return 0.5 * (vertices[t.b] - vertices[t.a]).Cross(vertices[t.c] - vertices[t.a]).Length;
        }

        public Vector3d GetTriCentroid(int tid)
        {
            Index3i t = triangles[tid];
            return (vertices[t.a] + vertices[t.b] + vertices[t.c]) / 3.0;
        }

        /// <summary>The bounding box of all vertices, worked out on each read.</summary>
        public AxisAlignedBox3d CachedBounds
        {
            get
            {
                AxisAlignedBox3d bounds = AxisAlignedBox3d.Empty;
                foreach (Vector3d v in vertices)
                    bounds.Contain(v);
                return bounds;
            }
        }

        public Index2i GetEdgeV(int eid)
        {
            BuildEdges();
            return edges[eid];
        }

        public IEnumerable<int> BoundaryEdgeIndices()
        {
            BuildEdges();
            return Enumerable.Range(0, edges.Count).Where(eid => edgeTriangleCounts[eid] == 1).ToList();
        }

        private void BuildEdges()
        {
            if (edges != null)
                return;
            edges = new List<Index2i>();
            edgeTriangleCounts = new List<int>();
            var edgeIds = new Dictionary<(int, int), int>();
            foreach (Index3i t in triangles)
            {
                foreach (var (a, b) in new[] { (t.a, t.b), (t.b, t.c), (t.c, t.a) })
                {
                    var key = (Math.Min(a, b), Math.Max(a, b));
                    if (edgeIds.TryGetValue(key, out int eid))
                    {
                        edgeTriangleCounts[eid]++;
                    }
                    else
                    {
                        edgeIds[key] = edges.Count;
                        edges.Add(new Index2i(key.Item1, key.Item2));
                        edgeTriangleCounts.Add(1);
                    }
                }
            }
        }
    }
}
