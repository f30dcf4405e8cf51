using System;
using Grasshopper.Kernel;

namespace App.Cubes
{
    /// <summary>
    /// Base of the plug-in's components: name, description, icon, id and tab, the exposure set
    /// through ExposureLevel, and one cache hook that runs before every solve, so a preview never shows
    /// geometry from an earlier solve.
    /// </summary>
    public abstract class ComponentBase : GH_Component
    {
        /// <summary>The tab the components appear under.</summary>
        public enum ComponentCategory
        {
            pn
        }

        private readonly Guid id;

        /// <param name="reference">Not used by these components; every one passes null.</param>
        protected ComponentBase(string name, string nickname, string description, byte[] icon, Guid id, string subcategory, object reference, ComponentCategory category)
            : base(name, nickname, description, category.ToString(), subcategory)
        {
            Icon = icon;
            this.id = id;
        }

        public override Guid ComponentGuid => id;

        public override GH_Exposure Exposure => ExposureLevel;

        /// <summary>The exposure of the component in its tab.</summary>
        public GH_Exposure ExposureLevel { get; set; } = GH_Exposure.primary;

        protected byte[] Icon { get; }

        /// <summary>Empties what the previous solve left for the preview.</summary>
        protected abstract void ClearCache();

        protected override void BeforeSolveInstance()
        {
            ClearCache();
        }
    }

    /// <summary>The component icons: blank placeholders (no image data).</summary>
    public static class ComponentIcons
    {
        public static readonly byte[] ColorComponents = Array.Empty<byte>();
        public static readonly byte[] CubeFilter = Array.Empty<byte>();
    }
}
