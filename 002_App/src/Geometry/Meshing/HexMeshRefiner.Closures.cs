using System;
using System.Collections.Generic;
using System.Linq;
using App.Offsetting;
using g4;

namespace Geometry.Meshing {

	/// <summary>
	/// The lambdas and captured locals of both Refine stages, as the classes and methods the two
	/// files call them through, and the geometry helpers of stage 2. Corner numbering is that of
	/// the facets table: 0–3 the lower face, 4–7 the upper, faces 2/3 the two sides across height
	/// and faces 4/5 the two sides across rotation.
	/// </summary>
	public static partial class HexMeshRefiner {
		/// <summary>Matches the marked face among a core element's face ids.</summary>
		private sealed class FaceMatcher {
			public int SourceFace;

			public bool A(int faceId) => faceId == SourceFace;
		}

		/// <summary>
		/// Stage 1's shared state: the loop indexes, the faces and points it reads, and the depth,
		/// height, rotation and assigned flag of every element (core elements first, then the new
		/// flat cells).
		/// </summary>
		private sealed class RefineState {
			public int OuterIndex;
			public int InnerIndex;
			public int LeafIndex;
			public List<List<int>> Faces;
			public int[] VertexLevels;
			public List<Point3d> EdgeFlags;
			public List<List<int>> UniqueFaces;
			public List<int> FaceKeys;
			public int[] Depths;
			public int[] Heights;
			public int[] Rotations;
			public int[] Visited;

			/// <summary>The unique face a face id was merged into.</summary>
			public int A(int faceId) => FaceKeys[faceId];

			// A new cell's running index, shifted into the combined element range.
			public int a(int running) => running + Faces.Count;
			public int b(int running) => running + Faces.Count;
			public int D(int running) => running + Faces.Count;
			public int E(int running) => running + Faces.Count;
			public int f(int running) => running + Faces.Count;
			public int g(int running) => running + Faces.Count;
			public int H(int running) => running + Faces.Count;
			public int I(int running) => running + Faces.Count;
			public int ua(int running) => running + Faces.Count;

			// A new cell already assigned in an earlier pass, which has to move with its neighbours.
			public bool B(int element) => Visited[element] == 1;
			public bool d(int element) => Visited[element] == 1;
			public bool G(int element) => Visited[element] == 1;
			public bool h(int element) => Visited[element] == 1;
			public bool J(int element) => Visited[element] == 1;

			// One level deeper, for the elements a new layer is put in front of.
			public void C(int element) => Depths[element]++;
			public void c(int element) => Depths[element]++;
			public void e(int element) => Depths[element]++;
			public void F(int element) => Depths[element]++;

			// One place later within a group.
			public void j(int element) => Rotations[element]++;
			public void K(int element) => Rotations[element]++;

			public Point3d k(int node) => EdgeFlags[node];

			// Bucketing by depth (OuterIndex), height (InnerIndex) and rotation (LeafIndex).
			public bool A(Pair<int, int> depth) => depth.Value == OuterIndex;
			public int L(int element) => Heights[element];
			public bool l(int element) => Heights[element] == InnerIndex;
			public int M(int element) => Rotations[element];
			public bool m(int element) => Rotations[element] == LeafIndex;

			public List<int> N(int uniqueFace) => UniqueFaces[uniqueFace];

			/// <summary>
			/// The score of a face's nodes: their y coordinates. Groups within one depth are heights,
			/// which step from face 2 to face 3, the y direction of the corner numbering, so sorting
			/// by this score orders the groups by where they lie.
			/// </summary>
			public IEnumerable<double> A(List<int> nodes) => nodes.Select(node => EdgeFlags[node].y);
		}

		/// <summary>One pass of stage 1: the core element that a new cell is attached to and its group.</summary>
		private sealed class StepContext {
			public RefineState State;
			public int Current;
			public int CurrentGroup;

			// Core elements at the current depth or deeper (case 0), or strictly deeper (case 1).
			public bool A(Pair<int, int> depth) => depth.Index < State.Faces.Count && depth.Value >= State.Depths[Current];
			public bool a(Pair<int, int> depth) => depth.Index < State.Faces.Count && depth.Value > State.Depths[Current];

			// Core elements in a later group (case 2), or in this group or later (case 3).
			public bool A(int element) => State.VertexLevels[element] > CurrentGroup;
			public bool a(int element) => State.VertexLevels[element] >= CurrentGroup;
		}

		/// <summary>Stage 2's shared loop counter and the per-point sections it splits per outline.</summary>
		private sealed class ti {
			public int kn;
			public List<double> kN;

