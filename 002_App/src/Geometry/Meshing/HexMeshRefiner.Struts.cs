/*
 * Builds strut polylines and their per-strut sizes from a cell mesh in which each cell owns eight
 * consecutive corner entries. Material groups are flattened into one element order that every
 * later list follows. Each cell's corners are permuted by its rotation tag, its slot-0-to-slot-6
 * diagonal becomes a strut, and struts that meet end to start form chains. Diameters and densities
 * come from solid volume for primary cells and from quad area for flat cells, and the chains give
 * each strut its end offsets; offset mode 4 then moves strut ends using an eight-strut star of
 * neighbour directions, rebuilt by reflection or copying at boundaries. Downward struts are
 * reversed, regrouped per chain by orderMode, rejoined into paths and offset into outlines, whose
 * per-point and per-segment groups are written to the topology. One StrutScope index and one
 * cursor are reused by nearly every loop, and the chain walks rely on the chains covering the
 * ordered struts in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry.Meshing
{
    public static partial class HexMeshRefiner
    {
        /// <summary>
        /// Turns the cells' corner lists into strut paths. It reorders corners by rotation tag,
        /// sizes each strut from its fill factor, and can shift strut ends along neighbour
        /// directions. It then flips and regroups struts by inclination and joins them into outline
        /// polylines. Per-path sizes, densities and optional values are stored back on the
        /// topology, and the same topology instance is returned. The level and option parameters
        /// are not read here.
        /// </summary>
        public static MeshModel.MeshTopology Refine(MeshModel.MeshAttributes attributes, MeshModel.MeshTopology topology, int level, bool option, double minDiameter, double? maxDiameter, List<double> fillFactors, List<double> weights, List<double> valuesA, List<double> valuesB, List<double> valuesC, List<double> valuesD, int orderMode, int offsetMode, double angleLimit)
        {
            // The same StrutScope is the loop counter of almost every loop here and, at the very
            // end, the position that SectionsOf and Advance move through scope.Sections; both
            // methods read Index, so its value when they run decides where each outline's slice
            // starts.
            StrutScope scope = new StrutScope();
            // Flat cells look up their fill factor, weight and values A–D through this list at
            // position element − primaryCount, so it needs an entry for every flat cell that
            // appears in order.
            List<int> selectionBuffer = topology.SelectionBuffer;
            // These flags and weights are fixed, so only the offsetMode branch and orderMode
            // change the geometry. With useCosineScaling false the cosines list is computed but
            // never used to divide extensions.
            bool useDiameterExtension = true;
            bool useCosineScaling = false;
            // With normalizeEdges true, every edge vector below is made unit length first, so the
            // weights and extensions act as distances in model units rather than as fractions of
            // an edge.
            bool normalizeEdges = true;
            // With normalizeBisectors true, the bisector and turn vectors are unit length too, so
            // an interior outline point moves exactly bisectorWeight along the bisector plus
            // offsetWeight × extension along the turn direction.
            bool normalizeBisectors = true;
            // Interior outline points move 0.4 along the unit bisector in both offset modes,
            // independent of any strut's diameter.
            double bisectorWeight = 0.4;
            // Scales the extension along the turn direction in offset mode 1; an extension of 2.75
            // gives a push of 0.65 × 2.75 ≈ 1.79.
            double offsetWeight = 0.65;
            // A path's first point is pulled back along its first edge by half the extension; an
            // extension of 3 moves it 1.5 before the original start.
            double startWeight = 0.5;
            // A path's last point is pushed forward along its last edge by half the extension,
            // matching startWeight at the other end.
            double endWeight = 0.5;
            // scope.Index is a field on the StrutScope instance because scope.Advance is handed out as a delegate
            // further down. The loop counter is reset to 0 before every loop that reuses it.
            scope.Index = 0;
            // i and cursor are shared counters: i drives inner loops, and cursor walks positions
            // in the ordered strut lists across chains, across paths in offset mode 1, and across
            // sections at the end; each use resets it first.
            int i = 0;
            int cursor = 0;
            // Three nesting levels; only the innermost lists hold element numbers, and their
            // concatenation in list order becomes order.
            List<List<List<int>>> groups = attributes.MaterialGroupRefs;
            // One rotation tag per element number, read as a row of the permutation table and
            // later as an index into signsU and signsV, so every tag reaching those reads lies in
            // 0..7.
            int[] tags = topology.TagMarks;
            // Corner points of element e sit at 8e..8e+7, and selection holds the node id of each
            // entry at the same position.
            List<g4.Point3d> targetPoints = topology.TargetPoints;
            List<int> selection = topology.Selection;
            // Indexed by node id; the shared node of a rebuilt neighbour strut is placed at the
            // anchor point of that id rather than at a cell corner.
            List<g4.Point3d> anchorPoints = topology.AnchorPoints;
            // Per-element values compared only for flat neighbours when a boundary fan is
            // completed by copying; uvs is compared across four neighbours, uvMarks across two.
            int[] uvs = attributes.Uvs;
            int[] uvMarks = attributes.UvMarks;
            // Elements below primaryCount are sized as solids and those from primaryCount up to
            // tertiaryCount as flat quads; diameters and densities get entries only for element
            // numbers below tertiaryCount, so every element in order has to be below it.
            int primaryCount = topology.PrimaryCount;
            int tertiaryCount = topology.TertiaryCount;

            // Flattens the nested material groups into one element order. Every later "ordered"
            // list follows this order, and chain detection needs consecutive struts to share
            // endpoints in it.
            List<int> order = new List<int>();
            scope.Index = 0;
            while (scope.Index < groups.Count)
            {
                i = 0;
                while (i < groups[scope.Index].Count)
                {
                    cursor = 0;
                    while (cursor < groups[scope.Index][i].Count)
                    {
                        // Entries are appended as they come, with no check for repeats, so an
                        // element listed twice gets two positions in order and later two struts.
                        order.Add(groups[scope.Index][i][cursor]);
                        cursor++;
                    }
                    i++;
                }
                scope.Index++;
            }

            // rotations is indexed by position in order, not by element number: rotations[k] is
            // the tag of order[k].
            List<int> rotations = new List<int>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                rotations.Add(tags[order[scope.Index]]);
                scope.Index++;
            }

            // Row r gives, for slot i, which raw corner of a cell with rotation tag r goes into
            // slot i. Tags outside 0..7 fail here with an index error. Row 0 is the identity, and
            // each row maps 0..7 one-to-one.
            int[][] permutations = new int[][] { new int[] { 0, 1, 2, 3, 4, 5, 6, 7 }, new int[] { 7, 6, 5, 4, 3, 2, 1, 0 }, new int[] { 5, 4, 7, 6, 1, 0, 3, 2 }, new int[] { 2, 3, 0, 1, 6, 7, 4, 5 }, new int[] { 4, 5, 6, 7, 0, 1, 2, 3 }, new int[] { 3, 2, 1, 0, 7, 6, 5, 4 }, new int[] { 1, 0, 3, 2, 5, 4, 7, 6 }, new int[] { 6, 7, 4, 5, 2, 3, 0, 1 } };
            // Both lists are pre-sized to targetPoints.Count so they can be written by index.
            // Elements missing from order keep default points and ids.
            List<int> cornerIds = new List<int>(new int[targetPoints.Count]);
            // Every block of eight still gets an axis below, since axisCount counts blocks of
            // corners rather than elements in order.
            List<g4.Point3d> corners = new List<g4.Point3d>(new g4.Point3d[targetPoints.Count]);
            // Eight corner entries per cell; the same stride later turns an element number into
            // its first corner position.
            int stride = 8;
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                // The element number places the write in that element's own block, so the corner
                // layout stays keyed by element number even though the loop runs in order.
                int element = order[scope.Index];
                // Row chosen by this element's tag; tag 0 leaves the corners in their raw order.
                int[] permutation = permutations[rotations[scope.Index]];
                i = 0;
                while (i < stride)
                {
                    // Each element owns 8 consecutive corner entries. For example, element 3 with
                    // tag 1 reads raw corner 24+7 into slot 24.
                    int source = (element * 8) + permutation[i];
                    int target = (element * 8) + i;
                    // Point and id move together, so a slot's id always names the node at that
                    // slot's point.
                    corners[target] = targetPoints[source];
                    cornerIds[target] = selection[source];
                    i++;
                }
                scope.Index++;
            }

            List<MeshModel.Segment> axes = new List<MeshModel.Segment>();
            // Any remainder of corners.Count not divisible by 8 is dropped, so a partial trailing
            // cell gets no axis.
            int axisCount = corners.Count / stride;
            List<List<int>> axisIds = new List<List<int>>();
            scope.Index = 0;
            while (scope.Index < axisCount)
            {
                // The loop index doubles as element number here, so axes and axisIds are keyed by
                // element number, not by position in order.
                int first = scope.Index * stride;
                g4.Point3d start = corners[first];
                // The strut runs along the cell diagonal from slot 0 to slot 6. The ids of those
                // two corners are later used to find neighbours that share an end.
                g4.Point3d end = corners[first + 6];
                // Slots 0 and 6 are read after the permutation, so the tag decides which pair of
                // raw corners the strut joins.
                axes.Add(new MeshModel.Segment(start, end));
                // The two ids are kept in start, end order; the neighbour search in offset mode 4
                // reports 0 or 1 as the slot where a shared id was found.
                List<int> ids = new List<int>();
                ids.Add(cornerIds[first]);
                ids.Add(cornerIds[first + 6]);
                axisIds.Add(ids);
                scope.Index++;
            }

            // orderedAxes[k] is the axis of order[k]; from here on most lists are keyed by this
            // position, and order maps a position back to its element.
            List<MeshModel.Segment> orderedAxes = new List<MeshModel.Segment>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                orderedAxes.Add(axes[order[scope.Index]]);
                scope.Index++;
            }
            // Parallel to orderedAxes, giving the start and end node ids of each ordered strut for
            // the neighbour search in offset mode 4.
            List<List<int>> orderedAxisIds = new List<List<int>>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                orderedAxisIds.Add(axisIds[order[scope.Index]]);
                scope.Index++;
            }

            // Two consecutive struts join into one chain only when one's end lies within 0.1 of
            // the next one's start. Struts must therefore already be consecutive and head-to-tail
            // in order, or each one becomes its own two-point chain.
            double joinTolerance = 0.1;
            // Every chain has at least two points, and a chain of n points stands for n − 1
            // consecutive ordered struts; the offset and regrouping walks rely on this.
            List<MeshModel.Polyline> chains = new List<MeshModel.Polyline>();
            List<g4.Point3d> chainPoints = new List<g4.Point3d>();
            scope.Index = 0;
            while (scope.Index < orderedAxes.Count)
            {
                MeshModel.Segment link = orderedAxes[scope.Index];
                // The first strut of the list, or the first one after a chain was closed,
                // contributes both of its endpoints.
                if (chainPoints.Count == 0)
                {
                    chainPoints.Add(link.Start);
                    chainPoints.Add(link.End);
                }
                else
                {
                    g4.Point3d last = chainPoints[chainPoints.Count - 1];
                    // Example: a chain ending at (0, 0, 1) and a strut starting at (0, 0, 1.05)
                    // are 0.05 apart, so only the strut's end is appended and the chain grows by
                    // one point.
                    if (last.DistanceTo(link.Start) < joinTolerance)
                    {
                        chainPoints.Add(link.End);
                    }
                    else
                    {
                        // A gap closes the current chain and starts a new one from this strut. The
                        // last open chain is flushed after the loop.
                        chains.Add(new MeshModel.Polyline(chainPoints));
                        chainPoints = new List<g4.Point3d>() { link.Start, link.End };
                    }
                }
                scope.Index++;
            }
            // An empty orderedAxes leaves chains empty; otherwise the sum of Count − 1 over all
            // chains equals orderedAxes.Count.
            if (chainPoints.Count > 0)
            {
                chains.Add(new MeshModel.Polyline(chainPoints));
            }

            // volumes, diameters and densities are filled by element number from 0 up to
            // tertiaryCount − 1, primary cells first and flat cells after them.
            List<double> volumes = new List<double>();
            List<double> diameters = new List<double>();
            List<double> densities = new List<double>();
            MeshModel.Segment segment;
            scope.Index = 0;
            // Primary cells, indices below primaryCount, are treated as solids. Volume is the sum
            // of six tetrahedra over slots 0–6, so slot 7 is never read. Diameter comes from a
            // cylinder along the axis holding fillFactor times the volume. For example, volume 8,
            // fill 0.2 and axis length 2 give d = 2·sqrt(1.6/(π·2)) ≈ 1.01.
            while (scope.Index < primaryCount)
            {
                int first = scope.Index * stride;
                g4.Point3d p0 = corners[first];
                g4.Point3d p1 = corners[first + 1];
                g4.Point3d p2 = corners[first + 2];
                g4.Point3d p3 = corners[first + 3];
                g4.Point3d p4 = corners[first + 4];
                g4.Point3d p5 = corners[first + 5];
                g4.Point3d p6 = corners[first + 6];
                // Six tetrahedra, all sharing p4. For a unit cube numbered with 0–3 anticlockwise
                // on the lower face, 4–7 directly above them and 6 opposite 0, each has volume 1/6
                // and the sum is 1.
                List<g4.Point3d[]> tetrahedra = new List<g4.Point3d[]>();
                tetrahedra.Add(new g4.Point3d[] { p0, p1, p2, p4 });
                tetrahedra.Add(new g4.Point3d[] { p1, p2, p6, p4 });
                tetrahedra.Add(new g4.Point3d[] { p0, p2, p3, p4 });
                tetrahedra.Add(new g4.Point3d[] { p2, p3, p6, p4 });
                tetrahedra.Add(new g4.Point3d[] { p0, p3, p5, p4 });
                tetrahedra.Add(new g4.Point3d[] { p3, p6, p5, p4 });
                double volume = 0d;
                foreach (g4.Point3d[] tet in tetrahedra)
                {
                    // Each tetrahedron's volume is an absolute value, so one with reversed corner
                    // order still adds positively.
                    double tetVolume = TetrahedronVolume(tet[0], tet[1], tet[2], tet[3]);
                    volume += tetVolume;
                }
                volumes.Add(volume);
                // Primary cells read fillFactors directly by element number, unlike flat cells.
                double fillVolume = fillFactors[scope.Index] * volume;
                // axes is keyed by element number and holds the unshifted diagonal, so the length
                // here is the raw slot-0-to-slot-6 distance.
                segment = axes[scope.Index];
                // A zero-length axis divides by zero here and yields infinity or NaN. NaN is not
                // caught by the clamps below, because comparisons with NaN are false.
                double diameter = 2d * Math.Sqrt(fillVolume / (Math.PI * segment.Length));
                // Clamping happens before density, so density reflects the clamped diameter and
                // can differ from the fill factor.
                if (diameter < minDiameter)
                {
                    diameter = minDiameter;
                }
                if (maxDiameter.HasValue && diameter > maxDiameter.Value)
                {
                    diameter = maxDiameter.Value;
                }
                diameters.Add(diameter);
                // Cross-section area of the clamped diameter, π(d/2)²; d = 1 gives about 0.785.
                double section = Math.PI * Math.Pow(diameter / 2d, 2d);
                segment = axes[scope.Index];
                // Density is the cylinder volume divided by the cell volume. It equals fillFactor
                // when no clamp applied.
                double density = section * segment.Length / volume;
                // Example: fill 0.2 with no clamp gives density 0.2; if minDiameter raises d from
                // 1.01 to 1.2, density grows by (1.2/1.01)² to about 0.28.
                densities.Add(density);
                scope.Index++;
            }
            // The flat loop starts where the primary loop stopped, so volumes, diameters and
            // densities keep one entry per element number; if tertiaryCount is not above
            // primaryCount no flat cell is sized.
            scope.Index = primaryCount;
            // Cells from primaryCount up to tertiaryCount are treated as flat. Their 8 slots
            // collapse to at least 4 distinct points forming a quad, and the "volume" stored is
            // that quad's area from two triangles. Fewer than 4 distinct points throws on the
            // distinct index.
            while (scope.Index < tertiaryCount)
            {
                int first = scope.Index * stride;
                // The eight permuted corners of this flat cell, copied so repeated points can be
                // removed.
                g4.Point3d[] cell = new g4.Point3d[8];
                i = 0;
                while (i < 8)
                {
                    cell[i] = corners[first + i];
                    i++;
                }
                // Only the first four distinct points are used, as a quad split along its
                // distinct[0]–distinct[2] diagonal; any further distinct points are ignored.
                List<g4.Point3d> distinct = cell.Distinct<g4.Point3d>().ToList<g4.Point3d>();
                double areaA = TriangleArea(distinct[0], distinct[1], distinct[2]);
                double areaB = TriangleArea(distinct[0], distinct[2], distinct[3]);
                // Example: a unit square whose distinct points come in perimeter order splits into
                // two triangles of 0.5, giving an area of 1.
                double area = areaA + areaB;
                volumes.Add(area);
                // Fill for these cells is looked up indirectly. selectionBuffer maps a flat cell's
                // position, counted from primaryCount, to an index into fillFactors.
                double fill = fillFactors[selectionBuffer[scope.Index - primaryCount]];
                // Thickness scales with sqrt(fill)·area, and the constant is the same shapeFactor
                // defined below. Density inverts the relation, so without clamping it returns fill
                // exactly: (d·L/(k·area))² = fill.
                double thickness = 2d * Math.Sqrt(2d) / Math.Sqrt(Math.Sqrt(3d) * Math.PI) * Math.Sqrt(fill) * area;
                segment = axes[scope.Index];
                // Example: fill 0.25, area 2 and the constant ≈ 1.2125 give thickness ≈ 1.2125;
                // dividing by an axis length of 2 gives diameter ≈ 0.606, so longer diagonals get
                // thinner struts for the same quad.
                double diameter = thickness / segment.Length;
                if (diameter < minDiameter)
                {
                    diameter = minDiameter;
                }
                if (maxDiameter.HasValue && diameter > maxDiameter.Value)
                {
                    diameter = maxDiameter.Value;
                }
                diameters.Add(diameter);
                double shapeFactor = 2d * Math.Sqrt(2d) / Math.Sqrt(Math.Sqrt(3d) * Math.PI);
                segment = axes[scope.Index];
                // Continuing the example: (0.606 × 2 / (1.2125 × 2))² = 0.25, the fill factor
                // again, because no clamp applied.
                double density = Math.Pow(diameter * segment.Length / (shapeFactor * area), 2d);
                densities.Add(density);
                scope.Index++;
            }

            // Diameters by position in order, used here only for the end offsets; the list is
            // rebuilt after regrouping.
            List<double> orderedDiameters = new List<double>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                orderedDiameters.Add(diameters[order[scope.Index]]);
                scope.Index++;
            }

            // Per strut, [0] is the start offset and [1] the end offset, both 4 minus a diameter.
            // Interior joints use the mean diameter of the two struts meeting there. For example,
            // diameters 1 and 1.5 give 4 − 1.25 = 2.75 at their shared joint.
            cursor = 0;
            // One start/end pair per ordered strut, filled chain by chain, and read only by the
            // end shifts of offset mode 4.
            double[,] offsets = new double[orderedAxes.Count, 2];
            scope.Index = 0;
            // Example: a three-strut chain with diameters 1, 2 and 1 gets offsets (3, 2.5), (2.5,
            // 2.5) and (2.5, 3).
            while (scope.Index < chains.Count)
            {
                // Chains and orderedAxes share one cursor, so the chains must partition
                // orderedAxes in sequence. The else branch assumes at least 2 segments: it reads
                // cursor+1 for the first joint and writes a final end for the last strut.
                int segmentCount = chains[scope.Index].Count - 1;
                // A lone strut has no neighbour in its chain, so both ends use its own diameter; d
                // = 1.2 gives 2.8 at each end.
                if (segmentCount == 1)
                {
                    offsets[cursor, 0] = 4d - orderedDiameters[cursor];
                    offsets[cursor, 1] = 4d - orderedDiameters[cursor];
                    cursor++;
                }
                else
                {
                    offsets[cursor, 0] = 4d - orderedDiameters[cursor];
                    // The end of the first strut is the joint it shares with the next strut of the
                    // chain.
                    offsets[cursor, 1] = 4d - ((orderedDiameters[cursor] + orderedDiameters[cursor + 1]) / 2d);
                    cursor++;
                    i = 1;
                    // Runs for the struts strictly between the first and last of the chain; a
                    // two-strut chain skips it and a three-strut chain runs it once.
                    while (i < segmentCount - 1)
                    {
                        offsets[cursor, 0] = 4d - ((orderedDiameters[cursor - 1] + orderedDiameters[cursor]) / 2d);
                        offsets[cursor, 1] = 4d - ((orderedDiameters[cursor] + orderedDiameters[cursor + 1]) / 2d);
                        cursor++;
                        i++;
                    }
                    // The last strut's start is its joint with the strut before it; its end is the
                    // chain's free end.
                    offsets[cursor, 0] = 4d - ((orderedDiameters[cursor - 1] + orderedDiameters[cursor]) / 2d);
                    offsets[cursor, 1] = 4d - orderedDiameters[cursor];
                    cursor++;
                }
                scope.Index++;
            }

            // orderedRotations holds the same values as the earlier rotations list, both being
            // tags in element order.
            List<int> orderedRotations = new List<int>();
            // Keyed by position in order, parallel to orderedAxes and orderedAxisIds, and read for
            // both the strut itself and its neighbours.
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                orderedRotations.Add(tags[order[scope.Index]]);
                scope.Index++;
            }

            // Mode 4 moves each strut's start and end along a direction built from the struts
            // sharing that endpoint. The sign pair per tag decides which way along the U and V
            // sums the end moves.
            if (offsetMode == 4)
            {
                // One shifted strut per ordered strut, in the same order; it replaces orderedAxes
                // after the loop.
                List<MeshModel.Segment> shiftedAxes = new List<MeshModel.Segment>();
                List<g4.Vector3d> directions = new List<g4.Vector3d>();
                // Every tag in order already passed the permutation table, so each strut hits
                // exactly one of the eight branches below and all four signs are set afresh.
                double startSignU = 0d;
                double startSignV = 0d;
                double endSignU = 0d;
                double endSignV = 0d;
                // signsU and signsV are indexed by a neighbour's rotation tag. They weight each
                // neighbour's unit direction so that the sum cancels for a symmetric star of 8.
                List<double> signsU = new List<double>() { -1d, 1d, -1d, 1d, -1d, 1d, -1d, 1d };
                // Each neighbour's unit direction is added to sumU with signsU of its own tag and
                // to sumV with signsV of its own tag; the pairing rules for rebuilt fans below are
                // chosen against these two tables.
                List<double> signsV = new List<double>() { -1d, 1d, 1d, -1d, 1d, -1d, -1d, 1d };
                scope.Index = 0;
                while (scope.Index < orderedAxes.Count)
                {
                    // The matcher carries this strut's two endpoint ids. Its selectors pair each
                    // other strut's index with the slot where that id matched, and the Where
                    // filters keep only real matches.
                    EndMatcher matcher = new EndMatcher();
                    // In every branch the end signs are the negatives of the start signs, so a
                    // strut's two ends move in opposite senses along the same sums; even tags
                    // start with U sign +1 and odd tags with −1.
                    if (orderedRotations[scope.Index] == 0) { startSignU = 1d; endSignU = -1d; startSignV = 1d; endSignV = -1d; }
                    else if (orderedRotations[scope.Index] == 1) { startSignU = -1d; endSignU = 1d; startSignV = -1d; endSignV = 1d; }
                    else if (orderedRotations[scope.Index] == 2) { startSignU = 1d; endSignU = -1d; startSignV = -1d; endSignV = 1d; }
                    else if (orderedRotations[scope.Index] == 3) { startSignU = -1d; endSignU = 1d; startSignV = 1d; endSignV = -1d; }
                    else if (orderedRotations[scope.Index] == 4) { startSignU = 1d; endSignU = -1d; startSignV = -1d; endSignV = 1d; }
                    else if (orderedRotations[scope.Index] == 5) { startSignU = -1d; endSignU = 1d; startSignV = 1d; endSignV = -1d; }
                    else if (orderedRotations[scope.Index] == 6) { startSignU = 1d; endSignU = -1d; startSignV = 1d; endSignV = -1d; }
                    else if (orderedRotations[scope.Index] == 7) { startSignU = -1d; endSignU = 1d; startSignV = -1d; endSignV = 1d; }
                    // The strut's own ids are searched in every strut, itself included, so it
                    // appears among its own matches, at slot 0 for its start and, when its two ids
                    // differ, at slot 1 for its end.
                    matcher.StartId = orderedAxisIds[scope.Index][0];
                    matcher.EndId = orderedAxisIds[scope.Index][1];
                    // The index overload of Select passes each strut's position with its id list,
                    // and Matched keeps only pairs whose slot was found. Each ??= stores a
                    // delegate on first use and reuses it on every later strut.
                    List<App.Offsetting.SlotMatch<int, int>> startMatches = orderedAxisIds.Select(new Func<List<int>, int, App.Offsetting.SlotMatch<int, int>>(matcher.MatchStart)).Where(DelegateCache.MatchedDelegate ??= DelegateCache.Instance.Matched).ToList();
                    // Positions in orderedAxes of every strut touching this start node.
                    List<int> startNeighbours = startMatches.Select(DelegateCache.StrutIndexDelegate ??= DelegateCache.Instance.StrutIndex).ToList();
                    // For each of those struts, 0 if the node is its start and 1 if it is its end.
                    List<int> startCorners = startMatches.Select(DelegateCache.MatchSlotDelegate ??= DelegateCache.Instance.MatchSlot).ToList();
                    List<App.Offsetting.SlotMatch<int, int>> endMatches = orderedAxisIds.Select(new Func<List<int>, int, App.Offsetting.SlotMatch<int, int>>(matcher.MatchEnd)).Where(DelegateCache.MatchedDelegate ??= DelegateCache.Instance.Matched).ToList();
                    List<int> endNeighbours = endMatches.Select(DelegateCache.StrutIndexDelegate ??= DelegateCache.Instance.StrutIndex).ToList();
                    List<int> endCorners = endMatches.Select(DelegateCache.MatchSlotDelegate ??= DelegateCache.Instance.MatchSlot).ToList();
                    List<int> startElements = new List<int>();
                    List<int> startPrimary = new List<int>();
                    List<int> startSecondary = new List<int>();
                    i = 0;
                    while (i < startNeighbours.Count)
                    {
                        // Neighbour indices point into the ordered lists. They are mapped back
                        // through order so primary or flat cells can be told apart by element
                        // number.
                        startElements.Add(order[startNeighbours[i]]);
                        i++;
                    }
                    List<int> endElements = new List<int>();
                    List<int> endPrimary = new List<int>();
                    List<int> endSecondary = new List<int>();
                    i = 0;
                    while (i < endNeighbours.Count)
                    {
                        endElements.Add(order[endNeighbours[i]]);
                        i++;
                    }
                    i = 0;
                    while (i < startElements.Count)
                    {
                        // startPrimary and startSecondary store positions within startNeighbours,
                        // not element numbers, so startPrimary[0] indexes startNeighbours and
                        // startCorners directly.
                        if (startElements[i] < primaryCount) { startPrimary.Add(i); } else { startSecondary.Add(i); }
                        i++;
                    }
                    i = 0;
                    while (i < endElements.Count)
                    {
                        if (endElements[i] < primaryCount) { endPrimary.Add(i); } else { endSecondary.Add(i); }
                        i++;
                    }
                    // directions, shifted, sumU and sumV are reset per strut, so nothing carries
                    // over from the previous strut.
                    directions = new List<g4.Vector3d>();
                    MeshModel.Segment shifted = default(MeshModel.Segment);
                    g4.Vector3d sumU = default(g4.Vector3d);
                    g4.Vector3d sumV = default(g4.Vector3d);
                    // These tables list, per rotation tag, the slots of the lower face and two
                    // side faces. Only the first three slots of each are used, as plane-defining
                    // points for reflection.
                    int[][] lowerFaces = new int[][] { new int[] { 0, 1, 2, 3 }, new int[] { 4, 5, 6, 7 }, new int[] { 4, 5, 6, 7 }, new int[] { 0, 1, 2, 3 }, new int[] { 0, 1, 2, 3 }, new int[] { 4, 5, 6, 7 }, new int[] { 4, 5, 6, 7 }, new int[] { 0, 1, 2, 3 } };
                    // Like lowerFaces, both tables pick one of two rows by tag; sideFacesB gives
                    // the plane of the first reflection and sideFacesA the plane used by the
                    // second.
                    int[][] sideFacesA = new int[][] { new int[] { 1, 2, 5, 6 }, new int[] { 0, 3, 4, 7 }, new int[] { 0, 3, 4, 7 }, new int[] { 1, 2, 5, 6 }, new int[] { 1, 2, 5, 6 }, new int[] { 0, 3, 4, 7 }, new int[] { 0, 3, 4, 7 }, new int[] { 1, 2, 5, 6 } };
                    int[][] sideFacesB = new int[][] { new int[] { 2, 3, 6, 7 }, new int[] { 0, 1, 4, 5 }, new int[] { 0, 1, 4, 5 }, new int[] { 2, 3, 6, 7 }, new int[] { 2, 3, 6, 7 }, new int[] { 0, 1, 4, 5 }, new int[] { 0, 1, 4, 5 }, new int[] { 2, 3, 6, 7 } };
                    // fan and fanRotations are built for the start node and rebuilt for the end
                    // node, each strut paired with the tag that chooses its signs.
                    List<MeshModel.Segment> fan = new List<MeshModel.Segment>();
                    List<int> fanRotations = new List<int>();

                    // With exactly 8 neighbours the real star is used as is. Fewer neighbours
                    // means a boundary node, and the missing struts are reconstructed below by
                    // mirroring.
                    if (startElements.Count == 8)
                    {
                        // A full star of eight neighbours is used as found, with each neighbour's
                        // own tag.
                        fan = new List<MeshModel.Segment>();
                        fanRotations = new List<int>();
                        i = 0;
                        while (i < startElements.Count)
                        {
                            fan.Add(orderedAxes[startNeighbours[i]]);
                            fanRotations.Add(orderedRotations[startNeighbours[i]]);
                            i++;
                        }
                    }
                    else
                    {
                        // This partial fan survives only when neither completion below applies;
                        // its count is then not 8, so the start is left where it is.
                        fan = new List<MeshModel.Segment>();
                        fanRotations = new List<int>();
                        i = 0;
                        while (i < startElements.Count)
                        {
                            fan.Add(orderedAxes[startNeighbours[i]]);
                            fanRotations.Add(orderedRotations[startNeighbours[i]]);
                            i++;
                        }
                        // Boundary next to a primary cell: one neighbour strut is reflected
                        // through three planes in turn, the side B face, then a side face, then a
                        // lower face. This doubles the fan each time, 1→2→4→8. Each reflection
                        // flips the tag by ±1, then ±2, then ±4 so signsU and signsV stay
                        // consistent with the mirrored copy.
                        if (startPrimary.Count != 0)
                        {
                            // Only the first primary neighbour seeds the reflections; the other
                            // real neighbours are not part of the rebuilt fan.
                            i = startPrimary[0];
                            // cornerSlots lists, per start neighbour, whether the shared node is
                            // its start (0) or end (1); the seed's entry chooses corner 4 or
                            // corner 2.
                            List<int> cornerSlots = startCorners.Select(DelegateCache.SameSlotDelegate ??= DelegateCache.Instance.SameSlot).ToList();
                            // cornerSlots values are used as indices into {4, 2}, so they must be
                            // 0 or 1.
                            List<int> cornerOffsets = new List<int>() { 4, 2 };
                            List<MeshModel.Segment> forward = new List<MeshModel.Segment>();
                            List<MeshModel.Segment> mirrored = new List<MeshModel.Segment>();
                            List<int> forwardRotations = new List<int>();
                            List<int> mirroredRotations = new List<int>();
                            List<List<g4.Point3d>> planes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> sidePlanes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> mirroredSidePlanes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> basePlanes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> mirroredBasePlanes = new List<List<g4.Point3d>>();
                            List<g4.Point3d> points = new List<g4.Point3d>();
                            List<g4.Point3d> forwardPoints = new List<g4.Point3d>();
                            List<g4.Point3d> mirroredPoints = new List<g4.Point3d>();
                            // First corner position of the seed cell, found through its element
                            // number, since corners is keyed by element.
                            int baseIndex = order[startNeighbours[i]] * stride;
                            forwardRotations.Add(orderedRotations[startNeighbours[i]]);
                            // First three corners of the seed's side B face, chosen by its tag,
                            // defining the plane of the first reflection.
                            int planeA = sideFacesB[orderedRotations[startNeighbours[i]]][0];
                            int planeB = sideFacesB[orderedRotations[startNeighbours[i]]][1];
                            int planeC = sideFacesB[orderedRotations[startNeighbours[i]]][2];
                            // The seed strut is rebuilt between the shared node and corner 4 of
                            // the seed cell when the node is its start, or corner 2 when it is its
                            // end, rather than taken from its stored axis.
                            forwardPoints.Add(corners[baseIndex + cornerOffsets[cornerSlots[i]]]);
                            // First reflection of the far point, through the seed cell's side B
                            // plane.
                            g4.Point3d mirroredPoint = Mirror(corners[baseIndex + cornerOffsets[cornerSlots[i]]], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            mirroredPoints.Add(mirroredPoint);
                            List<g4.Point3d> face = new List<g4.Point3d>();
                            face.Add(corners[baseIndex + sideFacesA[orderedRotations[startNeighbours[i]]][0]]);
                            face.Add(corners[baseIndex + sideFacesA[orderedRotations[startNeighbours[i]]][1]]);
                            face.Add(corners[baseIndex + sideFacesA[orderedRotations[startNeighbours[i]]][2]]);
                            // The seed's side A plane, kept as the next mirror plane for the
                            // unreflected strut.
                            sidePlanes.Add(face);
                            face = new List<g4.Point3d>();
                            g4.Point3d reflected = Mirror(sidePlanes[0][0], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(sidePlanes[0][1], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(sidePlanes[0][2], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            // The side A plane reflected through side B becomes the next mirror
                            // plane of the reflected strut, so each copy is mirrored in its own
                            // frame.
                            mirroredSidePlanes.Add(face);
                            face = new List<g4.Point3d>();
                            face.Add(corners[baseIndex + lowerFaces[orderedRotations[startNeighbours[i]]][0]]);
                            face.Add(corners[baseIndex + lowerFaces[orderedRotations[startNeighbours[i]]][1]]);
                            face.Add(corners[baseIndex + lowerFaces[orderedRotations[startNeighbours[i]]][2]]);
                            // Lower face of the seed, the plane of the third reflection; its
                            // mirrored copy below serves the reflected strut.
                            basePlanes.Add(face);
                            face = new List<g4.Point3d>();
                            reflected = Mirror(basePlanes[0][0], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(basePlanes[0][1], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(basePlanes[0][2], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            mirroredBasePlanes.Add(face);
                            // Even tags gain 1 and odd tags lose 1, which flips the lowest bit of
                            // the tag; tag 3 becomes 2.
                            if ((forwardRotations[0] % 2) == 0) { mirroredRotations.Add(forwardRotations[0] + 1); } else { mirroredRotations.Add(forwardRotations[0] - 1); }
                            MeshModel.Segment link = default(MeshModel.Segment);
                            // The tag decides which end of the rebuilt strut is the shared anchor.
                            // Tags 1, 2, 5 and 6 start at the anchor, matching the direction
                            // convention of the real struts so signs add correctly.
                            if ((forwardRotations[0] == 1) || (forwardRotations[0] == 2) || (forwardRotations[0] == 5) || (forwardRotations[0] == 6)) { link.Start = anchorPoints[matcher.StartId]; link.End = forwardPoints[0]; } else { link.Start = forwardPoints[0]; link.End = anchorPoints[matcher.StartId]; }
                            forward.Add(link);
                            // The reflected strut uses the same orientation rule with its new tag,
                            // so it may point toward or away from the shared node independently of
                            // the seed.
                            if ((mirroredRotations[0] == 1) || (mirroredRotations[0] == 2) || (mirroredRotations[0] == 5) || (mirroredRotations[0] == 6)) { link.Start = anchorPoints[matcher.StartId]; link.End = mirroredPoints[0]; } else { link.Start = mirroredPoints[0]; link.End = anchorPoints[matcher.StartId]; }
                            mirrored.Add(link);
                            // The first doubling gives 2 struts. previousPlanes holds each strut's
                            // next mirror plane, so planes and points must stay index-aligned with
                            // fan.
                            fan = new List<MeshModel.Segment>(forward);
                            fan.AddRange(mirrored);
                            fanRotations = new List<int>(forwardRotations);
                            fanRotations.AddRange(mirroredRotations);
                            planes = new List<List<g4.Point3d>>(sidePlanes);
                            planes.AddRange(mirroredSidePlanes);
                            List<List<g4.Point3d>> allBasePlanes = new List<List<g4.Point3d>>(basePlanes);
                            allBasePlanes.AddRange(mirroredBasePlanes);
                            points = new List<g4.Point3d>(forwardPoints);
                            points.AddRange(mirroredPoints);
                            // The previous* lists freeze the two-strut state, with fan, planes,
                            // lower planes, points and tags all at matching positions, before the
                            // second doubling rebuilds them.
                            List<MeshModel.Segment> previousFan = new List<MeshModel.Segment>(fan);
                            List<List<g4.Point3d>> previousPlanes = new List<List<g4.Point3d>>(planes);
                            List<List<g4.Point3d>> previousBasePlanes = new List<List<g4.Point3d>>(allBasePlanes);
                            sidePlanes = new List<List<g4.Point3d>>();
                            mirroredSidePlanes = new List<List<g4.Point3d>>();
                            List<g4.Point3d> previousPoints = new List<g4.Point3d>(points);
                            forwardPoints = new List<g4.Point3d>();
                            mirroredPoints = new List<g4.Point3d>();
                            List<int> previousRotations = new List<int>(fanRotations);
                            forwardRotations = new List<int>();
                            mirroredRotations = new List<int>();
                            forward = new List<MeshModel.Segment>();
                            mirrored = new List<MeshModel.Segment>();
                            // Second doubling: each of the two struts is reflected through its own
                            // side plane, and the lower planes follow, the reflected copy's lower
                            // plane mirrored through that same side plane.
                            i = 0;
                            while (i < previousFan.Count)
                            {
                                forwardRotations.Add(previousRotations[i]);
                                forwardPoints.Add(previousPoints[i]);
                                // Only the far point is reflected; the shared node stays at the
                                // anchor point of the start id.
                                g4.Point3d reflectedPoint = Mirror(previousPoints[i], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                mirroredPoints.Add(reflectedPoint);
                                List<g4.Point3d> side = new List<g4.Point3d>();
                                side.Add(previousBasePlanes[i][0]);
                                side.Add(previousBasePlanes[i][1]);
                                side.Add(previousBasePlanes[i][2]);
                                // sidePlanes is reused here to hold lower planes, which become the
                                // mirror planes of the final doubling.
                                sidePlanes.Add(side);
                                side = new List<g4.Point3d>();
                                g4.Point3d reflectedCorner = Mirror(previousBasePlanes[i][0], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                side.Add(reflectedCorner);
                                reflectedCorner = Mirror(previousBasePlanes[i][1], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                side.Add(reflectedCorner);
                                reflectedCorner = Mirror(previousBasePlanes[i][2], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                side.Add(reflectedCorner);
                                mirroredSidePlanes.Add(side);
                                // Tags 0, 1, 4 and 5 gain 2 and the others lose 2, flipping the
                                // second bit; continuing the example, 3 and 2 give 1 and 0.
                                if ((forwardRotations[i] == 0) || (forwardRotations[i] == 1) || (forwardRotations[i] == 4) || (forwardRotations[i] == 5)) { mirroredRotations.Add(forwardRotations[i] + 2); } else { mirroredRotations.Add(forwardRotations[i] - 2); }
                                MeshModel.Segment step = default(MeshModel.Segment);
                                if ((forwardRotations[i] == 1) || (forwardRotations[i] == 2) || (forwardRotations[i] == 5) || (forwardRotations[i] == 6)) { step.Start = anchorPoints[matcher.StartId]; step.End = forwardPoints[i]; } else { step.Start = forwardPoints[i]; step.End = anchorPoints[matcher.StartId]; }
                                forward.Add(step);
                                if ((mirroredRotations[i] == 1) || (mirroredRotations[i] == 2) || (mirroredRotations[i] == 5) || (mirroredRotations[i] == 6)) { step.Start = anchorPoints[matcher.StartId]; step.End = mirroredPoints[i]; } else { step.Start = mirroredPoints[i]; step.End = anchorPoints[matcher.StartId]; }
                                mirrored.Add(step);
                                i++;
                            }
                            // Four struts now, with tags 3, 2, 1, 0 for a seed tag of 3.
                            fan = new List<MeshModel.Segment>(forward);
                            fan.AddRange(mirrored);
                            fanRotations = new List<int>(forwardRotations);
                            fanRotations.AddRange(mirroredRotations);
                            planes = new List<List<g4.Point3d>>(sidePlanes);
                            planes.AddRange(mirroredSidePlanes);
                            points = new List<g4.Point3d>(forwardPoints);
                            points.AddRange(mirroredPoints);
                            previousPlanes = new List<List<g4.Point3d>>(planes);
                            previousPoints = new List<g4.Point3d>(points);
                            forwardPoints = new List<g4.Point3d>();
                            mirroredPoints = new List<g4.Point3d>();
                            previousRotations = new List<int>(fanRotations);
                            forwardRotations = new List<int>();
                            mirroredRotations = new List<int>();
                            forward = new List<MeshModel.Segment>();
                            mirrored = new List<MeshModel.Segment>();
                            i = 0;
                            // The final doubling gives 8 struts, which is what the fan.Count == 8
                            // check below requires. A different count leaves this end unshifted.
                            while (i < previousRotations.Count)
                            {
                                // Final doubling, through each strut's lower plane.
                                forwardRotations.Add(previousRotations[i]);
                                forwardPoints.Add(previousPoints[i]);
                                g4.Point3d reflectedPoint = Mirror(previousPoints[i], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                mirroredPoints.Add(reflectedPoint);
                                // Tags 0–3 gain 4 and 4–7 lose 4, flipping the third bit; a seed
                                // of 3 yields tags 3, 2, 1, 0, 7, 6, 5, 4, so each tag appears
                                // exactly once.
                                if ((forwardRotations[i] == 0) || (forwardRotations[i] == 1) || (forwardRotations[i] == 2) || (forwardRotations[i] == 3)) { mirroredRotations.Add(forwardRotations[i] + 4); } else { mirroredRotations.Add(forwardRotations[i] - 4); }
                                MeshModel.Segment step = default(MeshModel.Segment);
                                if ((forwardRotations[i] == 1) || (forwardRotations[i] == 2) || (forwardRotations[i] == 5) || (forwardRotations[i] == 6)) { step.Start = anchorPoints[matcher.StartId]; step.End = forwardPoints[i]; } else { step.Start = forwardPoints[i]; step.End = anchorPoints[matcher.StartId]; }
                                forward.Add(step);
                                if ((mirroredRotations[i] == 1) || (mirroredRotations[i] == 2) || (mirroredRotations[i] == 5) || (mirroredRotations[i] == 6)) { step.Start = anchorPoints[matcher.StartId]; step.End = mirroredPoints[i]; } else { step.Start = mirroredPoints[i]; step.End = anchorPoints[matcher.StartId]; }
                                mirrored.Add(step);
                                i++;
                            }
                            // The rebuilt star replaces the real neighbours entirely, although
                            // their count still sets the divisor of the shift.
                            fanRotations = new List<int>(forwardRotations);
                            fanRotations.AddRange(mirroredRotations);
                            fan = new List<MeshModel.Segment>(forward);
                            fan.AddRange(mirrored);
                        }
                        else
                        {
                            // originals and copies get one entry per flat neighbour each, so four
                            // neighbours give a fan of eight.
                            List<MeshModel.Segment> originals = new List<MeshModel.Segment>();
                            List<MeshModel.Segment> copies = new List<MeshModel.Segment>();
                            List<int> originalRotations = new List<int>();
                            List<int> pairedRotations = new List<int>();
                            // Boundary with only flat neighbours: exactly 4 are needed to reach 8
                            // by one duplication. Any other count leaves the fan short and the end
                            // unshifted.
                            if (startSecondary.Count == 4)
                            {
                                // When all 4 neighbours share one uv value the copies keep their
                                // direction and take tag ±4. Otherwise uvMarks choose a reversed
                                // copy with tag ±2 or ±1. The pairing must match how signsU and
                                // signsV treat those tags so the opposite copy cancels or adds as
                                // intended.
                                if ((uvs[order[startNeighbours[0]]] == uvs[order[startNeighbours[1]]]) && (uvs[order[startNeighbours[0]]] == uvs[order[startNeighbours[2]]]) && (uvs[order[startNeighbours[0]]] == uvs[order[startNeighbours[3]]]))
                                {
                                    // Reached with no primary neighbour, so the four secondary
                                    // neighbours are all of the start neighbours and this loop
                                    // runs four times.
                                    i = 0;
                                    while (i < startElements.Count)
                                    {
                                        originals.Add(orderedAxes[startNeighbours[i]]);
                                        copies.Add(orderedAxes[startNeighbours[i]]);
                                        originalRotations.Add(orderedRotations[startNeighbours[i]]);
                                        // Copies keep their direction and take the tag 4 away,
                                        // which doubles each neighbour's share of sumU and cancels
                                        // its share of sumV: tag 0 adds −d to both sums, its copy
                                        // tagged 4 adds −d to U and +d to V.
                                        if (originalRotations[i] < 4) { pairedRotations.Add(originalRotations[i] + 4); } else { pairedRotations.Add(originalRotations[i] - 4); }
                                        i++;
                                    }
                                    fan = new List<MeshModel.Segment>(originals);
                                    fan.AddRange(copies);
                                    fanRotations = new List<int>(originalRotations);
                                    fanRotations.AddRange(pairedRotations);
                                }
                                else if (uvMarks[order[startNeighbours[0]]] == uvMarks[order[startNeighbours[1]]])
                                {
                                    // Only the first two neighbours' uvMarks decide between the
                                    // two reversed variants.
                                    i = 0;
                                    while (i < startElements.Count)
                                    {
                                        originals.Add(orderedAxes[startNeighbours[i]]);
                                        MeshModel.Segment source = orderedAxes[startNeighbours[i]];
                                        // Segment is copied by value, so swapping ends on reversed
                                        // leaves the stored axis unchanged.
                                        MeshModel.Segment reversed = orderedAxes[startNeighbours[i]];
                                        // The copy runs from the neighbour's end to its start, so
                                        // its unit direction is the negative of the original's.
                                        reversed.End = source.Start;
                                        reversed.Start = source.End;
                                        copies.Add(reversed);
                                        originalRotations.Add(orderedRotations[startNeighbours[i]]);
                                        // Reversed copies with the second tag bit flipped cancel
                                        // in sumU and double in sumV: tag 0 adds −d to both sums,
                                        // and its reversed copy tagged 2 adds +d to U and −d to V.
                                        if ((originalRotations[i] == 0) || (originalRotations[i] == 1) || (originalRotations[i] == 4) || (originalRotations[i] == 5)) { pairedRotations.Add(originalRotations[i] + 2); } else { pairedRotations.Add(originalRotations[i] - 2); }
                                        i++;
                                    }
                                    fan = new List<MeshModel.Segment>(originals);
                                    fan.AddRange(copies);
                                    fanRotations = new List<int>(originalRotations);
                                    fanRotations.AddRange(pairedRotations);
                                }
                                else
                                {
                                    i = 0;
                                    while (i < startElements.Count)
                                    {
                                        originals.Add(orderedAxes[startNeighbours[i]]);
                                        MeshModel.Segment source = orderedAxes[startNeighbours[i]];
                                        MeshModel.Segment reversed = orderedAxes[startNeighbours[i]];
                                        reversed.End = source.Start;
                                        reversed.Start = source.End;
                                        copies.Add(reversed);
                                        originalRotations.Add(orderedRotations[startNeighbours[i]]);
                                        // Reversed copies with the lowest tag bit flipped double
                                        // both sums: tag 0 adds −d to each, and its reversed copy
                                        // tagged 1 also adds −d to each.
                                        if ((originalRotations[i] == 0) || (originalRotations[i] == 2) || (originalRotations[i] == 4) || (originalRotations[i] == 6)) { pairedRotations.Add(originalRotations[i] + 1); } else { pairedRotations.Add(originalRotations[i] - 1); }
                                        i++;
                                    }
                                    fan = new List<MeshModel.Segment>(originals);
                                    fan.AddRange(copies);
                                    fanRotations = new List<int>(originalRotations);
                                    fanRotations.AddRange(pairedRotations);
                                }
                            }
                        }
                    }
                    // Reached with the real star, a rebuilt star or a partial list; only an
                    // eight-strut fan moves the start.
                    if (fan.Count == 8)
                    {
                        directions = new List<g4.Vector3d>();
                        i = 0;
                        while (i < 8)
                        {
                            segment = fan[i];
                            // The direction is taken from the fan strut as stored, so struts
                            // pointing away from the node and toward it contribute opposite
                            // vectors.
                            g4.Vector3d direction = segment.Direction;
                            // Direction is normalized with a machine-epsilon guard, so a
                            // zero-length neighbour contributes a near-zero vector rather than
                            // NaN.
                            direction.Normalize(2.220446049250313E-16);
                            directions.Add(direction);
                            i++;
                        }
                        sumU = default(g4.Vector3d);
                        sumV = default(g4.Vector3d);
                        i = 0;
                        while (i < 8)
                        {
                            // Each unit direction is added with the U and V signs of its own tag,
                            // so fanRotations must stay aligned with fan.
                            sumU += signsU[fanRotations[i]] * directions[i];
                            sumV += signsV[fanRotations[i]] * directions[i];
                            i++;
                        }
                        // A near-cancelled sum below 1e-10 is zeroed instead of normalized, so a
                        // symmetric star does not move the end.
                        if (sumU.Length < 1E-10) { sumU = new g4.Vector3d(0d, 0d, 0d); } else { sumU.Normalize(2.220446049250313E-16); }
                        // Both sums are now unit or zero, so the start moves by offset /
                        // startElements.Count times a vector of length at most 2. The divisor is
                        // the real neighbour count: a rebuilt star around a node with two real
                        // neighbours and offset 2.75 moves it up to 2.75.
                        if (sumV.Length < 1E-10) { sumV = new g4.Vector3d(0d, 0d, 0d); } else { sumV.Normalize(2.220446049250313E-16); }
                        // The shift is the offset divided by the neighbour count. With 8
                        // neighbours and an offset of 2.75 the end moves 0.34 along the combined
                        // U/V direction.
                        shifted.Start = orderedAxes[scope.Index].Start + ((startSignU * sumU) + (startSignV * sumV)) * offsets[scope.Index, 0] / startElements.Count;
                    }
                    else
                    {
                        // Ends whose fan could not be completed to 8 stay where they are.
                        shifted.Start = orderedAxes[scope.Index].Start;
                    }

                    // The end node repeats the start-side procedure with endNeighbours, endCorners
                    // and the end id; fan and fanRotations are rebuilt from scratch, so nothing
                    // from the start side carries over.
                    if (endElements.Count == 8)
                    {
                        fan = new List<MeshModel.Segment>();
                        fanRotations = new List<int>();
                        i = 0;
                        while (i < endElements.Count)
                        {
                            fan.Add(orderedAxes[endNeighbours[i]]);
                            fanRotations.Add(orderedRotations[endNeighbours[i]]);
                            i++;
                        }
                    }
                    else
                    {
                        fan = new List<MeshModel.Segment>();
                        fanRotations = new List<int>();
                        i = 0;
                        while (i < endElements.Count)
                        {
                            fan.Add(orderedAxes[endNeighbours[i]]);
                            fanRotations.Add(orderedRotations[endNeighbours[i]]);
                            i++;
                        }
                        // A primary end neighbour again seeds three reflections, and the rebuilt
                        // struts meet at the anchor point of the end id.
                        if (endPrimary.Count != 0)
                        {
                            // Position within endNeighbours of the first primary end neighbour, as
                            // on the start side.
                            i = endPrimary[0];
                            List<int> cornerSlots = endCorners.Select(DelegateCache.SameSlotDelegate ??= DelegateCache.Instance.SameSlot).ToList();
                            List<int> cornerOffsets = new List<int>() { 4, 2 };
                            List<MeshModel.Segment> forward = new List<MeshModel.Segment>();
                            List<MeshModel.Segment> mirrored = new List<MeshModel.Segment>();
                            List<int> forwardRotations = new List<int>();
                            List<int> mirroredRotations = new List<int>();
                            List<List<g4.Point3d>> planes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> sidePlanes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> mirroredSidePlanes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> basePlanes = new List<List<g4.Point3d>>();
                            List<List<g4.Point3d>> mirroredBasePlanes = new List<List<g4.Point3d>>();
                            List<g4.Point3d> points = new List<g4.Point3d>();
                            List<g4.Point3d> forwardPoints = new List<g4.Point3d>();
                            List<g4.Point3d> mirroredPoints = new List<g4.Point3d>();
                            // Seed cell's first corner position, keyed by element number.
                            int baseIndex = order[endNeighbours[i]] * stride;
                            forwardRotations.Add(orderedRotations[endNeighbours[i]]);
                            int planeA = sideFacesB[orderedRotations[endNeighbours[i]]][0];
                            int planeB = sideFacesB[orderedRotations[endNeighbours[i]]][1];
                            int planeC = sideFacesB[orderedRotations[endNeighbours[i]]][2];
                            // Corner 4 when the end node is the seed's start, corner 2 when it is
                            // its end.
                            forwardPoints.Add(corners[baseIndex + cornerOffsets[cornerSlots[i]]]);
                            g4.Point3d mirroredPoint = Mirror(corners[baseIndex + cornerOffsets[cornerSlots[i]]], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            mirroredPoints.Add(mirroredPoint);
                            List<g4.Point3d> face = new List<g4.Point3d>();
                            face.Add(corners[baseIndex + sideFacesA[orderedRotations[endNeighbours[i]]][0]]);
                            face.Add(corners[baseIndex + sideFacesA[orderedRotations[endNeighbours[i]]][1]]);
                            face.Add(corners[baseIndex + sideFacesA[orderedRotations[endNeighbours[i]]][2]]);
                            sidePlanes.Add(face);
                            face = new List<g4.Point3d>();
                            g4.Point3d reflected = Mirror(sidePlanes[0][0], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(sidePlanes[0][1], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(sidePlanes[0][2], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            mirroredSidePlanes.Add(face);
                            face = new List<g4.Point3d>();
                            face.Add(corners[baseIndex + lowerFaces[orderedRotations[endNeighbours[i]]][0]]);
                            face.Add(corners[baseIndex + lowerFaces[orderedRotations[endNeighbours[i]]][1]]);
                            face.Add(corners[baseIndex + lowerFaces[orderedRotations[endNeighbours[i]]][2]]);
                            basePlanes.Add(face);
                            face = new List<g4.Point3d>();
                            reflected = Mirror(basePlanes[0][0], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(basePlanes[0][1], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            reflected = Mirror(basePlanes[0][2], corners[baseIndex + planeA], corners[baseIndex + planeB], corners[baseIndex + planeC]);
                            face.Add(reflected);
                            mirroredBasePlanes.Add(face);
                            // Lowest-bit tag flip for the first reflected copy.
                            if ((forwardRotations[0] % 2) == 0) { mirroredRotations.Add(forwardRotations[0] + 1); } else { mirroredRotations.Add(forwardRotations[0] - 1); }
                            MeshModel.Segment link = default(MeshModel.Segment);
                            // Same orientation rule by tag as at the start, with the end node as
                            // the shared point.
                            if ((forwardRotations[0] == 1) || (forwardRotations[0] == 2) || (forwardRotations[0] == 5) || (forwardRotations[0] == 6)) { link.Start = anchorPoints[matcher.EndId]; link.End = forwardPoints[0]; } else { link.Start = forwardPoints[0]; link.End = anchorPoints[matcher.EndId]; }
                            forward.Add(link);
                            if ((mirroredRotations[0] == 1) || (mirroredRotations[0] == 2) || (mirroredRotations[0] == 5) || (mirroredRotations[0] == 6)) { link.Start = anchorPoints[matcher.EndId]; link.End = mirroredPoints[0]; } else { link.Start = mirroredPoints[0]; link.End = anchorPoints[matcher.EndId]; }
                            mirrored.Add(link);
                            fan = new List<MeshModel.Segment>(forward);
                            fan.AddRange(mirrored);
                            fanRotations = new List<int>(forwardRotations);
                            fanRotations.AddRange(mirroredRotations);
                            planes = new List<List<g4.Point3d>>(sidePlanes);
                            planes.AddRange(mirroredSidePlanes);
                            List<List<g4.Point3d>> allBasePlanes = new List<List<g4.Point3d>>(basePlanes);
                            allBasePlanes.AddRange(mirroredBasePlanes);
                            points = new List<g4.Point3d>(forwardPoints);
                            points.AddRange(mirroredPoints);
                            List<MeshModel.Segment> previousFan = new List<MeshModel.Segment>(fan);
                            List<List<g4.Point3d>> previousPlanes = new List<List<g4.Point3d>>(planes);
                            List<List<g4.Point3d>> previousBasePlanes = new List<List<g4.Point3d>>(allBasePlanes);
                            sidePlanes = new List<List<g4.Point3d>>();
                            mirroredSidePlanes = new List<List<g4.Point3d>>();
                            List<g4.Point3d> previousPoints = new List<g4.Point3d>(points);
                            forwardPoints = new List<g4.Point3d>();
                            mirroredPoints = new List<g4.Point3d>();
                            List<int> previousRotations = new List<int>(fanRotations);
                            forwardRotations = new List<int>();
                            mirroredRotations = new List<int>();
                            forward = new List<MeshModel.Segment>();
                            mirrored = new List<MeshModel.Segment>();
                            i = 0;
                            // Second doubling for the end fan, through each copy's side plane.
                            while (i < previousFan.Count)
                            {
                                forwardRotations.Add(previousRotations[i]);
                                forwardPoints.Add(previousPoints[i]);
                                g4.Point3d reflectedPoint = Mirror(previousPoints[i], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                mirroredPoints.Add(reflectedPoint);
                                List<g4.Point3d> side = new List<g4.Point3d>();
                                side.Add(previousBasePlanes[i][0]);
                                side.Add(previousBasePlanes[i][1]);
                                side.Add(previousBasePlanes[i][2]);
                                sidePlanes.Add(side);
                                side = new List<g4.Point3d>();
                                g4.Point3d reflectedCorner = Mirror(previousBasePlanes[i][0], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                side.Add(reflectedCorner);
                                reflectedCorner = Mirror(previousBasePlanes[i][1], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                side.Add(reflectedCorner);
                                reflectedCorner = Mirror(previousBasePlanes[i][2], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                side.Add(reflectedCorner);
                                mirroredSidePlanes.Add(side);
                                // Second-bit tag flip, as on the start side.
                                if ((forwardRotations[i] == 0) || (forwardRotations[i] == 1) || (forwardRotations[i] == 4) || (forwardRotations[i] == 5)) { mirroredRotations.Add(forwardRotations[i] + 2); } else { mirroredRotations.Add(forwardRotations[i] - 2); }
                                MeshModel.Segment step = default(MeshModel.Segment);
                                if ((forwardRotations[i] == 1) || (forwardRotations[i] == 2) || (forwardRotations[i] == 5) || (forwardRotations[i] == 6)) { step.Start = anchorPoints[matcher.EndId]; step.End = forwardPoints[i]; } else { step.Start = forwardPoints[i]; step.End = anchorPoints[matcher.EndId]; }
                                forward.Add(step);
                                if ((mirroredRotations[i] == 1) || (mirroredRotations[i] == 2) || (mirroredRotations[i] == 5) || (mirroredRotations[i] == 6)) { step.Start = anchorPoints[matcher.EndId]; step.End = mirroredPoints[i]; } else { step.Start = mirroredPoints[i]; step.End = anchorPoints[matcher.EndId]; }
                                mirrored.Add(step);
                                i++;
                            }
                            fan = new List<MeshModel.Segment>(forward);
                            fan.AddRange(mirrored);
                            fanRotations = new List<int>(forwardRotations);
                            fanRotations.AddRange(mirroredRotations);
                            planes = new List<List<g4.Point3d>>(sidePlanes);
                            planes.AddRange(mirroredSidePlanes);
                            points = new List<g4.Point3d>(forwardPoints);
                            points.AddRange(mirroredPoints);
                            previousPlanes = new List<List<g4.Point3d>>(planes);
                            previousPoints = new List<g4.Point3d>(points);
                            forwardPoints = new List<g4.Point3d>();
                            mirroredPoints = new List<g4.Point3d>();
                            previousRotations = new List<int>(fanRotations);
                            forwardRotations = new List<int>();
                            mirroredRotations = new List<int>();
                            forward = new List<MeshModel.Segment>();
                            mirrored = new List<MeshModel.Segment>();
                            i = 0;
                            // Third doubling through the lower planes, giving eight struts with
                            // every tag once.
                            while (i < previousRotations.Count)
                            {
                                forwardRotations.Add(previousRotations[i]);
                                forwardPoints.Add(previousPoints[i]);
                                g4.Point3d reflectedPoint = Mirror(previousPoints[i], previousPlanes[i][0], previousPlanes[i][1], previousPlanes[i][2]);
                                mirroredPoints.Add(reflectedPoint);
                                // Third-bit tag flip.
                                if ((forwardRotations[i] == 0) || (forwardRotations[i] == 1) || (forwardRotations[i] == 2) || (forwardRotations[i] == 3)) { mirroredRotations.Add(forwardRotations[i] + 4); } else { mirroredRotations.Add(forwardRotations[i] - 4); }
                                MeshModel.Segment step = default(MeshModel.Segment);
                                if ((forwardRotations[i] == 1) || (forwardRotations[i] == 2) || (forwardRotations[i] == 5) || (forwardRotations[i] == 6)) { step.Start = anchorPoints[matcher.EndId]; step.End = forwardPoints[i]; } else { step.Start = forwardPoints[i]; step.End = anchorPoints[matcher.EndId]; }
                                forward.Add(step);
                                if ((mirroredRotations[i] == 1) || (mirroredRotations[i] == 2) || (mirroredRotations[i] == 5) || (mirroredRotations[i] == 6)) { step.Start = anchorPoints[matcher.EndId]; step.End = mirroredPoints[i]; } else { step.Start = mirroredPoints[i]; step.End = anchorPoints[matcher.EndId]; }
                                mirrored.Add(step);
                                i++;
                            }
                            fanRotations = new List<int>(forwardRotations);
                            fanRotations.AddRange(mirroredRotations);
                            fan = new List<MeshModel.Segment>(forward);
                            fan.AddRange(mirrored);
                        }
                        else
                        {
                            List<MeshModel.Segment> originals = new List<MeshModel.Segment>();
                            List<MeshModel.Segment> copies = new List<MeshModel.Segment>();
                            List<int> originalRotations = new List<int>();
                            List<int> pairedRotations = new List<int>();
                            // With no primary end neighbour, exactly four flat neighbours are
                            // completed by copying, as at the start.
                            if (endSecondary.Count == 4)
                            {
                                // All four uvs equal: same-direction copies with the third tag bit
                                // flipped, doubling sumU and cancelling sumV.
                                if ((uvs[order[endNeighbours[0]]] == uvs[order[endNeighbours[1]]]) && (uvs[order[endNeighbours[0]]] == uvs[order[endNeighbours[2]]]) && (uvs[order[endNeighbours[0]]] == uvs[order[endNeighbours[3]]]))
                                {
                                    i = 0;
                                    while (i < endElements.Count)
                                    {
                                        originals.Add(orderedAxes[endNeighbours[i]]);
                                        copies.Add(orderedAxes[endNeighbours[i]]);
                                        originalRotations.Add(orderedRotations[endNeighbours[i]]);
                                        if (originalRotations[i] < 4) { pairedRotations.Add(originalRotations[i] + 4); } else { pairedRotations.Add(originalRotations[i] - 4); }
                                        i++;
                                    }
                                    fan = new List<MeshModel.Segment>(originals);
                                    fan.AddRange(copies);
                                    fanRotations = new List<int>(originalRotations);
                                    fanRotations.AddRange(pairedRotations);
                                }
                                else if (uvMarks[order[endNeighbours[0]]] == uvMarks[order[endNeighbours[1]]])
                                {
                                    i = 0;
                                    while (i < endElements.Count)
                                    {
                                        originals.Add(orderedAxes[endNeighbours[i]]);
                                        MeshModel.Segment source = orderedAxes[endNeighbours[i]];
                                        MeshModel.Segment reversed = orderedAxes[endNeighbours[i]];
                                        reversed.End = source.Start;
                                        reversed.Start = source.End;
                                        copies.Add(reversed);
                                        originalRotations.Add(orderedRotations[endNeighbours[i]]);
                                        // Reversed copies with the second tag bit flipped, used
                                        // when the first two uvMarks agree.
                                        if ((originalRotations[i] == 0) || (originalRotations[i] == 1) || (originalRotations[i] == 4) || (originalRotations[i] == 5)) { pairedRotations.Add(originalRotations[i] + 2); } else { pairedRotations.Add(originalRotations[i] - 2); }
                                        i++;
                                    }
                                    fan = new List<MeshModel.Segment>(originals);
                                    fan.AddRange(copies);
                                    fanRotations = new List<int>(originalRotations);
                                    fanRotations.AddRange(pairedRotations);
                                }
                                else
                                {
                                    i = 0;
                                    while (i < endElements.Count)
                                    {
                                        originals.Add(orderedAxes[endNeighbours[i]]);
                                        MeshModel.Segment source = orderedAxes[endNeighbours[i]];
                                        MeshModel.Segment reversed = orderedAxes[endNeighbours[i]];
                                        reversed.End = source.Start;
                                        reversed.Start = source.End;
                                        copies.Add(reversed);
                                        originalRotations.Add(orderedRotations[endNeighbours[i]]);
                                        // Otherwise reversed copies with the lowest tag bit
                                        // flipped.
                                        if ((originalRotations[i] == 0) || (originalRotations[i] == 2) || (originalRotations[i] == 4) || (originalRotations[i] == 6)) { pairedRotations.Add(originalRotations[i] + 1); } else { pairedRotations.Add(originalRotations[i] - 1); }
                                        i++;
                                    }
                                    fan = new List<MeshModel.Segment>(originals);
                                    fan.AddRange(copies);
                                    fanRotations = new List<int>(originalRotations);
                                    fanRotations.AddRange(pairedRotations);
                                }
                            }
                        }
                    }
                    // Only an eight-strut end fan moves the end.
                    if (fan.Count == 8)
                    {
                        directions = new List<g4.Vector3d>();
                        i = 0;
                        while (i < 8)
                        {
                            segment = fan[i];
                            g4.Vector3d direction = segment.Direction;
                            direction.Normalize(2.220446049250313E-16);
                            directions.Add(direction);
                            i++;
                        }
                        sumU = default(g4.Vector3d);
                        sumV = default(g4.Vector3d);
                        i = 0;
                        while (i < 8)
                        {
                            sumU += signsU[fanRotations[i]] * directions[i];
                            sumV += signsV[fanRotations[i]] * directions[i];
                            i++;
                        }
                        if (sumU.Length < 1E-10) { sumU = new g4.Vector3d(0d, 0d, 0d); } else { sumU.Normalize(2.220446049250313E-16); }
                        if (sumV.Length < 1E-10) { sumV = new g4.Vector3d(0d, 0d, 0d); } else { sumV.Normalize(2.220446049250313E-16); }
                        // Uses the end signs, the negatives of the start signs, and the end offset
                        // divided by the real end-neighbour count.
                        shifted.End = orderedAxes[scope.Index].End + ((endSignU * sumU) + (endSignV * sumV)) * offsets[scope.Index, 1] / endElements.Count;
                    }
                    else
                    {
                        // An end without a completed fan keeps its position.
                        shifted.End = orderedAxes[scope.Index].End;
                    }
                    // Start and end are computed independently, so one end can move while the
                    // other stays.
                    shiftedAxes.Add(shifted);
                    scope.Index++;
                }
                // From here on, orderedAxes holds the shifted struts. The joins in chains were
                // computed before shifting and are still used for the cursor walk.
                orderedAxes.Clear();
                // Chains and offsets are not recomputed, so the later cursor walks still follow
                // the pre-shift chain split.
                orderedAxes = new List<MeshModel.Segment>(shiftedAxes);
            }

            // Inclination is 90° minus the angle to +Z. Vertical up is 90, horizontal 0, and
            // vertical down −90. Struts below angleLimit are reversed and marked flipped.
            // axisCount, not order.Count, bounds this loop, so the two must match.
            g4.Vector3d up = new g4.Vector3d(0d, 0d, 1d);
            // flipped, directedAxes, cosines and inclinations are all keyed by position in
            // orderedAxes, matching the chain cursor.
            List<bool> flipped = new List<bool>();
            List<MeshModel.Segment> directedAxes = new List<MeshModel.Segment>();
            // Cosine of the inclination: 1 for a horizontal strut and 0 for a vertical one.
            List<double> cosines = new List<double>();
            List<double> inclinations = new List<double>();
            scope.Index = 0;
            while (scope.Index < axisCount)
            {
                MeshModel.Segment directed = orderedAxes[scope.Index];
                g4.Vector3d axisDirection = directed.Direction;
                axisDirection.Normalize(2.220446049250313E-16);
                // AngleR gives the angle to +Z in radians; a direction (1, 0, 1)/√2 is 45° from
                // up, inclination 45, and (1, 0, −1)/√2 is 135° from up, inclination −45.
                double inclination = 90d - axisDirection.AngleR(up) * (180d / Math.PI);
                inclinations.Add(inclination);
                cosines.Add(Math.Cos(inclination * Math.PI / 180d));
                // inclinations keeps the value before any flip; with angleLimit 0 a strut at −45
                // is reversed to run at +45 while its stored inclination stays −45.
                if (inclination < angleLimit)
                {
                    directed = new MeshModel.Segment(directed.End, directed.Start);
                    flipped.Add(true);
                }
                else
                {
                    flipped.Add(false);
                }
                directedAxes.Add(directed);
                scope.Index++;
            }

            // Regrouping walks the chains with a shared cursor. Within each chain, non-flipped
            // struts go first in order, then flipped ones in reverse, so a downward run is traced
            // back from its end.
            cursor = 0;
            // newOrder holds element numbers and newAxes the matching directed struts, built chain
            // by chain.
            List<int> newOrder = new List<int>();
            List<MeshModel.Segment> newAxes = new List<MeshModel.Segment>();
            // Each chain consumes Count − 1 positions from cursor, so the chains have to cover
            // directedAxes in sequence.
            scope.Index = 0;
            while (scope.Index < chains.Count)
            {
                List<MeshModel.Segment> ahead = new List<MeshModel.Segment>();
                List<MeshModel.Segment> behind = new List<MeshModel.Segment>();
                List<int> aheadIds = new List<int>();
                List<int> behindIds = new List<int>();
                if (chains[scope.Index].Count - 1 == 1)
                {
                    // A single-strut chain goes ahead or behind depending only on its own flip,
                    // regardless of orderMode.
                    if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor]); } else { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                    cursor++;
                    newAxes.AddRange(ahead);
                    // Reversing behind places the flipped struts after the ahead ones, last first;
                    // for a single strut this just places it.
                    newAxes.AddRange(behind.AsEnumerable<MeshModel.Segment>().Reverse<MeshModel.Segment>());
                    newOrder.AddRange(aheadIds);
                    newOrder.AddRange(behindIds.AsEnumerable<int>().Reverse<int>());
                }
                else
                {
                    // Mode 1 splits by flip and keeps each strut once: flips F, T, T, F give ahead
                    // 0, 3 and behind 1, 2, so the output is 0, 3, 2, 1.
                    if (orderMode == 1)
                    {
                        i = 0;
                        while (i < chains[scope.Index].Count - 1)
                        {
                            if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor]); } else { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                            cursor++;
                            i++;
                        }
                    }
                    // Modes 2–4 read cursor+1 and cursor−1, so these chains need at least 2
                    // segments. Mode 2 adds a flipped strut together with the one before it, so
                    // that earlier strut can appear twice in the output.
                    if (orderMode == 2)
                    {
                        // A non-flipped strut is added alone only when the next strut is also not
                        // flipped; otherwise the following flipped strut adds it as its pair.
                        if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor]); }
                        else if (!flipped[cursor] && !flipped[cursor + 1]) { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                        cursor++;
                        i = 1;
                        // Runs for the middle struts, Count − 3 iterations; a two-strut chain
                        // skips it.
                        while (i < chains[scope.Index].Count - 2)
                        {
                            // Mode 2 example, flips F, T, F: behind gets 1, 0 and ahead gets 2, so
                            // after reversing behind the output is 2, 0, 1.
                            if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behind.Add(directedAxes[cursor - 1]); behindIds.Add(order[cursor]); behindIds.Add(order[cursor - 1]); }
                            else if (!flipped[cursor] && !flipped[cursor + 1]) { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                            cursor++;
                            i++;
                        }
                        // The last strut is added alone when not flipped, with no look-ahead,
                        // since no next strut exists in this chain. With flips F, T, T behind
                        // becomes 1, 0, 2, 1 and the output 1, 2, 0, 1.
                        if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behind.Add(directedAxes[cursor - 1]); behindIds.Add(order[cursor]); behindIds.Add(order[cursor - 1]); }
                        else { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                        cursor++;
                    }
                    // Mode 3 matches mode 2 except for the order in which the pair is added. After
                    // the final reversal the flipped strut comes before its predecessor.
                    if (orderMode == 3)
                    {
                        // Mode 3 opens exactly like mode 2.
                        if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor]); }
                        else if (!flipped[cursor] && !flipped[cursor + 1]) { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                        cursor++;
                        i = 1;
                        while (i < chains[scope.Index].Count - 2)
                        {
                            // Same flips F, T, F as in the mode 2 example: behind gets 0, 1 and
                            // ahead 2, so the output is 2, 1, 0.
                            if (flipped[cursor]) { behind.Add(directedAxes[cursor - 1]); behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor - 1]); behindIds.Add(order[cursor]); }
                            else if (!flipped[cursor] && !flipped[cursor + 1]) { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                            cursor++;
                            i++;
                        }
                        if (flipped[cursor]) { behind.Add(directedAxes[cursor - 1]); behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor - 1]); behindIds.Add(order[cursor]); }
                        else { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                        cursor++;
                    }
                    // Mode 4 follows mode 3's pair order and adds a possible reversal of the
                    // predecessor.
                    if (orderMode == 4)
                    {
                        if (flipped[cursor]) { behind.Add(directedAxes[cursor]); behindIds.Add(order[cursor]); }
                        else if (!flipped[cursor] && !flipped[cursor + 1]) { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                        cursor++;
                        // Count() > 2 means at least 2 segments. A chain with exactly 2 segments
                        // skips the inner loop and only evaluates the last strut.
                        if (chains[scope.Index].Count > 2)
                        {
                            i = 1;
                            while (i < chains[scope.Index].Count - 2)
                            {
                                if (flipped[cursor])
                                {
                                    MeshModel.Segment previous = directedAxes[cursor - 1];
                                    // In mode 4 the predecessor is also reversed when its downward
                                    // slope passes angleLimit. This edits directedAxes in place,
                                    // so a later read of that index sees the reversed strut.
                                    if (-inclinations[cursor - 1] > angleLimit)
                                    {
                                        // For angleLimit ≥ 0 such a predecessor was already
                                        // reversed when flipped was set, since its inclination
                                        // lies below −angleLimit, so this second reversal returns
                                        // it to its orderedAxes direction; for example angleLimit
                                        // 30 and inclination −40.
                                        previous = new MeshModel.Segment(previous.End, previous.Start);
                                        directedAxes[cursor - 1] = previous;
                                    }
                                    behind.Add(directedAxes[cursor - 1]);
                                    behind.Add(directedAxes[cursor]);
                                    behindIds.Add(order[cursor - 1]);
                                    behindIds.Add(order[cursor]);
                                }
                                else if (!flipped[cursor] && !flipped[cursor + 1]) { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                                cursor++;
                                i++;
                            }
                            if (flipped[cursor])
                            {
                                MeshModel.Segment previous = directedAxes[cursor - 1];
                                // Same reversal test for the last strut's predecessor.
                                if (-inclinations[cursor - 1] > angleLimit)
                                {
                                    previous = new MeshModel.Segment(previous.End, previous.Start);
                                    directedAxes[cursor - 1] = previous;
                                }
                                behind.Add(directedAxes[cursor - 1]);
                                behind.Add(directedAxes[cursor]);
                                behindIds.Add(order[cursor - 1]);
                                behindIds.Add(order[cursor]);
                            }
                            else { ahead.Add(directedAxes[cursor]); aheadIds.Add(order[cursor]); }
                            cursor++;
                        }
                    }
                    // Chains are emitted one after another, so each chain's struts stay together;
                    // a strut can appear twice, so newAxes and newOrder can be longer than
                    // directedAxes.
                    newAxes.AddRange(ahead);
                    newAxes.AddRange(behind.AsEnumerable<MeshModel.Segment>().Reverse<MeshModel.Segment>());
                    newOrder.AddRange(aheadIds);
                    newOrder.AddRange(behindIds.AsEnumerable<int>().Reverse<int>());
                }
                scope.Index++;
            }
            // For any other orderMode the regrouping result is discarded, and order and directed
            // axes keep their element order.
            if ((orderMode == 1) || (orderMode == 2) || (orderMode == 3) || (orderMode == 4))
            {
                // newAxes replaces directedAxes and newOrder replaces order together, so both keep
                // the same length and keying.
                directedAxes.Clear();
                directedAxes = new List<MeshModel.Segment>(newAxes);
                order.Clear();
                order = new List<int>(newOrder);
            }

            // Paths rejoin the directed struts with the same 0.1 tolerance. Flipping and
            // regrouping change which struts meet head-to-tail, so the path split can differ from
            // the chain split.
            List<MeshModel.Polyline> paths = new List<MeshModel.Polyline>();
            // Paths follow the same joining rule as chains: at least two points each, covering
            // Count − 1 consecutive directed struts.
            List<g4.Point3d> pathPoints = new List<g4.Point3d>();
            scope.Index = 0;
            // Runs over directedAxes after any regrouping, so the paths follow the regrouped order
            // and directions.
            while (scope.Index < directedAxes.Count)
            {
                MeshModel.Segment link = directedAxes[scope.Index];
                if (pathPoints.Count == 0)
                {
                    pathPoints.Add(link.Start);
                    pathPoints.Add(link.End);
                }
                else
                {
                    g4.Point3d last = pathPoints[pathPoints.Count - 1];
                    // A reversed strut starts at its former end, so a flipped run joins into one
                    // path only where its reversed pieces again meet end to start.
                    if (last.DistanceTo(link.Start) < joinTolerance)
                    {
                        pathPoints.Add(link.End);
                    }
                    else
                    {
                        paths.Add(new MeshModel.Polyline(pathPoints));
                        pathPoints = new List<g4.Point3d>() { link.Start, link.End };
                    }
                }
                scope.Index++;
            }
            // Flushes the last open path; an empty directedAxes gives no paths.
            if (pathPoints.Count > 0)
            {
                paths.Add(new MeshModel.Polyline(pathPoints));
            }
            // The pre-regrouping chains are stored as the topology's segments.
            topology.Segments = chains;

            // One extension per directed strut in the final order, 4 − d; a diameter of 1.2 gives
            // 2.8.
            List<double> extensions = new List<double>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                // The extension is 4 minus the strut's diameter, the same base as the end offsets.
                if (useDiameterExtension) { extensions.Add(4d - diameters[order[scope.Index]]); } else { extensions.Add(1d); }
                scope.Index++;
            }

            // For offsetMode other than 1 or 4 no outline is built, and every group list below
            // stays empty.
            List<MeshModel.Polyline> outlines = new List<MeshModel.Polyline>();
            // Scratch vectors shared by both offset modes and all paths.
            g4.Vector3d incoming = default(g4.Vector3d);
            g4.Vector3d outgoing = default(g4.Vector3d);
            g4.Vector3d bisector = default(g4.Vector3d);
            g4.Vector3d turn = default(g4.Vector3d);
            // Mode 1 extends the path ends along their edges and pushes interior points along the
            // bisector and the turn direction. Each point uses one extension, advanced with
            // cursor, so extensions must hold one entry per interior point and end across all
            // paths.
            if (offsetMode == 1)
            {
                // The cursor advances once per interior point and once per end point, Count − 1
                // per path, which totals one per directed strut and so matches extensions.
                cursor = 0;
                double extension = 0d;
                // The first extension is taken once before the loop and reused for every path's
                // start point.
                if (useCosineScaling) { extension = extensions[cursor] / cosines[cursor]; } else { extension = extensions[cursor]; }
                scope.Index = 0;
                while (scope.Index < paths.Count)
                {
                    // Each outline gets exactly as many points as its path: a start, one per
                    // interior point and an end.
                    MeshModel.Polyline outline = new MeshModel.Polyline();
                    // First edge of the path, used only to pull the start back.
                    incoming = paths[scope.Index].PointAt(1) - paths[scope.Index].PointAt(0);
                    if (normalizeEdges) { incoming.Normalize(2.220446049250313E-16); }
                    // Start points use whatever extension holds: extensions[0] for the first path,
                    // and for each later path the value last read for the previous path's end
                    // point.
                    outline.AddPoint(paths[scope.Index].PointAt(0) - (startWeight * extension * incoming));
                    // Paths of four or more points; three- and two-point paths have their own
                    // branches below.
                    if (paths[scope.Index].Count > 3)
                    {
                        i = 0;
                        // Visits interior points 1 to Count − 2, reading the edges on both sides
                        // of each.
                        while (i < paths[scope.Index].Count - 2)
                        {
                            incoming = paths[scope.Index].PointAt(i + 1) - paths[scope.Index].PointAt(i);
                            outgoing = paths[scope.Index].PointAt(i + 2) - paths[scope.Index].PointAt(i + 1);
                            if (normalizeEdges) { incoming.Normalize(2.220446049250313E-16); outgoing.Normalize(2.220446049250313E-16); }
                            // Example: incoming (1, 0, 0) and outgoing (0, 0, 1) give unit
                            // bisector (1, 0, 1)/√2 and unit turn (1, 0, −1)/√2; with extension 2
                            // the point moves by about (1.20, 0, −0.64).
                            bisector = incoming + outgoing;
                            // On a straight run incoming equals outgoing, so the turn is near zero
                            // and the point moves only along the bisector.
                            turn = incoming - outgoing;
                            if (normalizeBisectors) { bisector.Normalize(2.220446049250313E-16); turn.Normalize(2.220446049250313E-16); }
                            if (useCosineScaling) { extension = extensions[cursor] / cosines[cursor]; } else { extension = extensions[cursor]; }
                            cursor++;
                            outline.AddPoint(paths[scope.Index].PointAt(i + 1) + (bisectorWeight * bisector) + (offsetWeight * extension * turn));
                            i++;
                        }
                        // The last strut's extension, used for the path's end point.
                        if (useCosineScaling) { extension = extensions[cursor] / cosines[cursor]; } else { extension = extensions[cursor]; }
                        cursor++;
                        outgoing = paths[scope.Index].PointAt(paths[scope.Index].Count - 1) - paths[scope.Index].PointAt(paths[scope.Index].Count - 2);
                        if (normalizeEdges) { outgoing.Normalize(2.220446049250313E-16); }
                        // The end is pushed forward along the last edge.
                        outline.AddPoint(paths[scope.Index].PointAt(paths[scope.Index].Count - 1) + (endWeight * extension * outgoing));
                        outlines.Add(outline);
                    }
                    else if (paths[scope.Index].Count == 3)
                    {
                        // Same interior step for the single middle point, then the end.
                        incoming = paths[scope.Index].PointAt(1) - paths[scope.Index].PointAt(0);
                        outgoing = paths[scope.Index].PointAt(2) - paths[scope.Index].PointAt(1);
                        if (normalizeEdges) { incoming.Normalize(2.220446049250313E-16); outgoing.Normalize(2.220446049250313E-16); }
                        bisector = incoming + outgoing;
                        turn = incoming - outgoing;
                        if (normalizeBisectors) { bisector.Normalize(2.220446049250313E-16); turn.Normalize(2.220446049250313E-16); }
                        if (useCosineScaling) { extension = extensions[cursor] / cosines[cursor]; } else { extension = extensions[cursor]; }
                        cursor++;
                        outline.AddPoint(paths[scope.Index].PointAt(1) + (bisectorWeight * bisector) + (offsetWeight * extension * turn));
                        if (useCosineScaling) { extension = extensions[cursor] / cosines[cursor]; } else { extension = extensions[cursor]; }
                        cursor++;
                        outline.AddPoint(paths[scope.Index].PointAt(paths[scope.Index].Count - 1) + (endWeight * extension * outgoing));
                        outlines.Add(outline);
                    }
                    else if (paths[scope.Index].Count == 2)
                    {
                        // A two-point path gets only the start and the pushed end; one extension
                        // is read for its single strut.
                        incoming = paths[scope.Index].PointAt(1) - paths[scope.Index].PointAt(0);
                        if (normalizeEdges) { incoming.Normalize(2.220446049250313E-16); }
                        if (useCosineScaling) { extension = extensions[cursor] / cosines[cursor]; } else { extension = extensions[cursor]; }
                        cursor++;
                        outline.AddPoint(paths[scope.Index].PointAt(paths[scope.Index].Count - 1) + (endWeight * extension * incoming));
                        outlines.Add(outline);
                    }
                    scope.Index++;
                }
            }
            else if (offsetMode == 4)
            {
                // Mode 4 outlines keep path endpoints as they are, since strut ends were already
                // shifted by the fans above.
                scope.Index = 0;
                while (scope.Index < paths.Count)
                {
                    MeshModel.Polyline outline = new MeshModel.Polyline();
                    outline.AddPoint(paths[scope.Index].PointAt(0));
                    if (paths[scope.Index].Count > 1)
                    {
                        i = 0;
                        // Interior points move bisectorWeight along the unit bisector only, with
                        // no extension; on a straight run that is 0.4 along the run.
                        while (i < paths[scope.Index].Count - 2)
                        {
                            incoming = paths[scope.Index].PointAt(i + 1) - paths[scope.Index].PointAt(i);
                            outgoing = paths[scope.Index].PointAt(i + 2) - paths[scope.Index].PointAt(i + 1);
                            if (normalizeEdges) { incoming.Normalize(2.220446049250313E-16); outgoing.Normalize(2.220446049250313E-16); }
                            bisector = incoming + outgoing;
                            if (normalizeBisectors) { bisector.Normalize(2.220446049250313E-16); }
                            outline.AddPoint(paths[scope.Index].PointAt(i + 1) + (bisectorWeight * bisector));
                            i++;
                        }
                        // The last point is copied unchanged, so each outline has as many points
                        // as its path.
                        outline.AddPoint(paths[scope.Index].PointAt(paths[scope.Index].Count - 1));
                    }
                    outlines.Add(outline);
                    scope.Index++;
                }
            }

            // These lists are rebuilt from the possibly regrouped order, so they line up with
            // directedAxes and the paths.
            orderedDiameters = new List<double>();
            // Rebuilt from the final order, so entry k belongs to directedAxes[k] even after
            // duplicates from modes 2–4.
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                orderedDiameters.Add(diameters[order[scope.Index]]);
                scope.Index++;
            }
            // Densities by final position, keyed the same way.
            List<double> orderedDensities = new List<double>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                orderedDensities.Add(densities[order[scope.Index]]);
                scope.Index++;
            }
            // Left empty when no weights are given, which also leaves the weight groups empty.
            List<double> orderedWeights = new List<double>();
            if (weights.Count > 0)
            {
                scope.Index = 0;
                while (scope.Index < order.Count)
                {
                    int element = order[scope.Index];
                    // Flat cells read weights and values through selectionBuffer, the same way as
                    // their fill factor. Primary cells index them directly.
                    int source = element < primaryCount ? element : selectionBuffer[element - primaryCount];
                    // Example: with primaryCount 10, element 12 reads weights[selectionBuffer[2]].
                    orderedWeights.Add(weights[source]);
                    scope.Index++;
                }
            }
            // Filled only when valuesA has entries; otherwise all four stay empty, along with
            // their groups.
            List<double> orderedA = new List<double>();
            List<double> orderedB = new List<double>();
            List<double> orderedC = new List<double>();
            List<double> orderedD = new List<double>();
            // valuesB, valuesC and valuesD are read only when valuesA is non-empty, and must then
            // be as long as valuesA.
            if (valuesA.Count > 0)
            {
                scope.Index = 0;
                while (scope.Index < order.Count)
                {
                    int element = order[scope.Index];
                    // Same primary/flat lookup as for weights.
                    int source = element < primaryCount ? element : selectionBuffer[element - primaryCount];
                    orderedA.Add(valuesA[source]);
                    orderedB.Add(valuesB[source]);
                    orderedC.Add(valuesC[source]);
                    orderedD.Add(valuesD[source]);
                    scope.Index++;
                }
            }
            // Cross-section area per final position, from the clamped diameter.
            List<double> sections = new List<double>();
            scope.Index = 0;
            while (scope.Index < order.Count)
            {
                // A diameter of 2 gives π, about 3.14.
                double section = Math.PI * Math.Pow(orderedDiameters[scope.Index] / 2d, 2d);
                sections.Add(section);
                scope.Index++;
            }

            // kN gets one leading entry per path, repeating its first strut's section, then one
            // entry per segment. A path of n points therefore gives n values, one per point.
            cursor = 0;
            // One section per path point, built path by path from the per-strut areas.
            scope.Sections = new List<double>();
            scope.Index = 0;
            while (scope.Index < paths.Count)
            {
                // Example: a three-point path whose struts have sections s0 and s1 gives s0, s0,
                // s1.
                scope.Sections.Add(sections[cursor]);
                i = 0;
                while (i < paths[scope.Index].Count - 1)
                {
                    // One entry per strut, advancing cursor so the next path starts at its own
                    // first strut.
                    scope.Sections.Add(sections[cursor]);
                    cursor++;
                    i++;
                }
                scope.Index++;
            }
            // ToList drives both Selects outline by outline, so SectionsOf reads a slice and
            // Advance moves Index past it before the next outline; outline k gets as many sections
            // as it has points.
            scope.Index = 0;
            // scope.A splits kN per outline, advancing its own position. That is why scope.Index is
            // reset to 0 just before this call.
            List<List<double>> sectionGroups = outlines.Select(new Func<MeshModel.Polyline, List<double>>(scope.SectionsOf)).Select(new Func<List<double>, List<double>>(scope.Advance)).ToList();

            // One density per outline segment, so an outline of n points takes n − 1 densities.
            List<List<double>> densityGroups = new List<List<double>>();
            int densityOffset = 0;
            // Groups hold one value per outline segment, taken in order. Every outline has as
            // many points as its path, so the groups stay in step with the struts. GetRange
            // throws if the total runs past the list.
            foreach (MeshModel.Polyline current in outlines)
            {
                // Example: outlines of 3 and 2 points take densities 0–1 and 2.
                int size = current.Count - 1;
                densityGroups.Add(orderedDensities.GetRange(densityOffset, size));
                densityOffset += size;
            }
            // Diameters are split the same way as densities.
            List<List<double>> diameterGroups = new List<List<double>>();
            int diameterOffset = 0;
            foreach (MeshModel.Polyline current in outlines)
            {
                int size = current.Count - 1;
                diameterGroups.Add(orderedDiameters.GetRange(diameterOffset, size));
                diameterOffset += size;
            }
            // Left empty when no weights were read.
            List<List<double>> weightGroups = new List<List<double>>();
            if (orderedWeights.Count > 0)
            {
                int weightOffset = 0;
                foreach (MeshModel.Polyline current in outlines)
                {
                    int size = current.Count - 1;
                    weightGroups.Add(orderedWeights.GetRange(weightOffset, size));
                    weightOffset += size;
                }
            }
            List<List<double>> groupsA = new List<List<double>>();
            List<List<double>> groupsB = new List<List<double>>();
            List<List<double>> groupsC = new List<List<double>>();
            List<List<double>> groupsD = new List<List<double>>();
            // Values A–D share one offset, so they are split identically.
            if (orderedA.Count > 0)
            {
                int valueOffset = 0;
                foreach (MeshModel.Polyline current in outlines)
                {
                    int size = current.Count - 1;
                    groupsA.Add(orderedA.GetRange(valueOffset, size));
                    groupsB.Add(orderedB.GetRange(valueOffset, size));
                    groupsC.Add(orderedC.GetRange(valueOffset, size));
                    groupsD.Add(orderedD.GetRange(valueOffset, size));
                    valueOffset += size;
                }
            }
            // Each result has a slot of its own: outlines, sections, densities, weights,
            // diameters, then values A to D in the curve slots.
            topology.SegmentSets = outlines;
            // Sections are per point, while every other group holds one value per segment.
            topology.Curves = sectionGroups;
            topology.CurveSamples = densityGroups;
            topology.CurveBuffer = weightGroups;
            topology.CurveKnots = diameterGroups;
            topology.CurveWeights = groupsA;
            topology.CurveBounds = groupsB;
            topology.CurveTangents = groupsC;
            topology.CurveNormals = groupsD;
            // The topology passed in is returned with Segments, SegmentSets and the curve slots
            // replaced by the new lists.
            return topology;
        }
    }
}
