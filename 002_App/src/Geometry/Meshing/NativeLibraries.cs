namespace Geometry.Meshing
{
    internal static class NativeLibraries
    {
        /// <summary>
        /// Being a const, this file name is compiled into every place that references it.
        /// </summary>
        public const string CoreDllName = "core.dll";
    }
}
