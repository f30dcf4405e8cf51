using System.Collections.Generic;
using System.IO;

namespace g4
{
    /// <summary>The vertex data a mesh builder appends; bHaveN and bHaveC say which of n and c are set.</summary>
    public struct NewVertexInfo
    {
        public Vector3d v;
        public Vector3f n;
        public Vector3f c;
        public bool bHaveN;
        public bool bHaveC;

        public NewVertexInfo(Vector3d v, Vector3f n, Vector3f c)
        {
            this.v = v;
            this.n = n;
            this.c = c;
            bHaveN = true;
            bHaveC = true;
        }
    }

    /// <summary>What a mesh reader hands its meshes to.</summary>
    public interface IMeshBuilder
    {
        int AppendNewMesh(DMesh3 mesh);

        /// <summary>Attaches a named value to the mesh appended last.</summary>
        void AppendMetaData(string identifier, object data);
    }

    /// <summary>
    /// Collects meshes: appended whole, or built one vertex and triangle at a time into the mesh
    /// started last. Metadata[i] holds the named values attached to Meshes[i].
    /// </summary>
    public class DMesh3Builder : IMeshBuilder
    {
        public List<DMesh3> Meshes = new List<DMesh3>();
        public List<Dictionary<string, object>> Metadata = new List<Dictionary<string, object>>();

        public int AppendNewMesh(bool wantNormals, bool wantColors, bool wantUVs, bool wantTriGroups)
        {
            return AppendNewMesh(new DMesh3(wantNormals, wantColors, wantUVs));
        }

        public int AppendNewMesh(DMesh3 mesh)
        {
            Meshes.Add(mesh);
            Metadata.Add(new Dictionary<string, object>());
            return Meshes.Count - 1;
        }

        public void AppendMetaData(string identifier, object data)
        {
            Metadata[Metadata.Count - 1][identifier] = data;
        }

        public int AppendVertex(NewVertexInfo info) => Meshes[Meshes.Count - 1].AppendVertex(info);

        public int AppendTriangle(int a, int b, int c) => Meshes[Meshes.Count - 1].AppendTriangle(a, b, c);

        /// <summary>
        /// Builds a mesh from flat lists: one vertex per position, a triangle for each three
        /// indices. Normals and colours are per vertex and may be null.
        /// </summary>
        public static DMesh3 Build(List<Vector3f> verts, List<int> triIdx, List<Vector3f> normals, List<Vector3f> colors)
        {
            var mesh = new DMesh3(normals != null, colors != null);
            for (int i = 0; i < verts.Count; i++)
            {
                var v = new Vector3d(verts[i].x, verts[i].y, verts[i].z);
                mesh.AppendVertex(new NewVertexInfo(v, normals?[i] ?? Vector3f.Zero, colors?[i] ?? Vector3f.Zero));
            }
            for (int i = 0; i + 2 < triIdx.Count; i += 3)
                mesh.AppendTriangle(triIdx[i], triIdx[i + 1], triIdx[i + 2]);
            return mesh;
        }
    }

    /// <summary>Reads meshes from a binary or a text source into a builder.</summary>
    public interface IMeshReader
    {
        IOReadResult Read(BinaryReader reader, ReadOptions options, IMeshBuilder builder);
        IOReadResult Read(TextReader reader, ReadOptions options, IMeshBuilder builder);
    }

    /// <summary>Reader settings; the readers here take none.</summary>
    public class ReadOptions
    {
    }

    public enum IOCode
    {
        Ok,
        FileParsingError
    }

    public struct IOReadResult
    {
        public IOCode code;
        public string message;

        public IOReadResult(IOCode code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
