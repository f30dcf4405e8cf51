using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace g4
{
    /// <summary>
    /// An infinite line through Origin along Direction. Direction is not normalized: PointAt(0)
    /// is Origin and PointAt(1) is Origin + Direction, so a line built from two points has them as
    /// its two ends.
    /// </summary>
    public struct Line3d : IEquatable<Line3d>
    {
        public Vector3d Origin;
        public Vector3d Direction;

        public Line3d(Vector3d origin, Vector3d direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Point3d PointAt(double t)
        {
            Vector3d p = Origin + t * Direction;
            return new Point3d(p.x, p.y, p.z);
        }

        /// <summary>
        /// Foot of the perpendicular from p. The parameter is divided by |Direction|², so a
        /// non-unit direction gives the same point; a zero direction gives Origin.
        /// </summary>
        public Vector3d ClosestPoint(Vector3d p)
        {
            double lengthSquared = Direction.LengthSquared;
            if (lengthSquared == 0)
                return Origin;
            return Origin + ((p - Origin).Dot(Direction) / lengthSquared) * Direction;
        }

        public bool Equals(Line3d other) => Origin.Equals(other.Origin) && Direction.Equals(other.Direction);
        public override bool Equals(object obj) => obj is Line3d other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Origin, Direction);
    }

    /// <summary>The finite segment between two points.</summary>
    public struct Segment3d
    {
        public Vector3d P0;
        public Vector3d P1;

        public Segment3d(Vector3d p0, Vector3d p1)
        {
            P0 = p0;
            P1 = p1;
        }

        /// <summary>Squared distance from p to the nearest point of the segment, ends included.</summary>
        public double DistanceSquared(Vector3d p)
        {
            Vector3d d = P1 - P0;
            double lengthSquared = d.LengthSquared;
            double t = 0;
            if (lengthSquared > 0)
                t = Math.Clamp((p - P0).Dot(d) / lengthSquared, 0.0, 1.0);
            return (P0 + t * d - p).LengthSquared;
        }
    }

    /// <summary>
    /// An ordered list of vertices. Nothing is removed or merged on append: the removeDuplicates
    /// flag of the bulk operations, when true, skips a vertex equal to the one it would follow.
    /// </summary>
    public class PolyLine3d : IEnumerable<Vector3d>
    {
        private readonly List<Vector3d> vertices;

        public PolyLine3d()
        {
            vertices = new List<Vector3d>();
        }

        public PolyLine3d(IEnumerable<Vector3d> source)
        {
            vertices = new List<Vector3d>(source);
        }

        public PolyLine3d(PolyLine3d copy) : this(copy.vertices) { }

        public PolyLine3d(Vector3d[] source, bool removeDuplicates) : this()
        {
            AddVertices(source, removeDuplicates);
        }

        public Vector3d this[int index]
        {
            get { return vertices[index]; }
            set { vertices[index] = value; }
        }

        public Vector3d Start => vertices[0];

        public Vector3d End => vertices[vertices.Count - 1];

        public int VertexCount => vertices.Count;

        public IEnumerable<Vector3d> Vertices => vertices;

        public void AppendVertex(Vector3d v)
        {
            vertices.Add(v);
        }

        public void InsertVertex(int index, Vector3d v)
        {
            vertices.Insert(index, v);
        }

        /// <summary>Removes the last count vertices.</summary>
        public void RemoveLastVertices(int count)
        {
            vertices.RemoveRange(vertices.Count - count, count);
        }

        /// <summary>Appends the vertices in order.</summary>
        public void AddVertices(IEnumerable<Vector3d> source, bool removeDuplicates)
        {
            foreach (Vector3d v in source)
            {
                if (!removeDuplicates || vertices.Count == 0 || !End.Equals(v))
                    vertices.Add(v);
            }
        }

        /// <summary>
        /// Inserts each vertex at index 0 in turn, so the last one given becomes the new Start and
        /// the first one given sits next to the old Start.
        /// </summary>
        public void PrependVertices(IEnumerable<Vector3d> source, bool removeDuplicates)
        {
            foreach (Vector3d v in source)
            {
                if (!removeDuplicates || vertices.Count == 0 || !Start.Equals(v))
                    vertices.Insert(0, v);
            }
        }

        /// <summary>Closed when it has at least two vertices and Start lies within epsilon of End.</summary>
        public bool IsClosed(double epsilon)
        {
            return vertices.Count > 1 && Start.Distance(End) <= epsilon;
        }

        /// <summary>The mean of the vertices.</summary>
        public Vector3d GetCentroid()
        {
            Vector3d sum = Vector3d.Zero;
            foreach (Vector3d v in vertices)
                sum += v;
            return vertices.Count == 0 ? sum : sum / vertices.Count;
        }

        /// <summary>Sum of the distances between consecutive vertices.</summary>
        public double GetTotalLength()
        {
            double length = 0;
            for (int i = 1; i < vertices.Count; i++)
                length += vertices[i - 1].Distance(vertices[i]);
            return length;
        }

        public IEnumerator<Vector3d> GetEnumerator() => vertices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A curve given by its vertices, as handed over to the polyline tools.</summary>
    public class DCurve3
    {
        private readonly List<Vector3d> vertices;

        public DCurve3(IEnumerable<Vector3d> source)
        {
            vertices = source.ToList();
        }

        public int VertexCount => vertices.Count;

        public IEnumerable<Vector3d> Vertices => vertices;
    }
}
