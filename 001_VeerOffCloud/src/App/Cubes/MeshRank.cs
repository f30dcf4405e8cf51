namespace App.Cubes
{
    /// <summary>An immutable triple: the mesh, its input position and its sort key.</summary>
    public sealed class MeshRank<T1, T2, T3>
    {
        private readonly T1 first;
        private readonly T2 second;
        private readonly T3 third;

        public MeshRank(T1 first, T2 second, T3 third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public T1 First() => first;

        public T2 Second() => second;

        public T3 Third() => third;
    }
}
