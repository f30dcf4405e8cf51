/*
 * Grasshopper component that, for each input mesh, cleans a duplicate, converts it to an
 * ag.DMeshGeometry with grayscale vertex colours, attaches up to five optional value channels,
 * runs the crease and cross-section steps and maps colours through
 * ColorComponentHelpers.MapColors. SolveInstance fills the preview fields that DrawViewportMeshes
 * and DrawViewportWires read, and ClearCache empties them. A failing mesh ends the solve at once,
 * before the output list is set. When the solve completes, the output holds one MeshGoo per input
 * mesh, in input order.
 */
namespace App.Cubes;

public class MeshVertexColorizer : ComponentBase
{
    /// <summary>
    /// Gets one preview mesh for each input mesh whose colour mapping produced one.
    /// DrawViewportMeshes draws from it and ClearCache empties it.
    /// </summary>
    private System.Collections.Generic.List<Rhino.Geometry.Mesh> previewMeshes = new();

    /// <summary>
    /// Passed unchanged to MapColors on every mesh; its keys run from 0 to 4.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, System.Drawing.Color> landmarkPalette = new()
    {
        [0] = System.Drawing.Color.FromArgb(0x06, 0x69, 0x9C), // teal
        [1] = System.Drawing.Color.FromArgb(0xF9, 0x96, 0x63), // coral
        [2] = System.Drawing.Color.FromArgb(0x73, 0x1D, 0xD8), // violet
        [3] = System.Drawing.Color.FromArgb(0x8C, 0xE2, 0x27), // lime
        [4] = System.Drawing.Color.FromArgb(0x1C, 0x0C, 0xE0)  // blue
    };

    private System.Collections.Generic.List<Rhino.Geometry.Point3d> landmarkPoints = new(); // Collect landmark points for preview
    private System.Collections.Generic.List<System.Drawing.Color> landmarkColors = new();   // Collect colors for landmark points
    /// <summary>
    /// Index-matched with polylineColors: DrawViewportWires reads polylineColors[j] for each
    /// polylines[j], so the colour list must be at least as long as the polyline list.
    /// </summary>
    private System.Collections.Generic.List<System.Collections.Generic.List<Rhino.Geometry.Point3d>> polylines = new(); // Collect polyline point sets
    private System.Collections.Generic.List<System.Drawing.Color> polylineColors = new();   // Collect colors for polylines

    public MeshVertexColorizer() : base
    (
        Tables.StringTable.Ce(),
        Tables.StringTable.Ce(),
        Tables.StringTable.CF(),
        ComponentIcons.ColorComponents,
        new System.Guid(Tables.StringTable.Cf()),
        Tables.StringTable.CG(),
        null,
        ComponentBase.ComponentCategory.pn
    )
    {
        this.ExposureLevel = Grasshopper.Kernel.GH_Exposure.primary;
    }

    /// <summary>
    /// Empties all five preview collections, so the next viewport redraw shows nothing until
    /// SolveInstance fills them again.
    /// </summary>
    protected override void ClearCache()
    {
        this.previewMeshes.Clear();
        this.landmarkPoints.Clear();
        this.landmarkColors.Clear();
        this.polylines.Clear();
        this.polylineColors.Clear();
    }

    public override void DrawViewportMeshes(Grasshopper.Kernel.IGH_PreviewArgs args)
    {
        // Shaded previews are skipped while the component is hidden or locked.
        if (!base.Hidden && !this.Locked)
        {
            if (this.previewMeshes.Count == 0)
                return;

            using Rhino.Display.DisplayMaterial material = new Rhino.Display.DisplayMaterial();
            // One default display material serves every mesh, and the using declaration disposes
            // it after the loop; null entries are skipped.
            foreach (Rhino.Geometry.Mesh mesh in this.previewMeshes)
                if (mesh != null)
                    args.Display.DrawMeshShaded(mesh, material);
        }
    }
    public override void DrawViewportWires(Grasshopper.Kernel.IGH_PreviewArgs args)
    {
        // The base call draws the component's standard wire preview first, and the polyline and
        // point overlays go on top of it.
        base.DrawViewportWires(args);

        // Draw Veering polyline(s) with colors
        for (int j = 0; j < this.polylines.Count; j++)
        {
            // Each polyline is drawn 2 pixels thick in its own colour; a missing colour entry
            // would throw an index exception here.
            args.Display.DrawPolyline(this.polylines[j], this.polylineColors[j], 2);
        }

        // Draw landmark points with colors (after the polylines to draw them on top)
        for (int i = 0; i < this.landmarkPoints.Count; i++)
        {
            // Each point is drawn at size 6 with its matching landmarkColors entry.
            args.Display.DrawPoint(this.landmarkPoints[i], Rhino.Display.PointStyle.ActivePoint, 6, this.landmarkColors[i]);
        }
    }

    protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
    {
        // Required mesh list. The same name string is the lookup key in SolveInstance's
        // GetDataList, so registration and lookup must stay in sync.
        pManager.AddMeshParameter(Tables.StringTable.@as(), Tables.StringTable.@as(), Tables.StringTable.Cg(), Grasshopper.Kernel.GH_ParamAccess.list);

        // Optional value-set list. When nothing is connected, valueSets stays empty and each mesh
        // gets a fresh, empty VertexValueSet.
        int i = pManager.AddGenericParameter(Tables.StringTable.bx(), Tables.StringTable.bx(), Tables.StringTable.bY(), Grasshopper.Kernel.GH_ParamAccess.list);
        pManager[i].Optional = true;
    }
    /// <summary>
    /// Single list output, written once at the end of SolveInstance.
    /// </summary>
    protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        => pManager.AddGenericParameter(Tables.StringTable.b(), Tables.StringTable.b(), Tables.StringTable.by(), Grasshopper.Kernel.GH_ParamAccess.list);

    /// <summary>
    /// Processes meshes one at a time through cleaning, conversion, value assignment, crease and
    /// section building, and colour mapping. Every early return skips the final SetDataList, so
    /// meshes that already succeeded produce no output either.
    /// </summary>
    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
    {
        System.Collections.Generic.List<Rhino.Geometry.Mesh> meshesList = new System.Collections.Generic.List<Rhino.Geometry.Mesh>();
        // A failed read or an empty list both end the solve with an error.
        if (!DA.GetDataList(Tables.StringTable.@as(), meshesList) || meshesList.Count == 0)
        {
            this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.BD());
            return;
        }

        System.Collections.Generic.List<ag.VertexValueSet> valueSets = new();
        // The return value is ignored because the input is optional; an unread input leaves the
        // list empty.
        DA.GetDataList(Tables.StringTable.bx(), valueSets);

        System.Collections.Generic.List<MeshGoo> results = new();

        for (int i = 0; i < meshesList.Count; i++)
        {
            // Cleaning runs on a copy, so the mesh handed in by the upstream component stays as it was.
            Rhino.Geometry.Mesh RhinoMesh = meshesList[i].DuplicateMesh();
            // An invalid copy raises only a warning, but it still stops the whole solve, not just
            // this mesh.
            if (!RhinoMesh.IsValid)
            {
                this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, Tables.StringTable.bZ());
                return;
            }

