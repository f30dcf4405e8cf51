// Stand-in for the host (Grasshopper), which cannot run here. It holds only the members the
// components call, plus what a host needs to drive one: registered parameters, one solve, runtime
// messages. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    /// <summary>
    /// This stub has only Warning and Error, unlike Grasshopper, which also has Blank and Remark.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }

    /// <summary>
    /// This stub has only primary, unlike Grasshopper, which also has hidden, secondary and further
    /// exposure levels.
    /// </summary>
    public enum GH_Exposure { primary }

    /// <summary>One input or output of a component and the data it carries in the current solve.</summary>
    public class GH_Param
    {
        public string Kind { get; internal set; }
        public string Name { get; internal set; }
        public string NickName { get; internal set; }
        public string Description { get; internal set; }
        public GH_ParamAccess Access { get; internal set; }
        public bool Optional { get; set; }

        /// <summary>The items handed in (inputs) or set by the solve (outputs); a tree input holds one GH_Structure.</summary>
        public List<object> Data { get; } = new List<object>();
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public interface IGH_DataAccess
    {
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(string name, out GH_Structure<T> tree);
        bool SetData(string name, object data);
        bool SetDataList(string name, IEnumerable data);
    }

    public abstract class GH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel, string)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public bool Hidden { get; set; }
        public bool Locked { get; set; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>Called by the host right before each solve.</summary>
        protected virtual void BeforeSolveInstance() { }

        /// <summary>
        /// Both draw methods are empty in this stub, unlike Grasshopper, where the base component
        /// draws the preview geometry of its outputs.
        /// </summary>
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add((level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();
        }

        /// <summary>
        /// One solve, as the host runs it: messages and outputs are cleared, BeforeSolveInstance and
        /// SolveInstance run once over the inputs' data, and an exception becomes an error message.
        /// </summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (GH_Param output in Params.Output)
                output.Data.Clear();
            BeforeSolveInstance();
            try
            {
                // SolveInstance runs once whatever the access of each input, unlike Grasshopper,
                // which calls it once per iteration over item and list inputs.
                SolveInstance(new DataAccess(Params));
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message);
            }
        }

        public class GH_InputParamManager
        {
            private readonly List<GH_Param> parameters;

            internal GH_InputParamManager(List<GH_Param> parameters)
            {
                this.parameters = parameters;
            }

            public GH_Param this[int index] => parameters[index];

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access, parameters);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access, parameters);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", name, nickname, description, access, parameters);
        }

        public class GH_OutputParamManager
        {
            private readonly List<GH_Param> parameters;

            internal GH_OutputParamManager(List<GH_Param> parameters)
            {
                this.parameters = parameters;
            }

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access, parameters);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Integer", name, nickname, description, access, parameters);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", name, nickname, description, access, parameters);
        }

        private static int Add(string kind, string name, string nickname, string description, GH_ParamAccess access, List<GH_Param> parameters)
        {
            parameters.Add(new GH_Param { Kind = kind, Name = name, NickName = nickname, Description = description, Access = access });
            return parameters.Count - 1;
        }

        /// <summary>Reads inputs and writes outputs by parameter name.</summary>
        private sealed class DataAccess : IGH_DataAccess
        {
            private readonly GH_ComponentParamServer parameters;

            public DataAccess(GH_ComponentParamServer parameters)
            {
                this.parameters = parameters;
            }

            /// <summary>False when the input has no data or an item is not a T.</summary>
            public bool GetDataList<T>(string name, List<T> list)
            {
                GH_Param input = parameters.Input.First(p => p.Name == name);
                // Items must already be of type T, and no conversion is tried, unlike Grasshopper,
                // which casts wrapped goo values to the requested type.
                if (input.Data.Count == 0 || input.Data.Any(item => item != null && item is not T))
                    return false;
                list.AddRange(input.Data.Select(item => item == null ? default : (T)item));
                return true;
            }

            public bool GetDataTree<T>(string name, out GH_Structure<T> tree)
            {
                tree = parameters.Input.First(p => p.Name == name).Data.OfType<GH_Structure<T>>().FirstOrDefault();
                bool found = tree != null;
                tree ??= new GH_Structure<T>();
                return found;
            }

            public bool SetData(string name, object data)
            {
                parameters.Output.First(p => p.Name == name).Data.Add(data);
                return true;
            }

            public bool SetDataList(string name, IEnumerable data)
            {
                parameters.Output.First(p => p.Name == name).Data.AddRange(data.Cast<object>());
                return true;
            }
        }
    }
}
