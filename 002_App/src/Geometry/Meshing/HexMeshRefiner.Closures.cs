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

			public bool Matches(int faceId) => faceId == SourceFace;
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
			public int[] CoreHeights;
			public List<Point3d> AnchorPoints;
			public List<List<int>> UniqueFaces;
			public List<int> FaceKeys;
			public int[] Depths;
			public int[] Heights;
			public int[] Rotations;
			public int[] Visited;

			/// <summary>The unique face a face id was merged into.</summary>
			public int UniqueFaceOf(int faceId) => FaceKeys[faceId];

			// A new cell's running index, shifted into the combined element range.
			public int ToElement(int running) => running + Faces.Count;

			// A new cell already assigned in an earlier pass, which has to move with its neighbours.
			public bool WasAssigned(int element) => Visited[element] == 1;

			// One level deeper, for the elements a new layer is put in front of.
			public void Deepen(int element) => Depths[element]++;

			// One place later within a group.
			public void MoveLater(int element) => Rotations[element]++;

			public Point3d AnchorPoint(int node) => AnchorPoints[node];

			// Bucketing by depth (OuterIndex), height (InnerIndex) and rotation (LeafIndex).
			public bool AtCurrentDepth(Pair<int, int> depth) => depth.Value == OuterIndex;
			public int HeightOf(int element) => Heights[element];
			public bool AtCurrentHeight(int element) => Heights[element] == InnerIndex;
			public int RotationOf(int element) => Rotations[element];
			public bool AtCurrentRotation(int element) => Rotations[element] == LeafIndex;

			public List<int> UniqueFace(int uniqueFace) => UniqueFaces[uniqueFace];

			/// <summary>
			/// The score of a face's nodes: their y coordinates. Groups within one depth are heights,
			/// which step from face 2 to face 3, the y direction of the corner numbering, so sorting
			/// by this score orders the groups by where they lie.
			/// </summary>
			public IEnumerable<double> Scores(List<int> nodes) => nodes.Select(node => AnchorPoints[node].y);
		}

		/// <summary>One pass of stage 1: the core element that a new cell is attached to and its group.</summary>
		private sealed class StepContext {
			public RefineState State;
			public int Current;
			public int CurrentGroup;

			// Core elements at the current depth or deeper (case 0), or strictly deeper (case 1).
			public bool AtDepthOrDeeper(Pair<int, int> depth) => depth.Index < State.Faces.Count && depth.Value >= State.Depths[Current];
			public bool Deeper(Pair<int, int> depth) => depth.Index < State.Faces.Count && depth.Value > State.Depths[Current];

			// Core elements in a later group (case 2), or in this group or later (case 3).
			public bool InLaterGroup(int element) => State.CoreHeights[element] > CurrentGroup;
			public bool InGroupOrLater(int element) => State.CoreHeights[element] >= CurrentGroup;
		}

		/// <summary>Stage 2's shared loop counter and the per-point sections it splits per outline.</summary>
		private sealed class StrutScope {
			public int Index;
			public List<double> Sections;

			public List<double> SectionsOf(MeshModel.Polyline outline) => Sections.GetRange(Index, outline.Count);

			public List<double> Advance(List<double> sections) {
				Index += sections.Count;
				return sections;
			}
		}

		/// <summary>A strut's start and end node ids, matched against every strut's two ids.</summary>
		private sealed class EndMatcher {
			public int StartId;
			public int EndId;

			public SlotMatch<int, int> MatchStart(List<int> ids, int strut) => new SlotMatch<int, int>(strut, ids.IndexOf(StartId));
			public SlotMatch<int, int> MatchEnd(List<int> ids, int strut) => new SlotMatch<int, int>(strut, ids.IndexOf(EndId));
		}

		/// <summary>The stateless lambdas of both stages, on one shared instance, and their cached delegates.</summary>
		private sealed class DelegateCache {
			public static readonly DelegateCache Instance = new DelegateCache();
			public static Func<SlotMatch<int, int>, bool> MatchedDelegate;
			public static Func<SlotMatch<int, int>, int> StrutIndexDelegate, MatchSlotDelegate;
			public static Func<int, int> SameSlotDelegate;

			public List<int> NewList(int element) => new List<int>();

			/// <summary>A face's key: its node ids sorted, so the same face seen from two cells matches.</summary>
			public List<int> FaceKey(List<int> face) => face.OrderBy(node => node).ToList();

			public IEnumerable<int> Items(List<int> ids) => ids;

			public Pair<int, int> ToPair(int value, int index) => new Pair<int, int>(value, index);

			/// <summary>A new cell not assigned yet.</summary>
			public bool NotAssigned(Pair<int, int> assigned) => assigned.Value == 0;

			public int PairIndex(Pair<int, int> pair) => pair.Index;

			public bool AnyGroup(List<int> group) => true;

			public List<List<int>> CopyGroups(List<List<int>> groups) => new List<List<int>>(groups);

			public bool NotEmpty(List<int> group) => group.Count > 0;

			public Pair<double, int> ToPair(double score, int index) => new Pair<double, int>(score, index);
			public double PairValue(Pair<double, int> pair) => pair.Value;
			public int PairIndex(Pair<double, int> pair) => pair.Index;

			public bool Matched(SlotMatch<int, int> match) => match.Slot >= 0;
			public int StrutIndex(SlotMatch<int, int> match) => match.Index;
			public int MatchSlot(SlotMatch<int, int> match) => match.Slot;

			/// <summary>A matched slot, 0 (the strut's start) or 1 (its end), as an index into the corner offsets.</summary>
			public int SameSlot(int slot) => slot;
		}

		/// <summary>Volume of the tetrahedron p0 p1 p2 p3: |(p1−p0)×(p2−p0)·(p3−p0)| / 6.</summary>
		private static double TetrahedronVolume(Point3d p0, Point3d p1, Point3d p2, Point3d p3) {
			return Math.Abs((p1 - p0).Cross(p2 - p0).Dot(p3 - p0)) / 6d;
		}

		/// <summary>Area of the triangle p0 p1 p2.</summary>
		private static double TriangleArea(Point3d p0, Point3d p1, Point3d p2) {
			return 0.5 * (p1 - p0).Cross(p2 - p0).Length;
		}

		/// <summary>p mirrored through the plane of q0, q1 and q2 (p itself when they are collinear).</summary>
		private static Point3d Mirror(Point3d p, Point3d q0, Point3d q1, Point3d q2) {
			Vector3d normal = (q1 - q0).Cross(q2 - q0);
			normal.Normalize();
			return p - normal * (2d * (p - q0).Dot(normal));
		}
	}
}
