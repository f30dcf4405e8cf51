using ag;
using Grasshopper.Kernel.Types;

namespace App.Cubes
{
    /// <summary>The components' output item: the geometry, wrapped for the host.</summary>
    public class MeshGoo : GH_Goo<DMeshGeometry>
    {
        public MeshGoo(DMeshGeometry geometry) : base(geometry) { }

        public override string ToString() => Value.ToString();
    }
}
