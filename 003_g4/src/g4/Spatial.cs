using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace g4
{
    /// <summary>
    /// Axis-aligned box. Empty has Min above Max, so the first Contain makes it the point itself;
    /// MaxDim of an empty box is 0.
    /// </summary>
    public struct AxisAlignedBox3d
    {
        public Vector3d Min;
        public Vector3d Max;

        public static readonly AxisAlignedBox3d Empty = new AxisAlignedBox3d
        {
            Min = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue),
            Max = new Vector3d(double.MinValue, double.MinValue, double.MinValue)
        };

        public void Contain(Vector3d v)
        {
            Min = new Vector3d(Math.Min(Min.x, v.x), Math.Min(Min.y, v.y), Math.Min(Min.z, v.z));
            Max = new Vector3d(Math.Max(Max.x, v.x), Math.Max(Max.y, v.y), Math.Max(Max.z, v.z));
        }

        /// <summary>The longest side.</summary>
        public double MaxDim => Math.Max(0, Math.Max(Max.x - Min.x, Math.Max(Max.y - Min.y, Max.z - Min.z)));
    }

    /// <summary>
    /// Points hashed into cubic cells of the given size, for nearest-neighbour queries within a
    /// radius. A cell size of 0 puts every point in one cell, and a search that would visit more
    /// cells than there are points looks at every point instead.
    /// </summary>
    public class PointHashGrid3d<T>
    {
        private readonly Dictionary<(long, long, long), List<(T, Vector3d)>> cells = new Dictionary<(long, long, long), List<(T, Vector3d)>>();
        private readonly double cellSize;
        private readonly T invalidValue;
        private int pointCount;

        public PointHashGrid3d(double cellSize, T invalidValue)
        {
            this.cellSize = cellSize > 0 ? cellSize : double.PositiveInfinity;
            this.invalidValue = invalidValue;
        }

        public void InsertPoint(T value, Vector3d pos)
        {
            var key = CellOf(pos, 0);
            if (!cells.TryGetValue(key, out var list))
                cells[key] = list = new List<(T, Vector3d)>();
            list.Add((value, pos));
            pointCount++;
        }

        /// <summary>
        /// The point whose distance, as distanceF measures it, is smallest and at most radius,
        /// with that distance; the invalid value and double.MaxValue when there is none.
        /// </summary>
        public KeyValuePair<T, double> FindNearestInRadius(Vector3d query, double radius, Func<T, double> distanceF)
        {
            var lo = CellOf(query, -radius);
            var hi = CellOf(query, radius);
            double cellsToVisit = (double)(hi.Item1 - lo.Item1 + 1) * (hi.Item2 - lo.Item2 + 1) * (hi.Item3 - lo.Item3 + 1);
            IEnumerable<(T, Vector3d)> candidates = cells.Values.SelectMany(c => c);
            if (cellsToVisit <= pointCount)
            {
                var found = new List<(T, Vector3d)>();
                for (long i = lo.Item1; i <= hi.Item1; i++)
                    for (long j = lo.Item2; j <= hi.Item2; j++)
                        for (long k = lo.Item3; k <= hi.Item3; k++)
                            if (cells.TryGetValue((i, j, k), out var list))
                                found.AddRange(list);
                candidates = found;
            }

            T best = invalidValue;
            double bestDistance = double.MaxValue;
            foreach (var (value, _) in candidates)
            {
                double d = distanceF(value);
                if (d <= radius && d < bestDistance)
                {
                    best = value;
                    bestDistance = d;
                }
            }
            return new KeyValuePair<T, double>(best, bestDistance);
        }

        private (long, long, long) CellOf(Vector3d p, double shift)
        {
            return ((long)Math.Floor((p.x + shift) / cellSize), (long)Math.Floor((p.y + shift) / cellSize), (long)Math.Floor((p.z + shift) / cellSize));
        }
    }

    /// <summary>A set of vertex ids of one mesh, enumerated in the order they were selected.</summary>
    public class MeshVertexSelection : IEnumerable<int>
    {
        private readonly HashSet<int> selected = new HashSet<int>();
        private readonly List<int> order = new List<int>();

        /// <summary>The mesh names the id space; ids are not checked against it.</summary>
        public MeshVertexSelection(DMesh3 mesh)
        {
        }

        public void Select(int vid)
        {
            if (selected.Add(vid))
                order.Add(vid);
        }

        public int Count => order.Count;

        public IEnumerator<int> GetEnumerator() => order.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