			public List<double> A(MeshModel.Polyline outline) => kN.GetRange(kn, outline.Count);

			public List<double> A(List<double> sections) {
				kn += sections.Count;
				return sections;
			}
		}

		/// <summary>A strut's start (kO) and end (ko) node ids, matched against every strut's two ids.</summary>
		private sealed class b {
			public int kO;
			public int ko;

			public r<int, int> A(List<int> ids, int strut) => new r<int, int>(strut, ids.IndexOf(kO));
			public r<int, int> a(List<int> ids, int strut) => new r<int, int>(strut, ids.IndexOf(ko));
		}

		/// <summary>The stateless lambdas of both stages, on one shared instance, and their cached delegates.</summary>
		private sealed class DelegateCache {
			public static readonly DelegateCache jj = new DelegateCache();
			public static Func<r<int, int>, bool> kg, kI;
			public static Func<r<int, int>, int> kH, kh, ki, kJ;
			public static Func<int, int> kj, kK;

			public List<int> B(int element) => new List<int>();

			/// <summary>A face's key: its node ids sorted, so the same face seen from two cells matches.</summary>
			public List<int> i(List<int> face) => face.OrderBy(node => node).ToList();

			public IEnumerable<int> J(List<int> ids) => ids;
			public IEnumerable<int> K(List<int> ids) => ids;
			public IEnumerable<int> L(List<int> ids) => ids;
			public IEnumerable<int> M(List<int> ids) => ids;
			public IEnumerable<int> N(List<int> ids) => ids;
			public IEnumerable<int> n(List<int> ids) => ids;

			public Pair<int, int> A(int value, int index) => new Pair<int, int>(value, index);
			public Pair<int, int> B(int value, int index) => new Pair<int, int>(value, index);
			public Pair<int, int> C(int value, int index) => new Pair<int, int>(value, index);
			public Pair<int, int> E(int value, int index) => new Pair<int, int>(value, index);

			/// <summary>A new cell not assigned yet.</summary>
			public bool A(Pair<int, int> assigned) => assigned.Value == 0;

			public int a(Pair<int, int> pair) => pair.Index;
			public int C(Pair<int, int> pair) => pair.Index;
			public int d(Pair<int, int> pair) => pair.Index;
			public int H(Pair<int, int> pair) => pair.Index;

			public bool j(List<int> group) => true;
			public bool k(List<int> group) => true;
			public bool l(List<int> group) => true;
			public bool m(List<int> group) => true;

			public List<List<int>> B(List<List<int>> groups) => new List<List<int>>(groups);
			public List<List<int>> b(List<List<int>> groups) => new List<List<int>>(groups);

			public bool o(List<int> group) => group.Count > 0;
			public bool P(List<int> group) => group.Count > 0;
			public bool Q(List<int> group) => group.Count > 0;

			public Pair<double, int> B(double score, int index) => new Pair<double, int>(score, index);
			public double A(Pair<double, int> pair) => pair.Value;
			public int a(Pair<double, int> pair) => pair.Index;

			public bool A(r<int, int> match) => match.Slot >= 0;
			public bool b(r<int, int> match) => match.Slot >= 0;
			public int a(r<int, int> match) => match.Index;
			public int C(r<int, int> match) => match.Index;
			public int B(r<int, int> match) => match.Slot;
			public int c(r<int, int> match) => match.Slot;

			/// <summary>A matched slot, 0 (the strut's start) or 1 (its end), as an index into the corner offsets.</summary>
			public int C(int slot) => slot;
			public int c(int slot) => slot;
		}

		/// <summary>Volume of the tetrahedron p0 p1 p2 p3: |(p1−p0)×(p2−p0)·(p3−p0)| / 6.</summary>
		private static double A(Point3d p0, Point3d p1, Point3d p2, Point3d p3) {
			return Math.Abs((p1 - p0).Cross(p2 - p0).Dot(p3 - p0)) / 6d;
		}

		/// <summary>Area of the triangle p0 p1 p2.</summary>
		private static double A(Point3d p0, Point3d p1, Point3d p2) {
			return 0.5 * (p1 - p0).Cross(p2 - p0).Length;
		}

		/// <summary>p mirrored through the plane of q0, q1 and q2 (p itself when they are collinear).</summary>
		private static Point3d a(Point3d p, Point3d q0, Point3d q1, Point3d q2) {
			Vector3d normal = (q1 - q0).Cross(q2 - q0);
			normal.Normalize();
			return p - normal * (2d * (p - q0).Dot(normal));
		}
	}
}
