/*
 * Colours mesh vertices from per-vertex numeric inputs and turns each mesh into a MeshGoo output
 * with a coloured preview. SolveInstance copies and cleans each input mesh and converts it to a g4
 * DMesh3. It checks the value branch and five optional channels against the vertex count, and
 * stores those channels on a DMeshGeometry by passing them through vertex colours. It then runs
 * crease detection and cross-section building and maps colours with landmarkPalette. The mapping
 * result fills the preview fields that DrawViewportMeshes and DrawViewportWires read, and
 * ClearCache empties them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using ag;
using Tables;
using Rhino.Geometry;
using g4;
using Point3d = Rhino.Geometry.Point3d;

namespace App.Cubes;

public class VertexColorComponent : ComponentBase
{
    /// <summary>
    /// SolveInstance adds one preview mesh for each input mesh whose mapping produced one;
    /// SolveInstance never clears this list, only ClearCache does.
    /// </summary>
    private List<Mesh> previewMeshes = new List<Mesh>();
    /// <summary>
    /// Passed whole to ColorComponentHelpers.MapColors; the keys 0 to 4 are the lookup indices, so
    /// a new key adds one more colour the mapping can use.
    /// </summary>
    private Dictionary<int, Color> landmarkPalette = new Dictionary<int, Color>
    {
          { 0, Color.FromArgb(6, 105, 156) }    // blue
         ,{1, Color.FromArgb(249, 150, 99) }  // orange
         ,{2, Color.FromArgb(115, 29, 216) }  // purple
         ,{3, Color.FromArgb(140, 226, 39) }  // green
         ,{4, Color.FromArgb(28, 12, 224) }
    };
    /// <summary>
    /// These four lists are replaced, not appended, by each successfully mapped mesh in
    /// SolveInstance, so with several input meshes they hold only the last mapped mesh's landmarks
    /// and polylines.
    /// </summary>
    private List<Point3d> landmarkPoints = new List<Point3d>();
    private List<Color> landmarkColors = new List<Color>();
    private List<List<Point3d>> polylines = new List<List<Point3d>>();
    private List<Color> polylineColors = new List<Color>();


    public VertexColorComponent()
      : base( StringTable.bv(), StringTable.bv(), StringTable.bW(), ComponentIcons.ColorComponents, new Guid( StringTable.bw()), StringTable.bX(), null, ComponentCategory.pn)
    {
        ExposureLevel = Grasshopper.Kernel.GH_Exposure.primary;
    }


    protected override void ClearCache()
    {
        previewMeshes.Clear();
        landmarkPoints.Clear();
        landmarkColors.Clear();
        polylines.Clear();
        polylineColors.Clear();
    }

    public override void DrawViewportMeshes(Grasshopper.Kernel.IGH_PreviewArgs args)
    {

        // Hidden or locked components draw no shaded preview.
        if (Hidden || Locked) { return; }
        if (previewMeshes.Count == 0) { return; }

        using Rhino.Display.DisplayMaterial rPPDisplayMaterial = new Rhino.Display.DisplayMaterial();
        // One default display material is shared by every preview mesh and is disposed by the
        // using declaration when the method returns.
        foreach (Mesh previewMesh in previewMeshes)
        {
            if(previewMesh == null) continue;
            args.Display.DrawMeshShaded(previewMesh, rPPDisplayMaterial);
        }

    }

    public override void DrawViewportWires(Grasshopper.Kernel.IGH_PreviewArgs args)
    {
        base.DrawViewportWires(args);
        // polylineColors and landmarkColors are assigned together with polylines and landmarkPoints
        // from the same result, so the index pairs line up.
        for (int i = 0; i < polylines.Count; i++)
        {
            // Each polyline is drawn two pixels thick in the colour at the same index.
            args.Display.DrawPolyline(polylines[i], polylineColors[i], 2);
        }
        for (int j = 0; j < landmarkPoints.Count; j++)
        {
            // Landmarks are drawn as round points of size 6 in their paired colour.
            args.Display.DrawPoint(landmarkPoints[j], Rhino.Display.PointStyle.RoundSimple, 6, landmarkColors[j]);
        }
    }

    protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager inputs)
    {
        // SolveInstance reads this input by name through the same StringTable entry, so the
        // registered name and the lookup must stay in step.
        inputs.AddMeshParameter( StringTable.@as(), StringTable.@as(), StringTable.aT(), Grasshopper.Kernel.GH_ParamAccess.list);
        // Tree access lets mesh i read its own branch {i}; see the GH_Path built in SolveInstance.
        inputs.AddNumberParameter(StringTable.at(), StringTable.at(), StringTable.aU(), Grasshopper.Kernel.GH_ParamAccess.tree);
        int inputIndex = inputs.AddGenericParameter( StringTable.bx(), StringTable.bx(), StringTable.bY(), Grasshopper.Kernel.GH_ParamAccess.list);
        // Optional, so an unconnected input gives an empty list and SolveInstance falls back to an
        // empty VertexValueSet.
        inputs[inputIndex].Optional = true;
    }

    protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager outputs)
    {
        // One MeshGoo per processed mesh, in input order, including meshes whose colour mapping
        // gave no preview mesh.
        outputs.AddGenericParameter( StringTable.b(), StringTable.b(), StringTable.by(), Grasshopper.Kernel.GH_ParamAccess.list);
    }

    protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess access)
    {
       //inputs
        List<Mesh> rPPInMeshes = new List<Mesh>();
        // A missing or empty mesh list stops the solve before anything is produced.
        if (!access.GetDataList( StringTable.@as(), rPPInMeshes) || rPPInMeshes.Count == 0)
        {
            AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.BD());
            return;
        }
        Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number> rPPInValueTree;
        access.GetDataTree( StringTable.at(), out rPPInValueTree);

        List <VertexValueSet> rPPInPaiToMeshData = new List<VertexValueSet>();
        access.GetDataList( StringTable.bx(), rPPInPaiToMeshData);

        List<MeshGoo> rPPOutGoods = new List<MeshGoo>();

        // Any error return inside this loop ends the whole solve, so meshes already processed are
        // not output in that run.
        for (int i = 0; i < rPPInMeshes.Count; i++)
        {
            // Cleaning runs on a copy, so the mesh handed in by the upstream component stays as it was.
            Mesh mesh = rPPInMeshes[i].DuplicateMesh();
            // Branch {i} of the value tree belongs to mesh i; with 3 meshes, branches {0}, {1} and
            // {2} are read.
            Grasshopper.Kernel.Data.GH_Path rPPPath = new Grasshopper.Kernel.Data.GH_Path(i);


            if (!mesh.IsValid)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, StringTable.bZ());
                // An invalid mesh ends the whole solve with a warning instead of skipping just
                // this mesh.
                return;
            }
            int rPPvertexCount = mesh.Vertices.Count;
            int rPPtopologyVertexCount = mesh.TopologyVertices.Count;
            // Welding at an angle of π radians merges vertices across every crease, so each
            // position ends as one vertex. The next calls remove duplicate and unused vertices,
            // then recompute normals and compact the mesh.
            mesh.Weld(Math.PI);
            mesh.Vertices.CombineIdentical(true, true);
            mesh.Vertices.CullUnused();
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            // Topological manifold test whose out values are discarded; a non-manifold mesh stops
            // the solve with an error.
            if (!mesh.IsManifold(true, out var _, out var _))
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.bz());
                return;
            }
            // Every vertex-count check below uses this converted mesh, so value lists must match
            // the cleaned, welded mesh rather than the mesh as given.
            DMesh3 rPPMesh = RhinoMeshConverter.ToDMesh(mesh);

            DMeshGeometry rPPMeshData = new DMeshGeometry();
            rPPMeshData.SetMesh(rPPMesh);

            bool rPPisValueTreeEmpty;
            List<double> rPPValueList = ColorComponentHelpers.BranchValues(rPPInValueTree, rPPPath, StringTable.at(), out rPPisValueTreeEmpty);
            // A single value is broadcast: [0.5] on a 4-vertex mesh becomes [0.5, 0.5, 0.5, 0.5].
            // Any other count that differs from the vertex count is an error.
            if (rPPValueList.Count == 1)
            {
                rPPValueList = Enumerable.Repeat(rPPValueList[0], rPPMesh.VertexCount).ToList();
            }
            else if (rPPValueList.Count != rPPMesh.VertexCount)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.Be() + rPPValueList.Count + StringTable.BF() + rPPMesh.VertexCount + StringTable.Bf());
                return;
            }

            VertexValueSet rPPPaiToMeshDataContainer;
            // Pairing rule for the optional data: none gives an empty set and one item is shared
            // by every mesh. As many items as meshes pairs them by index, and any other count is
            // an error. With one mesh and one item, the shared branch is taken first.
            if (rPPInPaiToMeshData.Count == 0)
            {
                rPPPaiToMeshDataContainer = new VertexValueSet();
            }
            else if (rPPInPaiToMeshData.Count == 1)
            {
                rPPPaiToMeshDataContainer = rPPInPaiToMeshData[0];
            }
            else if (rPPInPaiToMeshData.Count == rPPInMeshes.Count)
            {
                rPPPaiToMeshDataContainer = rPPInPaiToMeshData[i];
            }
            else
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.CA() + rPPInPaiToMeshData.Count + StringTable.Ca()+ rPPInMeshes.Count + StringTable.Bf());
                return;
            }

            // Each of the five channels follows the value list's rule: null or empty means unused,
            // one entry is broadcast, otherwise the count must equal the vertex count. The
            // NotEmpty flags decide later whether the channel is written at all.
            List<double> rPPInRList = rPPPaiToMeshDataContainer.First();
            List<double> rPPRlist = new List<double>();
            bool rPPIsRInLisNotEmpty = rPPInRList != null && rPPInRList.Count > 0;
            if (rPPIsRInLisNotEmpty)
            {
                if (rPPInRList.Count == 1)
                {
                    rPPInRList = Enumerable.Repeat(rPPInRList[0], rPPMesh.VertexCount).ToList();
                }
                else if (rPPInRList.Count != rPPMesh.VertexCount)
                {
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.BH() + rPPInRList.Count + StringTable.Bh() + rPPMesh.VertexCount + StringTable.Bf());
                    return;
                }
            }


            List<double> rPPInGList = rPPPaiToMeshDataContainer.Second();
            bool rPPIsGInLisNotEmpty = rPPInGList != null && rPPInGList.Count > 0;
            List<double> rPPGlist = new List<double>();
            if (rPPIsGInLisNotEmpty)
            {
                if (rPPInGList.Count == 1)
                {
                    rPPInGList = Enumerable.Repeat(rPPInGList[0], rPPMesh.VertexCount).ToList();
                }
                else if (rPPInGList.Count != rPPMesh.VertexCount)
                {
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.CB() + rPPInGList.Count + StringTable.Bh() + rPPMesh.VertexCount + StringTable.Bf());
                    return;
                }
            }
            List<double> rPPInAList = rPPPaiToMeshDataContainer.Third();
            bool rPPIsAInLisNotEmpty = rPPInAList != null && rPPInAList.Count > 0;
            List<double> rPPAlist = new List<double>();
            if (rPPIsAInLisNotEmpty)
            {
                if (rPPInAList.Count == 1)
                {
                    rPPInAList = Enumerable.Repeat(rPPInAList[0], rPPMesh.VertexCount).ToList();
                }
                else if (rPPInAList.Count != rPPMesh.VertexCount)
                {
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.Cb() + rPPInAList.Count + StringTable.Bh() + rPPMesh.VertexCount + StringTable.Bf());
                    return;
                }
            }
            List<double> rPPInMList = rPPPaiToMeshDataContainer.Fourth();
            bool rPPIsMInLisNotEmpty = rPPInMList != null && rPPInMList.Count > 0;
            List<double> rPPMlist = new List<double>();
            if (rPPIsMInLisNotEmpty)
            {
                if (rPPInMList.Count == 1)
                {
                    rPPInMList = Enumerable.Repeat(rPPInMList[0], rPPMesh.VertexCount).ToList();
                }
                else if (rPPInMList.Count != rPPMesh.VertexCount)
                {
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.CC() + rPPInMList.Count + StringTable.Bh() + rPPMesh.VertexCount + StringTable.Bf());
                    return;
                }
            }
            List<double> rPPInYList = rPPPaiToMeshDataContainer.Fifth();
            bool rPPIsYInLisNotEmpty = rPPInYList != null && rPPInYList.Count > 0;
            List<double> rPPYlist = new List<double>();
            if (rPPIsYInLisNotEmpty)
            {
                if (rPPInYList.Count == 1)
                {
                    rPPInYList = Enumerable.Repeat(rPPInYList[0], rPPMesh.VertexCount).ToList();
                }
                else if (rPPInYList.Count != rPPMesh.VertexCount)
                {
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, StringTable.Cc() + rPPInYList.Count + StringTable.Bh() + rPPMesh.VertexCount + StringTable.Bf());
                    return;
                }
            }



            // Vertex colours serve as three float slots per vertex. This first pass packs the
            // value list into x and the first and second channels into y and z, and absent
            // channels stay 0.
            rPPMesh.EnableVertexColors(g4.Vector3f.Zero); 
            // Walks IDs up to MaxVertexID and skips any ID that is not a live vertex.
            for (int vi = 0; vi < rPPMesh.MaxVertexID; vi++)
            {
                if (!rPPMesh.IsVertex(vi)) continue;
                float red = (float)rPPValueList[vi];
                float green = 0;
                float blue = 0;
                if (rPPIsRInLisNotEmpty)
                {
                    green = (float)rPPInRList[vi];
                }
                if (rPPIsGInLisNotEmpty)
                {
                    blue = (float)rPPInGList[vi];
                }
                g4.Vector3f color = new g4.Vector3f(red, green, blue);
                rPPMesh.SetVertexColor(vi, color);
            }


            // The compact copy carries the packed colours, and reading them back in its
            // VertexIndices order gives lists in the stored mesh's vertex order.
            DMesh3 rPPMeshCloneFirst = MeshConverter.CompactCopy(rPPMesh);
            // SetMesh is called again so the geometry data holds the compact copy instead of the
            // mesh set before colouring.
            rPPMeshData.SetMesh(rPPMeshCloneFirst);


            List<double> rPPValueOutList = new List<double>(rPPMeshCloneFirst.VertexCount);  // Pre-allocate space

            foreach (int vii in rPPMeshCloneFirst.VertexIndices())
            {
                g4.Vector3f color = rPPMeshCloneFirst.GetVertexColor(vii);
                rPPValueOutList.Add(color.x);
                // y and z are always collected but only stored when their channel was supplied; z
                // is stored further down with SetSecond.
                rPPRlist.Add(color.y); 
                rPPGlist.Add(color.z);
            }
            rPPMeshData.SetValues(rPPValueOutList);
            if (rPPIsRInLisNotEmpty)
            {
                rPPMeshData.SetFirst(rPPRlist);
            }



            // The second pass reuses the same colour slots for the third, fourth and fifth
            // channels and overwrites the first pass, so the first copy had to be taken before it.
            for (int vi = 0; vi < rPPMesh.VertexCount; vi++)
            {
                if (!rPPMesh.IsVertex(vi)) continue;
              
                
                float mRed = 0;
                float mGreen = 0;
                float mBlue = 0;
                if (rPPIsAInLisNotEmpty)
                {
                    mRed = (float)rPPInAList[vi];
                }
                if (rPPIsMInLisNotEmpty)
                {
                    mGreen = (float)rPPInMList[vi];
                }
                if (rPPIsYInLisNotEmpty)
                {
                    mBlue = (float)rPPInYList[vi];
                }
                g4.Vector3f mColor = new g4.Vector3f(mRed, mGreen, mBlue);
                rPPMesh.SetVertexColor(vi, mColor);
            }


            // This second compact copy only serves to read the three channels back; it is not
            // stored on the geometry data.
            DMesh3 rPPMeshCloneSecond = MeshConverter.CompactCopy(rPPMesh);
            foreach (int vii in rPPMeshCloneSecond.VertexIndices())
            {
                g4.Vector3f mColor = rPPMeshCloneSecond.GetVertexColor(vii);
                rPPAlist.Add(mColor.x);
                rPPMlist.Add(mColor.y);
                rPPYlist.Add(mColor.z);
            }

            if (rPPIsGInLisNotEmpty)
            {
                rPPMeshData.SetSecond(rPPGlist);
            }
            if (rPPIsAInLisNotEmpty)
            {
                rPPMeshData.SetThird(rPPAlist);
            }
            if (rPPIsMInLisNotEmpty)
            {
                rPPMeshData.SetFourth(rPPMlist);
            }
            if (rPPIsYInLisNotEmpty)
            {
                rPPMeshData.SetFifth(rPPYlist);
            }
            rPPMeshData.SetOrientation(Quaterniond.Identity);

            // A 45 degree dihedral threshold is used by every crease search and section build
            // below, and the lock flag is always false in this component.
            double rPPdihedralAngleThresholdInDegree = 45;
            bool rPPisLockAngleFromThreshold = false; 

            bool rPPShouldCalculateAngle = rPPPaiToMeshDataContainer.FindCreases(); 
            bool rPPIslockBothSideAngleFromThreshold = rPPPaiToMeshDataContainer.OtherSide();
            // With crease finding on, ridges are searched first and Build is told whether any
            // crease was found; with the other-side flag set, valleys are searched and Build runs
            // a second time. Without crease finding, Build runs once with no side checked.
            if (rPPShouldCalculateAngle)
            {
                EdgeCreaseProcessor.FindRidges(rPPMeshData, rPPdihedralAngleThresholdInDegree);
                bool rPPIsSideAchecked = rPPMeshData.GetCreases().Count > 0;
                CrossSectionBuilder.Build(rPPMeshData, rPPIsSideAchecked, rPPisLockAngleFromThreshold, rPPdihedralAngleThresholdInDegree);
                if (rPPIslockBothSideAngleFromThreshold)
                {
                    EdgeCreaseProcessor.FindValleys(rPPMeshData, rPPdihedralAngleThresholdInDegree);
                    rPPIsSideAchecked = rPPMeshData.GetCreases().Count > 0;
                    CrossSectionBuilder.Build(rPPMeshData, rPPIsSideAchecked, rPPisLockAngleFromThreshold, rPPdihedralAngleThresholdInDegree);
                }

            }
            else
            {
                bool rPPIsSideAChecked = false;
                CrossSectionBuilder.Build(rPPMeshData, rPPIsSideAChecked, rPPisLockAngleFromThreshold, rPPdihedralAngleThresholdInDegree);
            }
            

            // If every vector from GetSections() is near zero (squared length under 1e-12) the data
            // cannot be used, and the solve ends with an exception rather than a runtime message.
            if (rPPMeshData.GetSections().All(v => v.LengthSquared < 1E-12))
            {
                throw new InvalidOperationException( StringTable.CD());
            }



            // Mapping works on the geometry data after sections are built and takes its colours
            // from landmarkPalette.
            ColorComponentHelpers.ColorMappingResult rPPKeyLineShadedPreeviewResult = ColorComponentHelpers.MapColors(rPPMeshData, landmarkPalette);
            // Without a preview mesh the geometry is still output, but nothing is added to the
            // preview and the landmark and polyline fields keep their previous contents.
            if (rPPKeyLineShadedPreeviewResult.PreviewMesh == null)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, StringTable.Cd() + i + StringTable.CE());
                rPPOutGoods.Add(new MeshGoo(rPPMeshData));
                continue;
            }
            previewMeshes.Add(rPPKeyLineShadedPreeviewResult.PreviewMesh);
            landmarkPoints = rPPKeyLineShadedPreeviewResult.LandmarkPoints;
            landmarkColors = rPPKeyLineShadedPreeviewResult.LandmarkColors;
            polylines = rPPKeyLineShadedPreeviewResult.Polylines;
            polylineColors = rPPKeyLineShadedPreeviewResult.PolylineColors;
            rPPOutGoods.Add(new MeshGoo(rPPMeshData));
        }

        
        // Reached only when every mesh passed its checks; meshes whose mapping gave no preview are
        // included.
        access.SetDataList( StringTable.b(), rPPOutGoods);
    }
}
