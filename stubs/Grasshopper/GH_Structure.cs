// Stand-in for the host (Grasshopper), which cannot run here: the data tree and the number type
// that a tree input carries, with only what the components and a host call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of one branch of a data tree, such as {0}.</summary>
    public sealed class GH_Path : IEquatable<GH_Path>
    {
        private readonly int[] indices;

        public GH_Path(params int[] indices)
        {
            this.indices = indices;
        }

        public bool Equals(GH_Path other) => other != null && indices.SequenceEqual(other.indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => indices.Aggregate(17, (hash, index) => hash * 31 + index);
        public override string ToString() => "{" + string.Join(";", indices) + "}";
    }

    /// <summary>A data tree: lists of items, each under its path, in the order the paths were first used.</summary>
    public class GH_Structure<T>
    {
        private readonly Dictionary<GH_Path, List<T>> branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => branches.Keys.ToList();

        public bool PathExists(GH_Path path) => branches.ContainsKey(path);

        public List<T> this[GH_Path path] => branches[path];

        public void Append(T data, GH_Path path)
        {
            if (!branches.TryGetValue(path, out List<T> branch))
                branches[path] = branch = new List<T>();
            branch.Add(data);
        }
    }
}

namespace Grasshopper.Kernel.Types
{
    public class GH_Number
    {
        public GH_Number(double value)
        {
            Value = value;
        }

        public double Value { get; set; }
    }
}

namespace Grasshopper.Kernel.Types
{
    /// <summary>A value wrapped for the host's parameters.</summary>
    public abstract class GH_Goo<T>
    {
        protected GH_Goo(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
