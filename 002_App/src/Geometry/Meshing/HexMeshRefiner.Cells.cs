/*
 * Refines a mesh whose elements carry six face ids. Each initial edge id is matched to the first
 * core element that lists it among its first six entries. Each match appends six facets, six node
 * ids and an orientation value. Facets are then deduplicated, and each new element repeatedly
 * inherits depth, height and rotation from neighbour elements until all are assigned. Elements are
 * then bucketed by depth and height, optionally reordered by mean score, and written back into
 * attributes and topology. RefineState carries the shared arrays and the loop counters OuterIndex,
 * InnerIndex and LeafIndex, which are reset before every loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Offsetting;

namespace Geometry.Meshing {

	public static partial class HexMeshRefiner {
		public static (MeshModel.MeshAttributes, MeshModel.MeshTopology) Refine(MeshModel.MeshAttributes attributes, MeshModel.MeshTopology topology, int level, bool sortByQuality) {
			RefineState state = new RefineState();
			List<List<List<int>>> faces = attributes.MaterialGroupSets;
			state.OuterIndex = 0;
			state.InnerIndex = 0;
			state.LeafIndex = 0;
			state.Faces = topology.SeamSets;
			List<List<int>> coreEls = topology.BorderSets;
			List<int> coreNodeIds = topology.Tags.ToList();
			// When OffsetMarks is null there are no initial edges, so no refinements are made and
			// only the core elements are bucketed.
			List<int> initial_edges = topology.OffsetMarks?.ToList();
			int[] coreNodeTypes = attributes.NormalMarks;
			state.CoreHeights = attributes.Colors;
			int[] coreRotations = attributes.ColorMarks;
			state.AnchorPoints = topology.AnchorPoints;
			List<int> face_refine = attributes.Visibility;
			List<g4.Point3d> corePoints = topology.SourcePoints;

			int num_initial_edges = 0;
			if (initial_edges != null) {
				num_initial_edges = initial_edges.Count;
			}
			// Slots 0 to Faces.Count-1 hold the core values copied below; slot Faces.Count + k
			// receives the orientation of refinement k. coreNodeIds.Count must not exceed the
			// array length.
			int[] coreAndRefinedNodeIds = new int[num_initial_edges + state.Faces.Count];
			state.OuterIndex = 0;
			while (state.OuterIndex < coreNodeIds.Count) {
				coreAndRefinedNodeIds[state.OuterIndex] = coreNodeIds[state.OuterIndex];
				state.OuterIndex++;
			}
			state.OuterIndex = 0;

			List<int> edgeRefinements = new();
			List<int> refinedSourceFaces = new();
			List<int> edgeRefinementCoreElementIndex = new();
			// Holds one list per core element, built by NewList, which collects the numbers of the
			// refinements matched to that element.
			List<List<int>> facesRefined = Enumerable.Range(0, state.Faces.Count).Select(new Func<int, List<int>>(DelegateCache.Instance.NewList)).ToList();
			List<List<int>> refinedSurfaceNodesPerFace = new();
			List<List<int>> refinedSurfaceFaces = new();
			List<List<int>> refinedSurfaceNodes = new();
			// OuterIndex counts successful matches here, so refinement k is the k-th initial edge
			// that found an element, not the k-th edge.
			for (int e = 0; e < num_initial_edges; e++) {
				FaceMatcher matcher = new FaceMatcher();
				matcher.SourceFace = initial_edges[e];
				for (int j_idx = 0; j_idx < state.Faces.Count; j_idx++) {
					int edgeIndexInCoreElement = state.Faces[j_idx].FindIndex(new Predicate<int>(matcher.Matches));
					// Only a match at positions 0 to 5 counts, so an id stored further along an
					// element's list is ignored.
					if (edgeIndexInCoreElement != -1 && edgeIndexInCoreElement >= 0 && edgeIndexInCoreElement < 6) {
						edgeRefinements.Add(edgeIndexInCoreElement);
						refinedSourceFaces.Add(matcher.SourceFace);
						edgeRefinementCoreElementIndex.Add(j_idx);
						facesRefined[j_idx].Add(state.OuterIndex);
						// Pairs edge positions 0/1, 2/3 and 4/5 onto 0, 2 and 4, which select a
						// pair of opposite facet rows below.
						int via = edgeIndexInCoreElement % 2 == 1 ? edgeIndexInCoreElement - 1 : edgeIndexInCoreElement;

						List<int> faceVertices = new List<int>();
						// The source entry is appended twice, so a four-id entry yields eight
						// vertices; fewer than eight would overrun the loop over faceEdges.
						faceVertices.AddRange(coreEls[matcher.SourceFace]);
						faceVertices.AddRange(coreEls[matcher.SourceFace]);
						//six faces per hex
						int[,] facets = { { 0, 1, 2, 3 }, { 4, 5, 6, 7 }, { 0, 1, 5, 4 }, { 3, 2, 6, 7 }, { 1, 2, 6, 5 }, { 0, 3, 7, 4 } };
						// The table is flattened row by row, so via 2 skips eight values and takes
						// rows 2 and 3, giving {0,1,5,4,3,2,6,7}. The k-th vertex is then placed
						// at slot faceEdges[k].
						int[] faceEdges = facets.Cast<int>().Skip(via * 4).Take(8).ToArray();
						int[] orderedFaceVertices = new int[faceVertices.Count];
						for (int faceVertexIndex = 0; faceVertexIndex < faceEdges.Length; faceVertexIndex++) {
							orderedFaceVertices[faceEdges[faceVertexIndex]] = faceVertices[faceVertexIndex];
						}
						// Each refinement owns six consecutive slots in refinedSurfaceFaces. An
						// existing slot is overwritten, and otherwise the facet is appended.
						int refineElementIndex = 6 * state.OuterIndex;
						for (int l_idx = 0; l_idx < facets.GetLength(0); l_idx += 1) {
							List<int> facet = new ();
							for (
								int m_idx = 0;
								m_idx < facets.GetLength(1);
								m_idx++
							) {
								facet.Add(orderedFaceVertices[facets[l_idx, m_idx]]);
							}
							if (refineElementIndex + l_idx >= refinedSurfaceFaces.Count) {
								refinedSurfaceFaces.Add(facet);
							} else {
								refinedSurfaceFaces[refineElementIndex + l_idx] = facet;
							}
						}
						// These six ids are the positions that this refinement's facets take in
						// refinedSurfaceElements, which is coreEls followed by
						// refinedSurfaceFaces. Refinement k, facet l sits at coreEls.Count + 6k +
						// l.
						refinedSurfaceNodesPerFace.Add(Enumerable.Range(coreEls.Count + 6 * state.OuterIndex, 6).ToList());
						refinedSurfaceNodes.Add(orderedFaceVertices.ToList());

						// For element values 0 to 7 the three branches toggle one bit: positions
						// 0/1 flip by 4, 2/3 by 2 and 4/5 by 1. For example, value 5 becomes 1, 7
						// or 4 respectively.
						if (edgeIndexInCoreElement == 0 || edgeIndexInCoreElement == 1) {
							coreAndRefinedNodeIds[state.Faces.Count + state.OuterIndex] = coreNodeIds[j_idx] < 4 ? coreNodeIds[j_idx] + 4 : coreNodeIds[j_idx] - 4;
						} else if (edgeIndexInCoreElement == 2 || edgeIndexInCoreElement == 3) {
							if (coreNodeIds[j_idx] == 0 || coreNodeIds[j_idx] == 1 || coreNodeIds[j_idx] == 4 || coreNodeIds[j_idx] == 5) {
								coreAndRefinedNodeIds[state.Faces.Count + state.OuterIndex] = coreNodeIds[j_idx] + 2;
							} else {
								coreAndRefinedNodeIds[state.Faces.Count + state.OuterIndex] = coreNodeIds[j_idx] - 2;
							}
						} else if (edgeIndexInCoreElement == 4 || edgeIndexInCoreElement == 5) {
							if (coreNodeIds[j_idx] == 0 || coreNodeIds[j_idx] == 2 || coreNodeIds[j_idx] == 4 || coreNodeIds[j_idx] == 6) {
								coreAndRefinedNodeIds[state.Faces.Count + state.OuterIndex] = coreNodeIds[j_idx] + 1;
							} else {
								coreAndRefinedNodeIds[state.Faces.Count + state.OuterIndex] = coreNodeIds[j_idx] - 1;
							}
						}
						state.OuterIndex++;
						// Stops at the first element holding this edge, so each initial edge
						// yields at most one refinement.
						break;
					}
				}
			}

			// Core entries come first and refinement entries follow, so a refinement's index in
			// both lists is its core count plus its match number.
			List<List<int>> refinedCoreElements = new(state.Faces);
			List<List<int>> refinedSurfaceElements = new(coreEls);
			refinedCoreElements.AddRange(refinedSurfaceNodesPerFace);
			refinedSurfaceElements.AddRange(refinedSurfaceFaces);

			List<List<int>> surfaceElementKeys = refinedSurfaceElements.Select(new Func<List<int>, List<int>>(DelegateCache.Instance.FaceKey)).ToList();
			List<int> deciderProjectEdge = new List<int>();
			state.UniqueFaces = new List<List<int>>();
			state.FaceKeys = new List<int>();
			Dictionary<string, int> surfaceElementMap = new();

			state.OuterIndex = 0;
			while (state.OuterIndex < surfaceElementKeys.Count) {
				// The key list is joined with a resource separator into a string, so two facets
				// with equal keys share one dictionary entry.
				string sec_id = string.Join(pa.StringResources.GetText91(), surfaceElementKeys[state.OuterIndex]);
				if (!surfaceElementMap.ContainsKey(sec_id)) {
					// The stored value is the running length of deciderProjectEdge, which grows by
					// four per unique facet. Dividing by four below therefore yields the unique
					// facet index: the second unique facet stores 4, which maps to 1.
					surfaceElementMap.Add(sec_id, deciderProjectEdge.Count);
					// Every facet must hold at least four ids, or the indexing below fails.
					state.UniqueFaces.Add(refinedSurfaceElements[state.OuterIndex]);
					deciderProjectEdge.Add(refinedSurfaceElements[state.OuterIndex][0]);
					deciderProjectEdge.Add(refinedSurfaceElements[state.OuterIndex][1]);
					deciderProjectEdge.Add(refinedSurfaceElements[state.OuterIndex][2]);
					deciderProjectEdge.Add(refinedSurfaceElements[state.OuterIndex][3]);
				}
				// FaceKeys gets one entry per facet in refinedSurfaceElements, duplicates
				// included, each pointing at its first occurrence in UniqueFaces.
				state.FaceKeys.Add(surfaceElementMap[sec_id] / 4);
				state.OuterIndex++;
			}
			int numNewElements = refinedSurfaceFaces.Count;
			int num_refined_surface_nodes = 6;
			// Flattens all element id lists in order and maps each id through UniqueFaceOf, giving
			// one run of six values per element.
			List<int> postRefinementElementsToNodes = refinedCoreElements
				.SelectMany(new Func<List<int>, IEnumerable<int>>(DelegateCache.Instance.Items))
				.ToList()
				.Select(new Func<int, int>(state.UniqueFaceOf))
				.ToList();
			List<List<int>> node_projections = new();

			state.OuterIndex = 0;
			// numNewElements / 6 equals the number of refinements, so each element, core and new,
			// gets its six mapped values. This relies on every core entry also holding six ids.
			while (state.OuterIndex < state.Faces.Count + numNewElements / num_refined_surface_nodes) {
				List<int> currentElement = new List<int>();
				state.InnerIndex = 0;
				while (state.InnerIndex < num_refined_surface_nodes) {
					currentElement.Add(postRefinementElementsToNodes[state.OuterIndex * num_refined_surface_nodes + state.InnerIndex]);
					state.InnerIndex++;
				}
				node_projections.Add(currentElement);
				state.OuterIndex++;
			}

			int num_refined_including_initial_core_nodes = state.Faces.Count + refinedSourceFaces.Count;
			int num_new_refined_nodes = refinedSourceFaces.Count;
			int num_refined_core_nodes = state.Faces.Count;
			int num_refined = num_refined_including_initial_core_nodes;
			// Index layout is core elements first, then refinements. The refinement tail starts at
			// zero and is filled by the loop below.
			state.Depths = new int[num_refined_including_initial_core_nodes];
			state.Heights = new int[num_refined_including_initial_core_nodes];
			state.Rotations = new int[num_refined_including_initial_core_nodes];
			Array.Copy(coreNodeTypes.ToArray(), 0, state.Depths, 0, state.Faces.Count);
			Array.Copy(state.CoreHeights.ToArray(), 0, state.Heights, 0, state.Faces.Count);
			Array.Copy(coreRotations.ToArray(), 0, state.Rotations, 0, state.Faces.Count);
			// One flag per refinement; the loop below ends once every flag is 1.
			int[] numNewRefinedNodesPerNode = new int[num_refined_including_initial_core_nodes - state.Faces.Count];
			state.Visited = new int[num_refined_including_initial_core_nodes];
			Array.Fill(numNewRefinedNodesPerNode, 0);
			Array.Fill(state.Visited, 0);

			// Each pass picks the first refinement index that NotAssigned keeps, and shifts it by
			// the core count to address the full arrays.
			while (numNewRefinedNodesPerNode.Sum() != num_refined_including_initial_core_nodes - state.Faces.Count) {
				StepContext context = new StepContext();
				context.State = state;
				List<int> indexAndValues = numNewRefinedNodesPerNode
					.Select(new Func<int, int, Pair<int, int>>(DelegateCache.Instance.ToPair))
					.Where(new Func<Pair<int, int>, bool>(DelegateCache.Instance.NotAssigned))
					.Select(new Func<Pair<int, int>, int>(DelegateCache.Instance.PairIndex))
					.ToList();
				state.OuterIndex = indexAndValues[0] + state.Faces.Count;
				// context.Current is the core element the refinement was matched to. Its type
				// selects the group lists in faces, and its height is taken as the current group.
				context.Current = edgeRefinementCoreElementIndex[state.OuterIndex - state.Faces.Count];
				int coreType = coreNodeTypes[context.Current];
				context.CurrentGroup = state.CoreHeights[context.Current];

				// The edge position is in 0 to 5, so exactly one of the six branches below runs
				// per pass.
				if (edgeRefinements[state.OuterIndex - state.Faces.Count] == 0) {
					List<int> new_edge_refinement_to_node = new List<int>();
					state.LeafIndex = 0;
					// Refinements of elements at or beyond the current depth are collected before
					// the neighbour loop rewrites depths, and are deepened afterwards.
					while (state.LeafIndex < state.Faces.Count) {
						if (state.Depths[state.LeafIndex] >= state.Depths[context.Current]) {
							List<int> edgeRefinementNodes = facesRefined[state.LeafIndex]
								.Select(new Func<int, int>(state.ToElement))
								.ToList()
								.Where(new Func<int, bool>(state.WasAssigned))
								.ToList();
							new_edge_refinement_to_node.AddRange(edgeRefinementNodes);
						}
						state.LeafIndex++;
					}
					// Every refinement of a listed neighbour with the same edge position is marked
					// done and copies that neighbour's depth, height and rotation unchanged.
					foreach (int neighbour in faces[coreType]
						.Where(new Func<List<int>, bool>(DelegateCache.Instance.AnyGroup))
						.SelectMany(new Func<List<int>, IEnumerable<int>>(DelegateCache.Instance.Items))
						.ToList()) {
						int depth = state.Depths[neighbour];
						int height = state.Heights[neighbour];
						int rotation = state.Rotations[neighbour];
						foreach (int refinedNode in facesRefined[neighbour].Select(new Func<int, int>(state.ToElement)).ToList()) {
							if (edgeRefinements[refinedNode - state.Faces.Count] == edgeRefinements[state.OuterIndex - state.Faces.Count]) {
								numNewRefinedNodesPerNode[refinedNode - state.Faces.Count] = 1;
								state.Visited[refinedNode] = 1;
								state.Depths[refinedNode] = depth;
								state.Heights[refinedNode] = height;
								state.Rotations[refinedNode] = rotation;
							}
						}
					}
					// Selected from depths after the neighbour copies above, so freshly assigned
					// refinements can be picked up and deepened as well.
					List<int> matchingNodes = state.Depths
						.Select(new Func<int, int, Pair<int, int>>(DelegateCache.Instance.ToPair))
						.Where(new Func<Pair<int, int>, bool>(context.AtDepthOrDeeper))
						.Select(new Func<Pair<int, int>, int>(DelegateCache.Instance.PairIndex))
						.ToList();
					matchingNodes.ForEach(new Action<int>(state.Deepen));
					new_edge_refinement_to_node.ForEach(new Action<int>(state.Deepen));
				}
				if (edgeRefinements[state.OuterIndex - state.Faces.Count] == 1) {
					List<int> movedNodes = new List<int>();
					state.LeafIndex = 0;
					while (state.LeafIndex < state.Faces.Count) {
						// Uses a strict comparison, unlike position 0, and matched refinements are
						// placed one level below their neighbour.
						if (state.Depths[state.LeafIndex] > state.Depths[context.Current]) {
							List<int> edgeRefinementNodes = facesRefined[state.LeafIndex]
								.Select(new Func<int, int>(state.ToElement))
								.ToList()
								.Where(new Func<int, bool>(state.WasAssigned))
								.ToList();
							movedNodes.AddRange(edgeRefinementNodes);
						}
						state.LeafIndex++;
					}
					foreach (int neighbour in faces[coreType]
						.Where(new Func<List<int>, bool>(DelegateCache.Instance.AnyGroup))
						.SelectMany(new Func<List<int>, IEnumerable<int>>(DelegateCache.Instance.Items))
						.ToList()) {
						int depth = state.Depths[neighbour];
						int height = state.Heights[neighbour];
						int rotation = state.Rotations[neighbour];
						foreach (int refinedNode in facesRefined[neighbour].Select(new Func<int, int>(state.ToElement)).ToList()) {
							if (edgeRefinements[refinedNode - state.Faces.Count] == edgeRefinements[state.OuterIndex - state.Faces.Count]) {
								numNewRefinedNodesPerNode[refinedNode - state.Faces.Count] = 1;
								state.Visited[refinedNode] = 1;
								state.Depths[refinedNode] = depth + 1;
								state.Heights[refinedNode] = height;
								state.Rotations[refinedNode] = rotation;
							}
						}
					}
					List<int> matchingNodes = state.Depths
						.Select(new Func<int, int, Pair<int, int>>(DelegateCache.Instance.ToPair))
						.Where(new Func<Pair<int, int>, bool>(context.Deeper))
						.Select(new Func<Pair<int, int>, int>(DelegateCache.Instance.PairIndex))
						.ToList();
					matchingNodes.ForEach(new Action<int>(state.Deepen));
					movedNodes.ForEach(new Action<int>(state.Deepen));
				} else if (edgeRefinements[state.OuterIndex - state.Faces.Count] == 2) {
					// Only listed elements that InLaterGroup keeps are shifted. Their assigned
					// refinements are gathered first so that both can be raised one height
					// afterwards.
					List<int> movedNodes = faces[coreType]
						.Where(new Func<List<int>, bool>(DelegateCache.Instance.AnyGroup))
						.SelectMany(new Func<List<int>, IEnumerable<int>>(DelegateCache.Instance.Items))
						.ToList()
						.Where(new Func<int, bool>(context.InLaterGroup))
						.ToList();
					List<int> numberReorder = new List<int>();
					foreach (int item in movedNodes) {
						List<int> projected = facesRefined[item].Select(new Func<int, int>(state.ToElement)).ToList();
						List<int> matching = projected.Where(new Func<int, bool>(state.WasAssigned)).ToList();
						numberReorder.AddRange(matching);
					}
					// Neighbours come only from the current group, and matched refinements sit one
					// height above their neighbour.
					foreach (int neighbour in faces[coreType][context.CurrentGroup].ToList()) {
						int depth = state.Depths[neighbour];
						int height = state.Heights[neighbour];
						int rotation = state.Rotations[neighbour];
						foreach (int refinedNode in facesRefined[neighbour].Select(new Func<int, int>(state.ToElement)).ToList()) {
							if (edgeRefinements[refinedNode - state.Faces.Count] == edgeRefinements[state.OuterIndex - state.Faces.Count]) {
								numNewRefinedNodesPerNode[refinedNode - state.Faces.Count] = 1;
								state.Visited[refinedNode] = 1;
								state.Depths[refinedNode] = depth;
								state.Rotations[refinedNode] = rotation;
								state.Heights[refinedNode] = height + 1;
							}
						}
					}
					foreach (int item in movedNodes) {
						state.Heights[item]++;
					}
					foreach (int item in numberReorder) {
						state.Heights[item]++;
					}
				} else if (edgeRefinements[state.OuterIndex - state.Faces.Count] == 3) {
					// Same as position 2, except that InGroupOrLater also shifts the current group
					// and matched refinements keep their neighbour's height.
					List<int> movedNodes = faces[coreType]
						.Where(new Func<List<int>, bool>(DelegateCache.Instance.AnyGroup))
						.SelectMany(new Func<List<int>, IEnumerable<int>>(DelegateCache.Instance.Items))
						.ToList()
						.Where(new Func<int, bool>(context.InGroupOrLater))
						.ToList();
					List<int> numberReorder = new List<int>();
					foreach (int item in movedNodes) {
						List<int> projected = facesRefined[item].Select(new Func<int, int>(state.ToElement)).ToList();
						List<int> matching = projected.Where(new Func<int, bool>(state.WasAssigned)).ToList();
						numberReorder.AddRange(matching);
					}
					foreach (int neighbour in faces[coreType][context.CurrentGroup].ToList()) {
						int depth = state.Depths[neighbour];
						int height = state.Heights[neighbour];
						int rotation = state.Rotations[neighbour];
						foreach (int refinedNode in facesRefined[neighbour].Select(new Func<int, int>(state.ToElement)).ToList()) {
							if (edgeRefinements[refinedNode - state.Faces.Count] == edgeRefinements[state.OuterIndex - state.Faces.Count]) {
								numNewRefinedNodesPerNode[refinedNode - state.Faces.Count] = 1;
								state.Visited[refinedNode] = 1;
								state.Depths[refinedNode] = depth;
								state.Rotations[refinedNode] = rotation;
								state.Heights[refinedNode] = height;
							}
						}
					}
					foreach (int item in movedNodes) {
						state.Heights[item]++;
					}
					foreach (int item in numberReorder) {
						state.Heights[item]++;
					}
				}
				// Only the refinement itself is assigned, copying its element with rotation raised
				// by one; no other element moves.
				if (edgeRefinements[state.OuterIndex - state.Faces.Count] == 4) {
					int depth = state.Depths[context.Current];
					int height = state.Heights[context.Current];
					int rotation = state.Rotations[context.Current];
					numNewRefinedNodesPerNode[state.OuterIndex - state.Faces.Count] = 1;
					state.Visited[state.OuterIndex] = 1;
					state.Depths[state.OuterIndex] = depth;
					state.Heights[state.OuterIndex] = height;
					state.Rotations[state.OuterIndex] = rotation + 1;
				} else if (edgeRefinements[state.OuterIndex - state.Faces.Count] == 5) {
					int depth = state.Depths[context.Current];
					int height = state.Heights[context.Current];
					int rotation = state.Rotations[context.Current];
					// Members of the current group, and their assigned refinements, are passed to
					// MoveLater after the refinement takes its element's values.
					List<int> depthToBreadthProjectNodeIds = faces[coreType][context.CurrentGroup].ToList();
					List<int> numberReorder = new List<int>();
					foreach (int item in depthToBreadthProjectNodeIds) {
						List<int> projected = facesRefined[item].Select(new Func<int, int>(state.ToElement)).ToList();
						List<int> matching = projected.Where(new Func<int, bool>(state.WasAssigned)).ToList();
						numberReorder.AddRange(matching);
					}
					numNewRefinedNodesPerNode[state.OuterIndex - state.Faces.Count] = 1;
					state.Visited[state.OuterIndex] = 1;
					state.Depths[state.OuterIndex] = depth;
					state.Heights[state.OuterIndex] = height;
					state.Rotations[state.OuterIndex] = rotation;
					depthToBreadthProjectNodeIds.ForEach(new Action<int>(state.MoveLater));
					numberReorder.ForEach(new Action<int>(state.MoveLater));
				}
			}

			List<int> refinedVertexIds = refinedSurfaceNodes.SelectMany(new Func<List<int>, IEnumerable<int>>(DelegateCache.Instance.Items)).ToList();
			// Each refined vertex id is resolved to a point through AnchorPoint; refined points
			// follow the core points in allPoints.
			List<g4.Point3d> refinedPoints = refinedVertexIds.Select(new Func<int, g4.Point3d>(state.AnchorPoint)).ToList();
			List<g4.Point3d> allPoints = new List<g4.Point3d>(corePoints);
			allPoints.AddRange(refinedPoints);
			// With this identity order each block of eight is copied in place. allPoints.Count
			// must be a multiple of eight, or sourceIndex runs past the end.
			int[] vertexOrder = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
			List<g4.Point3d> orderedPoints = new List<g4.Point3d>(new g4.Point3d[allPoints.Count]);
			// face_refine is the same list object as attributes.Visibility, so the input's list
			// grows by these ids as well.
			face_refine.AddRange(refinedVertexIds);
			List<int> orderedVisibility = new List<int>(new int[face_refine.Count]);
			int verticesPerHex = 8;
			state.OuterIndex = 0;
			while (state.OuterIndex < allPoints.Count) {
				state.InnerIndex = 0;
				while (state.InnerIndex < verticesPerHex) {
					int sourceIndex = state.OuterIndex + vertexOrder[state.InnerIndex];
					int targetIndex = state.OuterIndex + state.InnerIndex;
					orderedPoints[targetIndex] = allPoints[sourceIndex];
					orderedVisibility[targetIndex] = face_refine[sourceIndex];
					state.InnerIndex++;
				}
				state.OuterIndex = state.OuterIndex + verticesPerHex;
			}

			int maxDepth = state.Depths.Max();
			int maxHeight = state.Heights.Max();
			// Buckets are sized from the global maximum depth and height. A depth with fewer
			// heights keeps empty lists at its upper heights.
			List<List<List<int>>> buckets = new List<List<List<int>>>();
			state.OuterIndex = 0;
			while (state.OuterIndex <= maxDepth) {
				buckets.Add(new List<List<int>>());
				state.InnerIndex = 0;
				while (state.InnerIndex <= maxHeight) {
					buckets[state.OuterIndex].Add(new List<int>());
					state.InnerIndex++;
				}
				state.OuterIndex++;
			}
			state.OuterIndex = 0;
			while (state.OuterIndex <= maxDepth) {
				// The predicates used here belong to state, which holds the loop counters. A depth
				// with no elements still makes one pass, with height 0.
				List<int> depthNodes = state.Depths
					.Select(new Func<int, int, Pair<int, int>>(DelegateCache.Instance.ToPair))
					.Where(new Func<Pair<int, int>, bool>(state.AtCurrentDepth))
					.Select(new Func<Pair<int, int>, int>(DelegateCache.Instance.PairIndex))
					.ToList();
				int depthMaxHeight = depthNodes.Count <= 0 ? 0 : depthNodes.Select(new Func<int, int>(state.HeightOf)).Max();
				state.InnerIndex = 0;
				while (state.InnerIndex <= depthMaxHeight) {
					List<int> heightNodes = depthNodes.Where(new Func<int, bool>(state.AtCurrentHeight)).ToList();
					int maxRotation = heightNodes.Count <= 0 ? 0 : heightNodes.Select(new Func<int, int>(state.RotationOf)).Max();
					state.LeafIndex = 0;
					// Appending one rotation value at a time orders each bucket by rotation
					// ascending, with ties kept in index order.
					while (state.LeafIndex <= maxRotation) {
						List<int> rotationNodes = heightNodes.Where(new Func<int, bool>(state.AtCurrentRotation)).ToList();
						buckets[state.OuterIndex][state.InnerIndex].AddRange(rotationNodes);
						state.LeafIndex++;
					}
					state.InnerIndex++;
				}
				state.OuterIndex++;
			}
			// groups is a copy made by CopyGroups, so the reordering below works on it rather than
			// on buckets.
			List<List<List<int>>> groups = buckets.Select(new Func<List<List<int>>, List<List<int>>>(DelegateCache.Instance.CopyGroups)).ToList();

			if (sortByQuality) {
				List<double> groupScores = new List<double>();
				double scoreSum = 0d;
				double scoreMean = 0d;
				List<List<int>> orders = new List<List<int>>();
				List<List<int>> ranks = new List<List<int>>();
				state.OuterIndex = 0;
				while (state.OuterIndex < groups.Count) {
					groupScores = new List<double>();
					// Only the first groupCount positions of a depth are scored, one mean per
					// group.
					int groupCount = groups[state.OuterIndex].Count(new Func<List<int>, bool>(DelegateCache.Instance.NotEmpty));
					state.InnerIndex = 0;
					while (state.InnerIndex < groupCount) {
						scoreSum = 0d;
						scoreMean = 0d;
						state.LeafIndex = 0;
						while (state.LeafIndex < groups[state.OuterIndex][state.InnerIndex].Count) {
							int nodeIndex = groups[state.OuterIndex][state.InnerIndex][state.LeafIndex];
							// The element's six mapped values are resolved through UniqueFace and
							// Scores, and all resulting scores are averaged.
							double average = node_projections[nodeIndex]
								.Select(new Func<int, List<int>>(state.UniqueFace))
								.ToList()
								.SelectMany(new Func<List<int>, IEnumerable<double>>(state.Scores))
								.Average();
							scoreSum += average;
							state.LeafIndex++;
						}
						scoreMean = scoreSum / groups[state.OuterIndex][state.InnerIndex].Count;
						groupScores.Add(scoreMean);
						state.InnerIndex++;
					}
					// OrderBy is stable, so groups with equal means keep their original relative
					// order.
					List<int> order = groupScores
						.Select(new Func<double, int, Pair<double, int>>(DelegateCache.Instance.ToPair))
						.OrderBy(new Func<Pair<double, int>, double>(DelegateCache.Instance.PairValue))
						.Select(new Func<Pair<double, int>, int>(DelegateCache.Instance.PairIndex))
						.ToList();
					orders.Add(order);
					state.OuterIndex++;
				}
				foreach (List<int> sortedOrder in orders) {
					// Each rank list is a copy of its order list only so that it has the right
					// length; its values are overwritten below.
					List<int> rank = new List<int>(sortedOrder);
					ranks.Add(rank);
				}
				state.OuterIndex = 0;
				while (state.OuterIndex < groups.Count) {
					int count = groups[state.OuterIndex].Count(new Func<List<int>, bool>(DelegateCache.Instance.NotEmpty));
					state.InnerIndex = 0;
					while (state.InnerIndex < count) {
						// Inverts the order. For means [0.7, 0.2, 0.5] the order is [1, 2, 0] and
						// the ranks are [2, 0, 1], so the group scored 0.7 goes to position 2.
						ranks[state.OuterIndex][orders[state.OuterIndex][state.InnerIndex]] = state.InnerIndex;
						state.InnerIndex++;
					}
					state.OuterIndex++;
				}
				List<List<List<int>>> groupsCopy = groups.Select(new Func<List<List<int>>, List<List<int>>>(DelegateCache.Instance.CopyGroups)).ToList();
				state.OuterIndex = 0;
				while (state.OuterIndex < groupsCopy.Count) {
					int count = groupsCopy[state.OuterIndex].Count(new Func<List<int>, bool>(DelegateCache.Instance.NotEmpty));
					state.InnerIndex = 0;
					while (state.InnerIndex < count) {
						int target = ranks[state.OuterIndex][state.InnerIndex];
						// Reads from groupsCopy so that a write cannot clobber a group that is
						// still to be moved.
						groups[state.OuterIndex][target] = new List<int>(groupsCopy[state.OuterIndex][state.InnerIndex]);
						state.InnerIndex++;
					}
					state.OuterIndex++;
				}
				// Old heights are kept so each remap reads pre-sort values. With ranks [2, 0, 1],
				// an element at height 0 of that depth moves to height 2.
				int[] previousHeights = state.Heights.Clone() as int[];
				state.OuterIndex = 0;
				while (state.OuterIndex < state.Heights.Length) {
					// Heights of core and new elements alike are remapped into the new group
					// positions, so that height still indexes its group. A group past the ranked
					// leading positions was not moved, so its elements keep their height.
					if (previousHeights[state.OuterIndex] < ranks[state.Depths[state.OuterIndex]].Count) {
						state.Heights[state.OuterIndex] = ranks[state.Depths[state.OuterIndex]][previousHeights[state.OuterIndex]];
					}
					state.OuterIndex++;
				}
			}

			state.OuterIndex = 0;
			while (state.OuterIndex < groups.Count) {
				state.InnerIndex = 0;
				while (state.InnerIndex < groups[state.OuterIndex].Count) {
					if (groups[state.OuterIndex][state.InnerIndex].Count > 0) {
						List<int> group = groups[state.OuterIndex][state.InnerIndex];
						// The group's first element decides the reversal. The list is reversed in
						// place, which also changes groups, and only for the values 2, 3, 6 and 7.
						int coreElOrientation = coreAndRefinedNodeIds[groups[state.OuterIndex][state.InnerIndex][0]];
						if (coreElOrientation == 2 || coreElOrientation == 3 || coreElOrientation == 6 || coreElOrientation == 7) {
							group.Reverse();
						}
					}
					state.InnerIndex++;
				}
				state.OuterIndex++;
			}

			// Results are stored on the passed attributes and topology, and these are what is
			// returned.
			attributes.MaterialGroupRefs = groups;
			topology.TagMarks = coreAndRefinedNodeIds;
			topology.TargetPoints = orderedPoints;
			topology.Selection = orderedVisibility;
			// PrimaryCount is the core element count, SecondaryCount the refinement count, and
			// TertiaryCount their sum.
			topology.PrimaryCount = num_refined_core_nodes;
			topology.SecondaryCount = num_new_refined_nodes;
			topology.TertiaryCount = num_refined;
			// Depth, height and rotation per element, core first, go to Uvs, UvMarks and Materials
			// respectively.
			attributes.Uvs = state.Depths;
			attributes.UvMarks = state.Heights;
			attributes.Materials = state.Rotations;
			topology.SelectionBuffer = edgeRefinementCoreElementIndex;
			topology.TriangleBuffer = facesRefined;
			return (attributes, topology);
		}
	}
}
