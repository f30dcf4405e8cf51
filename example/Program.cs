// Does the host's part, since Grasshopper cannot run here: reads meshes from PLY files, creates a
// real component of the plug-in, hands it its inputs (meshes, numbers, value sets), runs one solve,
// and prints every output, every runtime message and what the preview asked to draw.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ag;
using App.Cubes;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Happly;
using Rhino.Geometry;

static class Program
{
    const string Usage = "usage: example cubes <mesh.ply>...\n" +
        "       example vertex-color <mesh.ply>... --values <v,...> [--values <v,...>]... [--set <item>...]...\n" +
        "       example colorize <mesh.ply>... [--set <item>...]...\n" +
        "  --values: the numbers of the next mesh in turn (tree branch {0}, {1} ...)\n" +
        "  --set: one value set; items A=<v,...> a=<v,...> B=<v,...> b=<v,...> C=<v,...> creases both-sides";

    static int Main(string[] args)
    {
        // Returns 2 when the command line is unusable and 1 when a file cannot be read. It returns
        // 0 once a solve has run, even if that solve reported errors, because those only appear as
        // printed runtime messages.
        string command = args.FirstOrDefault();
        // Files are the arguments after the command up to the first one starting with "--", and
        // HandOptions gets the rest; "cubes a.ply b.ply --set C=1" gives the files a.ply and b.ply
        // and the options "--set", "C=1".
        var files = args.Skip(1).TakeWhile(arg => !arg.StartsWith("--")).ToList();
        if (files.Count == 0 || (command != "cubes" && command != "vertex-color" && command != "colorize"))
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
        var meshes = new List<Mesh>();
        foreach (string path in files)
        {
            // Only the listed exception types turn into an error exit; any other exception from
            // reading a file ends the program uncaught.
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

        GH_Component component;
        try
        {
            // "colorize" takes the default arm, which is safe only because the check above lets
            // through no command but these three.
            component = command switch
            {
                "cubes" => new CubeFilterComponent(),
                "vertex-color" => new VertexColorComponent(),
                _ => new MeshVertexColorizer(),
            };
            // Input 0 receives every mesh, in the order the files were named.
            component.Params.Input[0].Data.AddRange(meshes);
            // Both the unknown-option throw in HandOptions and double.Parse on a malformed number
            // raise FormatException, so either one prints the usage and exits with 2.
            HandOptions(component, args.Skip(1 + files.Count).ToList());
        }
        catch (FormatException e)
        {
            Console.Error.WriteLine(e.Message + "\n" + Usage);
            return 2;
        }
        // Exceptions inside the solve do not reach this point; ComputeData records them as Error
        // messages, which Print then shows.
        component.ComputeData();
        Print(component);
        return 0;
    }

    /// <summary>--values become the number tree of vertex-color, --set the value sets.</summary>
    static void HandOptions(GH_Component component, List<string> options)
    {
        var tree = new GH_Structure<GH_Number>();
        int branch = 0;
        for (int i = 0; i < options.Count; i++)
        {
            // Each --values starts the next branch, so "--values 1,2 --values 3" gives {0}: 1, 2
            // and {1}: 3. For any other component, or with no value after it, the option falls
            // through to the unknown-option throw.
            if (options[i] == "--values" && i + 1 < options.Count && component is VertexColorComponent)
            {
                foreach (double value in Numbers(options[++i]))
                    tree.Append(new GH_Number(value), new GH_Path(branch));
                branch++;
            }
            else if (options[i] == "--set" && component is not CubeFilterComponent)
            {
                // The items of a set run up to the next "--" option, and i skips over them so they
                // are not read again as options.
                var items = options.Skip(i + 1).TakeWhile(item => !item.StartsWith("--")).ToList();
                i += items.Count;
                // The value is parsed from the third character on, which fits only one-letter
                // keys. The match is case-sensitive, so A and a are separate channels; a missing
                // key gives null, and only the first of a repeated key counts.
                List<double> Channel(string key) => items.Where(item => item.StartsWith(key + "=")).Select(item => Numbers(item.Substring(2))).FirstOrDefault();
                // Each --set adds one value set to the last input of the component.
                component.Params.Input.Last().Data.Add(new VertexValueSet(Channel("A"), Channel("a"), Channel("B"), Channel("b"), Channel("C"), items.Contains("creases"), items.Contains("both-sides")));
            }
            else
            {
                throw new FormatException("unknown option " + options[i]);
            }
        }
        // The tree is handed over even when no --values were given, so the component receives an
        // empty tree rather than no tree.
        if (component is VertexColorComponent)
            component.Params.Input[1].Data.Add(tree);
    }

    /// <summary>
    /// Invariant culture makes "1.5" parse the same in every locale; an empty entry, as in "1,,2",
    /// throws FormatException.
    /// </summary>
    static List<double> Numbers(string list) => list.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToList();

    /// <summary>A mesh from a PLY file: x, y, z as double or float, red, green, blue if there, faces of 3 or 4 vertex indices.</summary>
    static Mesh ReadMesh(string path)
    {
        var ply = new PLYData(path);
        var mesh = new Mesh();
        // Positions are read at the precision of the x property. First throws
        // InvalidOperationException when there is no x, and Main catches that.
        bool isDouble = ply.GetElement("vertex").Properties.First(p => p.Name == "x") is TypedProperty<double>;
        foreach (var (x, y, z) in isDouble ? ply.GetVertexPositions() : ply.GetVertexPositionsFloat())
            mesh.Vertices.Add(x, y, z);
        // Colours are read only when the vertex element has a red property.
        if (ply.GetElement("vertex").Properties.Any(p => p.Name == "red"))
            foreach (var (r, g, b) in ply.GetVertexColors())
                mesh.VertexColors.Add(Color.FromArgb(r, g, b));
        List<List<int>> faces;
        try
        {
            // Indices are tried as int first; when that throws InvalidOperationException, they are
            // read as uint and cast.
            faces = ply.GetFaceIndices<int>();
        }
        catch (InvalidOperationException)
        {
            faces = ply.GetFaceIndices<uint>().Select(face => face.Select(index => (int)index).ToList()).ToList();
        }
        foreach (List<int> face in faces)
        {
            // Quads stay quads. Any face that is neither a triangle nor a quad throws
            // InvalidDataException, which Main reports as an unreadable file.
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
        {
            Console.WriteLine($"output {output.Name} ({output.Kind}, {output.Access}): {output.Data.Count} item(s)");
            for (int i = 0; i < output.Data.Count; i++)
                Console.WriteLine($"  [{i}] " + Describe(output.Data[i]).Replace("\n", "\n      "));
        }
        // Messages come out grouped by level, in the order of the enum's values.
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues<GH_RuntimeMessageLevel>())
            foreach (string message in component.RuntimeMessages(level))
                Console.WriteLine($"{level}: {message}");
        // A new preview is drawn with meshes first, then wires; each call the display pipeline
        // recorded is printed in that order.
        var preview = new GH_PreviewArgs();
        component.DrawViewportMeshes(preview);
        component.DrawViewportWires(preview);
        foreach (string call in preview.Display.Calls)
            Console.WriteLine("preview: " + call);
    }

    static string Describe(object item)
    {
        // A mesh is summarised by its counts, and anything else uses its ToString.
        return item switch
        {
            null => "null",
            Mesh mesh => $"mesh({mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces)",
            _ => item.ToString(),
        };
    }
}