            // Align 'duplicate vertices': If there is positional overlap, merge them to share one vertex -> True Topology Edges
            // Degree of tolerance: PI
            RhinoMesh.Weld(System.Math.PI);
            // After welding, coincident vertices are merged, unreferenced ones are removed,
            // normals are recomputed and Compact shrinks the arrays. Vertex indices can change at
            // each step, so this all runs before conversion and later index-based data matches the
            // cleaned mesh.
            RhinoMesh.Vertices.CombineIdentical(true, true);
            RhinoMesh.Vertices.CullUnused();
            RhinoMesh.Normals.ComputeNormals();
            RhinoMesh.Compact();
            // Non-manifold meshes are rejected with an error before conversion.
            if (!RhinoMesh.IsManifold(true, out bool isOriented, out bool hasBoundary))
            {
                this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.bz());
                return;
            }

            // The cleaned Rhino mesh is converted, compacted and wrapped. SetGreyValues then fills
            // the values that the check below and the colour loop read.
            g4.DMesh3 dMesh = MeshConverter.CompactCopy(RhinoMeshConverter.ToDMesh(RhinoMesh));
            ag.DMeshGeometry geometry = new ag.DMeshGeometry();
            geometry.SetMesh(dMesh);
            geometry.SetOrientation(g4.Quaterniond.Identity);
            MeshConverter.SetGreyValues(geometry);

            // With no grey values there is nothing to colour from, so the solve stops.
            if (geometry.GetValues().Count == 0)
            {
                this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.CH());
                return;
            }

            // Vertex colours start at zero, and the loop below overwrites every valid index.
            geometry.GetMesh().EnableVertexColors(g4.Vector3f.Zero);

            // Initialize per-vertex color values so that all can be assigned the right color after the geometric operations
            for (int j = 0; j < geometry.GetMesh().VertexCount; j++)
            {
                // IsVertex skips unused slots in the index range. A value v becomes the colour (v,
                // v, v); for example, 0.25 gives (0.25, 0.25, 0.25).
                if (geometry.GetMesh().IsVertex(j))
                {
                    float value = (float)geometry.GetValues()[j];
                    g4.Vector3f grayscaleColor = new g4.Vector3f(value, value, value);
                    geometry.GetMesh().SetVertexColor(j, grayscaleColor);
                }
            }

            geometry.SetOrientation(g4.Quaterniond.Identity);

            ag.VertexValueSet valueSet;
            // Value sets are matched to meshes like this: none gives an empty set, one is shared
            // by every mesh, and a count equal to the mesh count pairs them by index. With 3
            // meshes, 2 sets is an error.
            if (valueSets.Count == 0)
            {
                valueSet = new ag.VertexValueSet();
            }
            else if (valueSets.Count == 1)
            {
                valueSet = valueSets[0];
            }
            else if (valueSets.Count == meshesList.Count)
            {
                valueSet = valueSets[i];
            }
            else
            {
                this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.CA() + valueSets.Count + Tables.StringTable.Ca() + meshesList.Count + Tables.StringTable.Bf());
                return;
            }
            // Each of the five channels follows one rule. Null or empty means the channel is
            // absent. A single value is repeated for every vertex; for example, [0.5] on a
            // 1200-vertex mesh becomes 1200 copies. Any other count must equal VertexCount, or the
            // solve stops.
            System.Collections.Generic.List<double> firstValues = valueSet.First();
            bool hasFirstValues = firstValues is not null && firstValues.Count > 0;
            if (hasFirstValues)
            {
                if (firstValues.Count == 1)
                {
                    firstValues = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat(firstValues[0], geometry.GetMesh().VertexCount));
                }
                else if (firstValues.Count != geometry.GetMesh().VertexCount)
                {
                    this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.BH() + firstValues.Count + Tables.StringTable.Bh() + geometry.GetMesh().VertexCount + Tables.StringTable.Bf());
                    return;
                }
            }

            System.Collections.Generic.List<double> secondValues = valueSet.Second();
            bool hasSecondValues = secondValues is not null && secondValues.Count > 0;
            if (hasSecondValues)
            {
                if (secondValues.Count == 1)
                {
                    secondValues = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat(secondValues[0], geometry.GetMesh().VertexCount));
                }
                else if (secondValues.Count != geometry.GetMesh().VertexCount)
                {
                    this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.CB() + secondValues.Count + Tables.StringTable.Bh() + geometry.GetMesh().VertexCount + Tables.StringTable.Bf());
                    return;
                }
            }

            System.Collections.Generic.List<double> thirdValues = valueSet.Third();
            bool hasThirdValues = thirdValues is not null && thirdValues.Count > 0;
            if (hasThirdValues)
            {
                if (thirdValues.Count == 1)
                {
                    thirdValues = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat(thirdValues[0], geometry.GetMesh().VertexCount));
                }
                else if (thirdValues.Count != geometry.GetMesh().VertexCount)
                {
                    this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.Cb() + thirdValues.Count + Tables.StringTable.Bh() + geometry.GetMesh().VertexCount + Tables.StringTable.Bf());
                    return;
                }
            }

            System.Collections.Generic.List<double> fourthValues = valueSet.Fourth();
            bool hasFourthValues = fourthValues is not null && fourthValues.Count > 0;
            if (hasFourthValues)
            {
                if (fourthValues.Count == 1)
                {
                    fourthValues = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat(fourthValues[0], geometry.GetMesh().VertexCount));
                }
                else if (fourthValues.Count != geometry.GetMesh().VertexCount)
                {
                    this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.CC() + fourthValues.Count + Tables.StringTable.Bh() + geometry.GetMesh().VertexCount + Tables.StringTable.Bf());
                    return;
                }
            }

            System.Collections.Generic.List<double> fifthValues = valueSet.Fifth();
            bool hasFifthValues = fifthValues is not null && fifthValues.Count > 0;
            if (hasFifthValues)
            {
                if (fifthValues.Count == 1)
                {
                    fifthValues = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Repeat(fifthValues[0], geometry.GetMesh().VertexCount));
                }
                else if (fifthValues.Count != geometry.GetMesh().VertexCount)
                {
                    this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, Tables.StringTable.Cc() + fifthValues.Count + Tables.StringTable.Bh() + geometry.GetMesh().VertexCount + Tables.StringTable.Bf());
                    return;
                }
            }

            // Channels are assigned only after all five checks pass, so an error in a later
            // channel never leaves the geometry partly filled.
            if (hasFirstValues)
            {
                geometry.SetFirst(firstValues);
            }

            if (hasSecondValues)
            {
                geometry.SetSecond(secondValues);
            }

            if (hasThirdValues)
            {
                geometry.SetThird(thirdValues);
            }

            if (hasFourthValues)
            {
                geometry.SetFourth(fourthValues);
            }

            if (hasFifthValues)
            {
                geometry.SetFifth(fifthValues);
            }
            // The same 45.0 angle and lockAngle value go to every crease and Build call below.
            const double angle = 45.0;
            bool lockAngle = false;
            var processEdges = valueSet.FindCreases();
            var secondPass = valueSet.OtherSide();

            // The second crease pass runs only when edge processing is on. hasFeatures is
            // re-evaluated after each pass from whether GetCreases() is non-empty.
            if (processEdges)
            {
                EdgeCreaseProcessor.FindRidges(geometry, angle);
                bool hasFeatures = geometry.GetCreases().Count > 0;
                CrossSectionBuilder.Build(geometry, hasFeatures, lockAngle, angle);

                if (secondPass)
                {
                    EdgeCreaseProcessor.FindValleys(geometry, angle);
                    hasFeatures = geometry.GetCreases().Count > 0;
                    CrossSectionBuilder.Build(geometry, hasFeatures, lockAngle, angle);
                }
            }
            else
            {
                // With crease search off, Build still runs, with hasFeatures fixed to false.
                const bool hasFeatures = false;
                CrossSectionBuilder.Build(geometry, hasFeatures, lockAngle, angle);
            }

            // If every vector from GetSections() has squared length below 1e-12 (length under 1e-6), this
            // throws instead of adding a runtime message. That aborts the whole solve, and results
            // from earlier meshes are not output.
            if (System.Linq.Enumerable.All(new System.Collections.Generic.List<g4.Vector3d>(geometry.GetSections()), each => each.LengthSquared < (1e-12)))
            {
                throw new System.InvalidOperationException(Tables.StringTable.CD());
            }

            // Maps colours from the processed geometry and the palette. The result supplies the
            // preview mesh, landmark points and polylines, each with its colours.
            ColorComponentHelpers.ColorMappingResult mapping = ColorComponentHelpers.MapColors(geometry, this.landmarkPalette);
            // A missing preview mesh gives a warning naming the mesh index, but the geometry is
            // still output, so the output keeps one item per mesh.
            if (mapping.PreviewMesh is null)
            {
                this.AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, Tables.StringTable.Cd() + i + Tables.StringTable.CE());
                results.Add(new MeshGoo(geometry));
            }
            else
            {
                // The preview mesh is appended, so meshes from every iteration are drawn.
                this.previewMeshes.Add(mapping.PreviewMesh);

                // Store landmark points and colors for preview
                this.landmarkPoints = mapping.LandmarkPoints;
                this.landmarkColors = mapping.LandmarkColors;

                // Store polyline points and colors for preview
                this.polylines = mapping.Polylines;
                this.polylineColors = mapping.PolylineColors; // Store the colors of the polylines

                results.Add(new MeshGoo(geometry));
            }
        }

        // Runs only when every mesh got through without an early return or exception.
        DA.SetDataList(Tables.StringTable.b(), results);
    }
}
