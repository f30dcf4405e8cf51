// Does the host's part, since Grasshopper cannot run here: reads meshes from PLY files, creates a
// real component of the plug-in, hands it its inputs, runs one solve, and prints every output,
// every runtime message and what the preview asked to draw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Cubes;
using Grasshopper.Kernel;
using Happly;
using Rhino.Geometry;

static class Program
{
    const string Usage = "usage: example cubes <mesh.ply>...";

    static int Main(string[] args)
    {
        if (args.Length < 2 || args[0] != "cubes")
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
        var meshes = new List<Mesh>();
        foreach (string path in args.Skip(1))
        {
            try
            {
                meshes.Add(ReadMesh(path));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException || e is InvalidDataException || e is FormatException || e is ArgumentException)
            {
                Console.Error.WriteLine($"cannot read {path}: {e.Message}");
                return 1;
            }
        }

        var component = new CubeFilterComponent();
        component.Params.Input[0].Data.AddRange(meshes);
        component.ComputeData();
        Print(component);
        return 0;
    }

    /// <summary>A mesh from a PLY file: x, y, z as double or float, faces of 3 or 4 vertex indices.</summary>
    static Mesh ReadMesh(string path)
    {
        var ply = new PLYData(path);
        var mesh = new Mesh();
        bool isDouble = ply.GetElement("vertex").Properties.First(p => p.Name == "x") is TypedProperty<double>;
        foreach (var (x, y, z) in isDouble ? ply.GetVertexPositions() : ply.GetVertexPositionsFloat())
            mesh.Vertices.Add(x, y, z);
        List<List<int>> faces;
        try
        {
            faces = ply.GetFaceIndices<int>();
        }
        catch (InvalidOperationException)
        {
            faces = ply.GetFaceIndices<uint>().Select(face => face.Select(index => (int)index).ToList()).ToList();
        }
        foreach (List<int> face in faces)
        {
            if (face.Count == 4)
                mesh.Faces.AddFace(face[0], face[1], face[2], face[3]);
            else if (face.Count == 3)
                mesh.Faces.AddFace(face[0], face[1], face[2]);
            else
                throw new InvalidDataException($"a face of {face.Count} vertices");
        }
        return mesh;
    }

    static void Print(GH_Component component)
    {
        Console.WriteLine($"{component.Name} ({component.ComponentGuid})");
        foreach (GH_Param output in component.Params.Output)
            Console.WriteLine($"output {output.Name} ({output.Kind}, {output.Access}): {string.Join("; ", output.Data.Select(Describe))}");
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues<GH_RuntimeMessageLevel>())
            foreach (string message in component.RuntimeMessages(level))
                Console.WriteLine($"{level}: {message}");
        var preview = new GH_PreviewArgs();
        component.DrawViewportMeshes(preview);
        component.DrawViewportWires(preview);
        foreach (string call in preview.Display.Calls)
            Console.WriteLine("preview: " + call);
    }

    static string Describe(object item)
    {
        return item switch
        {
            null => "null",
            Mesh mesh => $"mesh({mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces)",
            _ => item.ToString(),
        };
    }
}
