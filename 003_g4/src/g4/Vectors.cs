using System;

namespace g4
{
    /// <summary>
    /// Double-precision 3D vector. A mutable struct: x, y and z are plain fields, and equality is
    /// by value, so it serves as a dictionary key for exact positions.
    /// </summary>
    public struct Vector3d : IEquatable<Vector3d>
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static readonly Vector3d Zero = new Vector3d(0, 0, 0);

        public double LengthSquared => x * x + y * y + z * z;

        public double Length => Math.Sqrt(LengthSquared);

        /// <summary>
        /// Scales this vector to unit length and returns its former length. A vector not longer
        /// than epsilon becomes Zero, so a degenerate direction never turns into NaN.
        /// </summary>
        public double Normalize(double epsilon = 2.220446049250313E-16)
        {
            double length = Length;
            if (length > epsilon)
            {
                x /= length;
                y /= length;
                z /= length;
            }
            else
            {
                length = 0;
                this = Zero;
            }
            return length;
        }

        public double Distance(Vector3d other) => (this - other).Length;

        public double Dot(Vector3d other) => x * other.x + y * other.y + z * other.z;

        public Vector3d Cross(Vector3d other) => new Vector3d(y * other.z - z * other.y, z * other.x - x * other.z, x * other.y - y * other.x);

        /// <summary>True when every coordinate differs by at most epsilon.</summary>
        public bool EpsilonEqual(Vector3d other, double epsilon)
        {
            return Math.Abs(x - other.x) <= epsilon && Math.Abs(y - other.y) <= epsilon && Math.Abs(z - other.z) <= epsilon;
        }

        /// <summary>Angle to the other vector in radians, 0 to π. A zero vector counts as perpendicular.</summary>
        public double AngleR(Vector3d other)
        {
            Vector3d a = this, b = other;
            a.Normalize();
            b.Normalize();
            return Math.Acos(Math.Clamp(a.Dot(b), -1.0, 1.0));
        }

        /// <summary>Angle between the two vectors in degrees, 0 to 180.</summary>
        public static double AngleD(Vector3d a, Vector3d b) => a.AngleR(b) * (180.0 / Math.PI);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.x * s, v.y * s, v.z * s);
        public static Vector3d operator *(double s, Vector3d v) => new Vector3d(v.x * s, v.y * s, v.z * s);
        public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.x / s, v.y / s, v.z / s);

        public bool Equals(Vector3d other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Vector3d other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    /// <summary>
    /// Single-precision 3D vector, used for per-vertex normals and colours.
    /// </summary>
    public struct Vector3f
    {
        public float x;
        public float y;
        public float z;

        public Vector3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static readonly Vector3f Zero = new Vector3f(0, 0, 0);

        public static Vector3f operator +(Vector3f a, Vector3f b) => new Vector3f(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3f operator *(Vector3f v, float s) => new Vector3f(v.x * s, v.y * s, v.z * s);
        public static Vector3f operator /(Vector3f v, float s) => new Vector3f(v.x / s, v.y / s, v.z / s);
    }

    /// <summary>
    /// A position in space. Differences of points are vectors, a point moved by a vector is a
    /// point, and a point converts implicitly to the vector from the origin.
    /// </summary>
    public struct Point3d : IEquatable<Point3d>
    {
        public double x;
        public double y;
        public double z;

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Takes x, y and z from the first three entries of the array.</summary>
        public Point3d(double[] coordinates) : this(coordinates[0], coordinates[1], coordinates[2]) { }

        public double DistanceTo(Point3d other) => (this - other).Length;

        public Vector3d ToVector3d() => new Vector3d(x, y, z);

        public static implicit operator Vector3d(Point3d p) => p.ToVector3d();

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.x + v.x, p.y + v.y, p.z + v.z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.x - v.x, p.y - v.y, p.z - v.z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);

        public bool Equals(Point3d other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Point3d other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    /// <summary>Three integer indices, such as the vertex ids of a triangle.</summary>
    public struct Index3i
    {
        public int a;
        public int b;
        public int c;

        public Index3i(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }

    /// <summary>Two integer indices, such as the vertex ids of an edge.</summary>
    public struct Index2i
    {
        public int a;
        public int b;

        public Index2i(int a, int b)
        {
            this.a = a;
            this.b = b;
        }
    }

    /// <summary>A rotation as a unit quaternion; only the identity rotation is used here.</summary>
    public struct Quaterniond
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Quaterniond(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static readonly Quaterniond Identity = new Quaterniond(0, 0, 0, 1);
    }
}
