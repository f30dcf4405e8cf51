/*
 * Holds mesh and curve data in plain containers. MeshTopology and MeshAttributes are property bags
 * of index arrays and nested lists that start empty, while IndexCounts, GridRange and
 * TraversalState are mutable field records with no behavior. Polyline is the one type with real
 * logic: it owns a private point list that callers edit through its methods and measure through
 * Length and IsClosed. Segment is a two-point value type that works out its direction and length
 * on each read. No member here validates or cross-links the arrays, so the code that fills them
 * must keep their lengths consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using g4;

namespace Geometry.Meshing;

public static class MeshModel
{
	/// <summary>
	/// The constructor gives every collection property an empty array or list, except VertexLookup,
	/// IndexMarks, OffsetMarks, Remap and RemapInverse. Those stay null until a caller sets them.
	/// PrimaryCount, SecondaryCount and TertiaryCount start at 0.
	/// </summary>
	public class MeshTopology
	{
		public List<int>[] VertexEdges { get; set; }

		public List<int>[] VertexFaces { get; set; }

		public List<int>[] VertexRings { get; set; }

		public List<int>[] VertexShells { get; set; }

		public List<int>[] EdgeFaces { get; set; }

		public List<int>[] EdgeRings { get; set; }

		public List<int>[] EdgeShells { get; set; }

		public List<int>[] FaceRings { get; set; }

		public List<int>[] FaceShells { get; set; }

		public List<int>[] FaceLoops { get; set; }

		public List<int>[] LoopShells { get; set; }

		public List<int>[] ShellLoops { get; set; }

		public int[] VertexOrder { get; set; }

		/// <summary>
		/// Starts as a 0 by 0 rectangular array, so both GetLength(0) and GetLength(1) return 0
		/// until it is replaced.
		/// </summary>
		public double[,] VertexWeights { get; set; }

		public int[] EdgeStarts { get; set; }

		public int[] EdgeEnds { get; set; }

		public int[] FaceStarts { get; set; }

		public int[] FaceEnds { get; set; }

		public int[] LoopStarts { get; set; }

		public int[] LoopEnds { get; set; }

		public int[] ShellStarts { get; set; }

		public int[] ShellEnds { get; set; }

		public int[] RingStarts { get; set; }

		public int[] RingEnds { get; set; }

		public int[] SideFlags { get; set; }

		public int[] SideMarks { get; set; }

		public int[] LabelIndices { get; set; }

		public List<List<int>> TriangleFans { get; set; }

		public List<List<int>> QuadFans { get; set; }

		public List<Point3d> Vertices { get; set; }

		public List<List<int>> StripSets { get; set; }

		public List<List<int>> FanSets { get; set; }

		public List<Point3d> Positions { get; set; }

		public List<List<int>> BorderSets { get; set; }

		public List<List<int>> SeamSets { get; set; }

		public List<Point3d> AnchorPoints { get; set; }

		public int[] Tags { get; set; }

		public int[] TagMarks { get; set; }

		public int[] Indices { get; set; }

		public int[] IndexMarks { get; set; }

		public int[] Offsets { get; set; }

		public int[] OffsetMarks { get; set; }

		public int[] Counts { get; set; }

		public int[] CountMarks { get; set; }

		public Dictionary<int, List<int>> VertexLookup { get; set; }

		public List<Point3d> SourcePoints { get; set; }

		public List<Point3d> TargetPoints { get; set; }

		public List<int> Selection { get; set; }

		public int PrimaryCount { get; set; }

		public int SecondaryCount { get; set; }

		public int TertiaryCount { get; set; }

		public List<List<double>> Curves { get; set; }

		public List<List<double>> CurveSamples { get; set; }

		public List<List<double>> CurveKnots { get; set; }

		public List<List<double>> CurveWeights { get; set; }

		public List<List<double>> CurveBounds { get; set; }

		public List<List<double>> CurveTangents { get; set; }

		public List<List<double>> CurveNormals { get; set; }

		public List<Polyline> Segments { get; set; }

		public List<Polyline> SegmentSets { get; set; }

		public int[] Remap { get; set; }

		public int[] RemapInverse { get; set; }

		/// <summary>
		/// These three buffers are public fields rather than properties, and their field
		/// initializers run before the constructor body.
		/// </summary>
		public List<List<double>> CurveBuffer = new List<List<double>>();

		public List<int> SelectionBuffer = new List<int>();

		public List<List<int>> TriangleBuffer = new List<List<int>>();

		public MeshTopology()
		{
			VertexEdges = new List<int>[0];
			VertexFaces = new List<int>[0];
			VertexRings = new List<int>[0];
			VertexShells = new List<int>[0];
			EdgeFaces = new List<int>[0];
			EdgeRings = new List<int>[0];
			EdgeShells = new List<int>[0];
			FaceRings = new List<int>[0];
			FaceShells = new List<int>[0];
			FaceLoops = new List<int>[0];
			LoopShells = new List<int>[0];
			ShellLoops = new List<int>[0];
			VertexOrder = new int[0];
			VertexWeights = new double[0, 0];
			EdgeStarts = new int[0];
			EdgeEnds = new int[0];
			FaceStarts = new int[0];
			FaceEnds = new int[0];
			LoopStarts = new int[0];
			LoopEnds = new int[0];
			ShellStarts = new int[0];
			ShellEnds = new int[0];
			RingStarts = new int[0];
			RingEnds = new int[0];
			SideFlags = new int[0];
			SideMarks = new int[0];
			LabelIndices = new int[0];
			TriangleFans = new List<List<int>>();
			QuadFans = new List<List<int>>();
			Vertices = new List<Point3d>();
			StripSets = new List<List<int>>();
			FanSets = new List<List<int>>();
			Positions = new List<Point3d>();
			BorderSets = new List<List<int>>();
			SeamSets = new List<List<int>>();
			AnchorPoints = new List<Point3d>();
			Tags = new int[0];
			TagMarks = new int[0];
			Indices = new int[0];
			Offsets = new int[0];
			Counts = new int[0];
			CountMarks = new int[0];
			SourcePoints = new List<Point3d>();
			TargetPoints = new List<Point3d>();
			Selection = new List<int>();
			PrimaryCount = 0;
			SecondaryCount = 0;
			TertiaryCount = 0;
			Curves = new List<List<double>>();
			CurveSamples = new List<List<double>>();
			CurveBuffer = new List<List<double>>();
			CurveKnots = new List<List<double>>();
			CurveWeights = new List<List<double>>();
			CurveBounds = new List<List<double>>();
			CurveTangents = new List<List<double>>();
			CurveNormals = new List<List<double>>();
			Segments = new List<Polyline>();
			SegmentSets = new List<Polyline>();
		}
	}

	/// <summary>
	/// The arrays start as Array.Empty instances, which are shared zero-length arrays, so any index
	/// into them throws and callers must assign new arrays instead. Revision is never set here and
	/// starts at 0.
	/// </summary>
	public class MeshAttributes
	{
		public int Revision { get; set; }

		public int[] Hashes { get; set; }

		public int[] HashMarks { get; set; }

		public int[] Normals { get; set; }

		public int[] NormalMarks { get; set; }

		public int[] Colors { get; set; }

		public int[] ColorMarks { get; set; }

		public int[] Uvs { get; set; }

		public int[] UvMarks { get; set; }

		public int[] Materials { get; set; }

		public List<List<List<int>>> MaterialGroups { get; set; }

		public List<List<List<int>>> MaterialGroupSets { get; set; }

		public List<List<List<int>>> MaterialGroupRefs { get; set; }

		public int[][] Submeshes { get; set; }

		public List<int> Visibility { get; set; }

		public MeshAttributes()
		{
			Hashes = Array.Empty<int>();
			HashMarks = Array.Empty<int>();
			Normals = Array.Empty<int>();
			NormalMarks = Array.Empty<int>();
			Colors = Array.Empty<int>();
			ColorMarks = Array.Empty<int>();
			Uvs = Array.Empty<int>();
			UvMarks = Array.Empty<int>();
			Materials = Array.Empty<int>();
			MaterialGroups = new List<List<List<int>>>();
			MaterialGroupSets = new List<List<List<int>>>();
			MaterialGroupRefs = new List<List<List<int>>>();
			Submeshes = Array.Empty<int[]>();
			Visibility = new List<int>();
		}
	}

	/// <summary>
	/// Four index and count pairs held as public mutable fields, and a new instance has every field
	/// at 0.
	/// </summary>
	public class IndexCounts
	{
		public int FirstIndex;

		public int FirstCount;

		public int SecondIndex;

		public int SecondCount;

		public int ThirdIndex;

		public int ThirdCount;

		public int FourthIndex;

		public int FourthCount;
	}

	/// <summary>
	/// Nothing here ties CountV or CountU to its start, end and step fields, so a caller that
	/// changes one must update the others itself.
	/// </summary>
	public class GridRange
	{
		public int StartV;

		public int EndV;

		public int StepV;

		public int CountV;

		public int StartU;

		public int EndU;

		public int StepU;

		public int CountU;
	}

	/// <summary>
	/// Each list is created empty with the instance, so a new TraversalState exposes no null lists
	/// unless a caller assigns one.
	/// </summary>
	public class TraversalState
	{
		public List<HashSet<int>> NeighborSets = new List<HashSet<int>>();

		public List<int[]> Paths = new List<int[]>();

		public List<GridRange> Cells = new List<GridRange>();

		public List<HashSet<int>> PendingSets = new List<HashSet<int>>();
	}

	public class Polyline
	{
		/// <summary>
		/// The only storage: every member reads or edits this list, and PointsReadOnly exposes it
		/// as a live view.
		/// </summary>
		private readonly List<Point3d> points;

		public Polyline()
		{
			points = new List<Point3d>();
		}

		/// <summary>
		/// Copies the sequence into a new list, so a lazy source is enumerated once here, and later
		/// changes to the source do not reach this polyline.
		/// </summary>
		public Polyline(IEnumerable<Point3d> source)
		{
			points = new List<Point3d>(source);
		}

		/// <summary>
		/// Copies the argument array, so later writes to it by the caller do not change this
		/// polyline.
		/// </summary>
		public Polyline(params Point3d[] points)
		{
			this.points = new List<Point3d>(points);
		}

		public int Count
		{
			get
			{
				return points.Count;
			}
		}

		/// <summary>
		/// Reads and writes go straight to the list, so an index outside 0 to Count - 1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public Point3d this[int index]
		{
			get
			{
				return points[index];
			}
			set
			{
				points[index] = value;
			}
		}

		/// <summary>The point at the index, as the indexer gives it.</summary>
		public Point3d PointAt(int index)
		{
			return points[index];
		}

		public void AddPoint(Point3d point)
		{
			points.Add(point);
		}

		public void InsertPoint(int index, Point3d point)
		{
			points.Insert(index, point);
		}

		public void RemovePointAt(int index)
		{
			points.RemoveAt(index);
		}

		public void ClearPoints()
		{
			points.Clear();
		}

		/// <summary>
		/// AsReadOnly wraps the live list rather than copying it, so points added or removed later
		/// also show through a view returned earlier.
		/// </summary>
		public IReadOnlyList<Point3d> PointsReadOnly
		{
			get
			{
				return points.AsReadOnly();
			}
		}

		/// <summary>
		/// Sums the distances between neighbouring points, so zero or one point gives 0. For
		/// (0,0,0), (1,0,0), (1,1,0) it gives 1 + 1 = 2. A closed polyline includes its closing
		/// segment, because its last point repeats the first.
		/// </summary>
		public double Length
		{
			get
			{
				double length = 0.0;
				for (int i = 1; i < points.Count; i++)
				{
					length += points[i - 1].DistanceTo(points[i]);
				}

				return length;
			}
		}

		/// <summary>
		/// Needs more than two points, with the first and last within 1E-09 of each other. Two
		/// identical points therefore still count as open.
		/// </summary>
		public bool IsClosed
		{
			get
			{
				if (points.Count > 2)
				{
					Point3d first = points[0];
					return first.DistanceTo(points[points.Count - 1]) < 1E-09;
				}

				return false;
			}
		}

		/// <summary>
		/// Appends the first point only when the polyline is open and has at least two points. With
		/// A, B this gives A, B, A, which IsClosed reports as closed because Count is now 3, so a
		/// second call does nothing.
		/// </summary>
		public void Close()
		{
			if (!IsClosed && points.Count > 1)
			{
				points.Add(points[0]);
			}
		}

		/// <summary>
		/// Builds a new Point3d from each point's coordinates, so the copy holds its own list and
		/// editing either polyline leaves the other unchanged.
		/// </summary>
		public Polyline Copy()
		{
			return new Polyline(points.Select((Point3d p) => new Point3d(p.x, p.y, p.z)));
		}

		/// <summary>
		/// Reports Count as MarkerCount and Length with two decimals and a fixed mm label, with no
		/// unit conversion.
		/// </summary>
		public override string ToString()
		{
			return $"Segment(MarkerCount:{Count}, Length:{Length:F2} mm, IsClosed:{IsClosed})";
		}
	}

	/// <summary>
	/// A value type, so assigning or passing a Segment copies both endpoint fields.
	/// </summary>
	public struct Segment
	{
		public Point3d Start;

		public Point3d End;

		public Segment(Point3d start, Point3d end)
		{
			Start = start;
			End = end;
		}

		public Segment(double startX, double startY, double startZ, double endX, double endY, double endZ)
		{
			Start = new Point3d(startX, startY, startZ);
			End = new Point3d(endX, endY, endZ);
		}

		public Segment(double[] start, double[] end)
		{
			Start = new Point3d(start);
			End = new Point3d(end);
		}

		/// <summary>
		/// End minus Start, not normalized, so its magnitude equals Length. From (0,0,0) to (3,4,0)
		/// it is (3,4,0).
		/// </summary>
		public Vector3d Direction
		{
			get
			{
				return new Vector3d(End.x - Start.x, End.y - Start.y, End.z - Start.z);
			}
		}

		/// <summary>
		/// Euclidean distance worked out from the coordinates: for the segment above, sqrt(9 + 16 +
		/// 0) = 5, and a zero-length segment gives 0.
		/// </summary>
		public double Length
		{
			get
			{
				return Math.Sqrt(Math.Pow(End.x - Start.x, 2.0) + Math.Pow(End.y - Start.y, 2.0) + Math.Pow(End.z - Start.z, 2.0));
			}
		}
	}

	/// <summary>
	/// No values are assigned explicitly, so they run from 0 to 3 in the order listed.
	/// </summary>
	public enum PointRole
	{
		Primary,
		Secondary,
		Tertiary,
		Quaternary
	}
}
