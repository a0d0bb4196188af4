/*
 * Rebuilds the meshes of shapes that came out of boolean operations, as a coroutine that settles
 * one candidate per pass until the candidate list is empty or a pass achieves nothing with no MCut
 * retries left. For each candidate it resolves the source shapes, walking down chains of
 * single-source results, then evaluates them and sorts their collision objects into a union set
 * and a merge set. It then runs a CSG union followed by a subtraction, intersection or additive
 * operation, or an MCut boolean, and stores the result as a DataModelMesh before adding the shape
 * to the canvas. The static HasErrorInCSG flag is reset before each operation, set by
 * CsgProgressHandler while the operation runs, and read only after the yield that waits for it.
 * GetShapeById can restore missing sources from undo states; those restored shapes are collected
 * and removed again when the run ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CsgUnityMaster;
using Custom.Tool;
using DataModel;
using CyneRa.Helper;
using CyneRa.Legacy;
using MCut_Dotnet;
using MEC;
using SmartLocalization;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace CyneRa.Utilities
{
    /// <summary>
    /// Holds no state except HasErrorInCSG, so every call to these methods shares that one flag.
    /// </summary>
    public static class LegacyCSGBooleanHelper
    {
        /// <summary>
        /// Set to true by CsgProgressHandler, by a failed union, by a missing CSGObject on the
        /// master and by the empty-mesh path. The code reads it after each CSG yield to decide
        /// whether a candidate counts as built.
        /// </summary>
        public static bool HasErrorInCSG = false;

        // this is slow but also rarely run - hands have not been wrung
        public static IEnumerator GenerateBooleanShapes_Legacy(DesignInfo targetDesign,ShapeCanvas targetCanvas, List<DataModelShape> shapeCandidatesCreatedByBoolean, GameObject parentObject, float currentTime, bool forUndo = false, Action<List<DataModelShape>> onProcessComplete = null)
        {
            // Candidates that a pass could not build. The method logs them, reverts their sources
            // and hands them to onProcessComplete.
            List<DataModelShape> failedShapes = new();
            // IDs of source shapes already evaluated during this run, so a source shared by
            // several candidates, or seen again on a later pass, is evaluated only once.
            List<int> evaluatedShapes = new();
            // Every mesh created during this run. In image-maker mode their caches are deleted at
            // the end.
            List<DataModelMesh> generatedMeshes = new();
            // Shapes restored from undo states, plus results added while forUndo is true. All of
            // them are removed from the canvas when the run ends.
            List<GameObject> tempShapes = new();
            List<GameObject> createdByShapesObjects = new();

            // Offsets to use for retry attempts
            var retryOffsets = new[]
            {
                // Small movements (0.1)
                new Vector3(0.1f, 0.1f, 0.1f),
                new Vector3(-0.1f, 0.1f, 0.1f),
                new Vector3(0.1f, -0.1f, 0.1f),
                new Vector3(-0.1f, -0.1f, 0.1f),
                new Vector3(0.1f, 0.1f, -0.1f),
                new Vector3(-0.1f, 0.1f, -0.1f),

                // Medium movements (0.2)
                2 * new Vector3(0.1f, 0.1f, 0.1f),
                2 * new Vector3(-0.1f, 0.1f, 0.1f),
                2 * new Vector3(0.1f, -0.1f, 0.1f),
                2 * new Vector3(-0.1f, -0.1f, 0.1f),
                2 * new Vector3(0.1f, 0.1f, -0.1f),
                2 * new Vector3(-0.1f, 0.1f, -0.1f),

                // Larger movements (0.3)
                3 * new Vector3(0.1f, 0.1f, 0.1f),
                3 * new Vector3(-0.1f, 0.1f, 0.1f),
                3 * new Vector3(0.1f, -0.1f, 0.1f),
                3 * new Vector3(-0.1f, -0.1f, 0.1f),
                3 * new Vector3(0.1f, 0.1f, -0.1f),
                3 * new Vector3(-0.1f, 0.1f, -0.1f),
                
                // Maximum movements (0.5)
                5 * new Vector3(0.1f, 0.1f, 0.1f),
                5 * new Vector3(-0.1f, 0.1f, 0.1f),
                5 * new Vector3(0.1f, -0.1f, 0.1f),
                5 * new Vector3(-0.1f, -0.1f, 0.1f),
                5 * new Vector3(0.1f, 0.1f, -0.1f),
                5 * new Vector3(-0.1f, 0.1f, -0.1f),
                
                // Boundary movements (1.1)  
                new Vector3(1.1f, 1.1f, 1.1f),
                new Vector3(-1.1f, 1.1f, 1.1f),
                new Vector3(1.1f, -1.1f, 1.1f),
                new Vector3(-1.1f, -1.1f, 1.1f),
                new Vector3(1.1f, 1.1f, -1.1f),
                new Vector3(-1.1f, 1.1f, -1.1f),
            };

            // This will store how many retries have been attempted for each shape
            Dictionary<int, int> retryIndices = new();
            
            // Each pass either settles exactly one candidate and removes it, or finds none ready.
            // A pass that settles nothing ends the loop unless some MCut retry is still pending.
            while (shapeCandidatesCreatedByBoolean.Count > 0)
            {
                // Stays null when every candidate in the pass was skipped with continue, which is
                // what sends control to the retry check below the inner loop.
                DataModelShape generated = null;
                GameObject generatedObject = null;
                
                // we might need to remove elements from the list, so a simple foreach is not enough
                for (int si = 0; si < shapeCandidatesCreatedByBoolean.Count; si++)
                {
                    // Within one pass, a candidate whose sources are not yet ready is skipped with
                    // continue and the next one is tried. The first candidate that is built,
                    // emptied or failed ends the pass with break.
                    var tempTargetDataModelShapeCreatedByBoolean = shapeCandidatesCreatedByBoolean[si];
                    
                    // The shape whose modifier decides the operation. It comes from booleanMaster,
                    // or else from the first source that carries a CSG modifier.
                    GameObject master = null;
                    List<ViewShape> viewShapesToMerge = new();
                    
                    // recurs through csg chains until no boolean shapes with csg type are left
                    var tempPos = string.Empty;
                    // Also returns the MCut version type, which is passed to MultiCCBoolean later
                    // in this method.
                    var wasCreatedByMCut = targetCanvas.GetMCutShapeCreationInfo(tempTargetDataModelShapeCreatedByBoolean, out var tempTargetMCutVersionType);
                    var createdByShapes = tempTargetDataModelShapeCreatedByBoolean.GetCreatedByShapesOnly(wasCreatedByMCut);
                    // A result made from a single source is replaced by that source's own sources,
                    // repeatedly. For example, if shape 30 was created from [20] and 20 from [5,
                    // 6], createdByShapes becomes [5, 6]. The walk stops at a level with zero or
                    // several sources, at a source that cannot be found, or at one without a
                    // createdByShapes list.
                    while (createdByShapes.Count == 1)
                    {
                        var tempShape = GetShapeById(targetCanvas, createdByShapes[0], forUndo, parentObject, tempShapes);
                        if (tempShape == null)
                        {
                            break;
                        }
                        
                        // search deeper or break
                        var viewShape = tempShape.GetComponent<ViewShape>();
                        if (viewShape == null || viewShape.dataModelShape.modelBase.createdByShapes == null)
                        {
                            break;
                        }
                        
                        createdByShapes = viewShape.dataModelShape.GetCreatedByShapesOnly(wasCreatedByMCut);
                    }
                    foreach (var tempId in createdByShapes)
                    {
                        tempPos += tempId + "-";
                    }
                    
                    // A booleanMaster of 0 means none is stored, so the master is instead chosen
                    // from the sources in the loop below.
                    if (tempTargetDataModelShapeCreatedByBoolean.modelBase.booleanMaster != 0)
                    {
                        master = GetShapeById(targetCanvas, tempTargetDataModelShapeCreatedByBoolean.modelBase.booleanMaster, forUndo, parentObject, tempShapes); 
                    }

                    // A source that cannot be resolved, or that has no ViewShape, is skipped here.
                    // The count check further down then defers the whole candidate.
                    foreach (var compid in createdByShapes)
                    {
                        var shape = GetShapeById(targetCanvas, compid, forUndo, parentObject, tempShapes);
                        if (shape == null || shape.GetComponent<ViewShape>() == null)
                        {
                            continue;
                        }

                        createdByShapesObjects.Add(shape);
                        var tempFoundViewShape = shape.GetComponent<ViewShape>();
                        viewShapesToMerge.Add(tempFoundViewShape);
                        if (master == null && tempFoundViewShape.dataModelShape.GetCSGType() != ModifierType.NONE)
                        {
                            master = tempFoundViewShape.gameObject;
                        }

                        // CSG and MCut both work on collisionObject, so every source needs one
                        // before it is evaluated or sorted.
                        if (tempFoundViewShape.collisionObject == null)
                        {
                            tempFoundViewShape.CreateCollisionMesh();
                        }

                        if (evaluatedShapes.Contains(tempFoundViewShape.dataModelShape.modelBase.shapeID))
                        {
                            continue;
                        }

                        evaluatedShapes.Add(tempFoundViewShape.dataModelShape.modelBase.shapeID);
                        
                        // Waits for the source's evaluation coroutine at currentTime to finish
                        // before its collision object is used.
                        yield return tempFoundViewShape.EvaluateShapeCo(currentTime, true, true);

                        // If the shape wasn't created by MCut we need to add a CSGObject. Note: we don't add these for the main shape itself, that logic happens elsewhere.
                        if (!wasCreatedByMCut && tempFoundViewShape.collisionObject.GetComponent<CSGObject>() == null)
                        {
                            tempFoundViewShape.collisionObject.AddComponent<CSGObject>();
                        }
                    }

                    // No master was found among resolvable sources, so the candidate stays in the
                    // list and may succeed on a later pass.
                    if (master == null && viewShapesToMerge.Count > 0)
                    {
                        continue;
                    }

                    // Any source that did not resolve defers the candidate. A candidate with no
                    // sources at all passes this check but builds nothing and so ends up in
                    // failedShapes.
                    if (createdByShapes.Count != viewShapesToMerge.Count)
                    {
                        continue;
                    }

                    var createdShape = false;
                    var skipShape = false;
                    // Cleared per candidate so that an error from an earlier candidate does not
                    // block this one.
                    HasErrorInCSG = false;
                    if (createdByShapes.Count > 0)
                    {
                        // Not null here, because a non-empty createdByShapes equals the number of
                        // view shapes found, and the check above skips candidates with sources but
                        // no master.
                        var masterViewShape = master.GetComponent<ViewShape>();
                        // A master without a collision object also gets a CSGObject. One that
                        // already had a collision object but no CSGObject leaves masterCsgObject
                        // null, which the non-MCut path reports as an error.
                        if (masterViewShape.collisionObject == null)
                        {
                            masterViewShape.CreateCollisionMesh();
                            masterViewShape.collisionObject.AddComponent<CSGObject>();
                        }

                        var masterCsgObject = masterViewShape.collisionObject.GetComponent<CSGObject>();
                        var modifierType = masterViewShape.dataModelShape.GetCSGType();

                        // An explicit booleanStyleMaster is used as found. When booleanStyleMaster
                        // is 0, the loop below picks the largest qualifying source instead.
                        ViewShape styleMasterViewShape = null;
                        var styleMasterObject = targetCanvas.GetExistingShapeFromCanvasById(tempTargetDataModelShapeCreatedByBoolean.modelBase.booleanStyleMaster);
                        if (styleMasterObject != null)
                        {
                            styleMasterViewShape = styleMasterObject.GetComponent<ViewShape>();
                        }

                        // Compares squared bounds diagonals. For example, a bounds size of (3, 4,
                        // 0) scores 25 and replaces a smaller earlier score.
                        float largestViewShapeSize = 0;
                        List<GameObject> objectsToMerge = new();
                        List<GameObject> objectsToUnion = new();

                        CSGObject unionMaster = null;

                        // Store original scales before union processes them
                        var viewShapesOrigScale = new List<Vector3>();
                        // In a single walk this records each source's scale for restoring later,
                        // picks the style master by size, and sorts each collision object into the
                        // union list or the merge list.
                        for (var i = 0; i < viewShapesToMerge.Count; i++)
                        {
                            var viewShape = viewShapesToMerge[i];
                            viewShapesOrigScale.Add(viewShape.transform.localScale);

                            // the biggest shape is the best candidate for the new mesh 
                            if (tempTargetDataModelShapeCreatedByBoolean.modelBase.booleanStyleMaster == 0)
                            {
                                var skipBecauseOfInDifference = modifierType == ModifierType.DIFFERENCE && viewShape == masterViewShape; // subtract shapes do not count for size
                                var skipBecauseOfIntersect = modifierType == ModifierType.INTERSECT && styleMasterViewShape != null && styleMasterViewShape != masterViewShape && viewShape.dataModelShape.modelBase.isGroupKing == false; // first shape in cut chain might not have the right size and position
                                // For a UNION whose style master is a group king, only the master
                                // itself is measured, so a larger member cannot take over as style
                                // master.
                                if (!skipBecauseOfInDifference && !skipBecauseOfIntersect 
                                    // since the priority isn't important for unions, we'll try and force the group king's mesh
                                    && (!(modifierType == ModifierType.UNION && styleMasterViewShape != null && styleMasterViewShape.dataModelShape.modelBase.isGroupKing == true) || viewShape == masterViewShape)
                                    )
                                {
                                    var viewShapeBounds = ShapeManager.Instance.RendererBoundsFromMeshBounds(viewShape);
                                    var curSizeSqrMagn = viewShapeBounds.size.sqrMagnitude;
                                    if (curSizeSqrMagn > largestViewShapeSize)
                                    {
                                        styleMasterViewShape = viewShape;
                                        var b = ShapeManager.Instance.RendererBoundsFromMeshBounds(viewShape);
                                        var size = b.size;
                                        largestViewShapeSize = size.sqrMagnitude;
                                    }
                                }
                            }

                            // When the master belongs to a group, members of that same group, the
                            // master included, go to the union list and every other source goes to
                            // the merge list. The master's CSGObject then becomes the union
                            // master.
                            if (!string.IsNullOrEmpty(masterViewShape.dataModelShape.modelBase.groupUID))
                            {
                                if (viewShape.dataModelShape.modelBase.groupUID == masterViewShape.dataModelShape.modelBase.groupUID)
                                {
                                    objectsToUnion.Add(viewShape.collisionObject);
                                }
                                else
                                {
                                    objectsToMerge.Add(viewShape.collisionObject);
                                }

                                // Check if this shape is the union master
                                if (viewShape == masterViewShape)
                                {
                                    unionMaster = viewShape.collisionObject.GetComponent<CSGObject>();
                                }
                            }
                            else if (viewShape != masterViewShape && !string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.groupUID))
                            {
                                objectsToUnion.Add(viewShape.collisionObject);
                            }
                            else
                            {
                                objectsToMerge.Add(viewShape.collisionObject);
                            }
                        }
                        
                        // Every later transform and mesh step needs a style master, so the CSG
                        // master is used as a fallback.
                        if (styleMasterViewShape == null)
                        {
                            DebugLogUtils.LogErrorRelease("style master not found - using csg master");
                            styleMasterViewShape = masterViewShape;
                        }


                        // Set if any source uses CGAL, in which case the union PerformCSG call
                        // below is skipped.
                        var usingCGAL = false;
                        var groupUid = masterViewShape.dataModelShape.modelBase.groupUID;

                        var tempTargetShapesToMerge = new List<GameObject>(); // the ones to use CSG for
                        var allMergeTargets = new List<GameObject>();

                        tempTargetShapesToMerge.Add(masterViewShape.collisionObject);

                        foreach (var viewShape in viewShapesToMerge)
                        {
                            if (viewShape != masterViewShape)
                            {
                                if (viewShape != null && viewShape.dataModelShape.GetCSGType() != ModifierType.NONE)
                                {
                                    tempTargetShapesToMerge.Add(viewShape.collisionObject);
                                }
                                else
                                {
                                    allMergeTargets.Add(viewShape.collisionObject);
                                }
                            }

                            if (viewShape.dataModelShape.IsUsingCGAL())
                            {
                                usingCGAL = true;
                            }
                        }
                        
                        // A mesh already loaded under the candidate's meshUID is reused as-is. The
                        // CSG steps and CreateMeshFromBoolean are both skipped, but the shape is
                        // still added to the canvas.
                        if (MeshManager.Instance.GetMeshData(tempTargetDataModelShapeCreatedByBoolean.modelBase.meshUID) != null)
                        {
                            createdShape = true; // had before, no need to generate
                        }
                        else if (createdByShapes.Count > 0)
                        {
                            // Reached when every source landed in the union list. If none of their
                            // owners carries a CSG modifier, the master is given INTERSECT, and
                            // the union list becomes the merge list so that only the single main
                            // operation runs.
                            if (objectsToMerge.Count == 0)
                            {
                                // there's nothing to merge with (basically just two union shapes and no cut shapes)
                                var canForceMerge = true;
                                foreach (var viewShape in objectsToUnion)
                                {
                                    var otherViewShape = viewShape.transform.parent.GetComponent<ViewShape>();
                                    if (otherViewShape != null && otherViewShape.dataModelShape.GetCSGType() != ModifierType.NONE)
                                    {
                                        canForceMerge = false;
                                    }
                                }
                                if (canForceMerge)
                                {
                                    masterViewShape.dataModelShape.AddModifier(ModifierType.INTERSECT);
                                }
                                objectsToMerge.AddRange(objectsToUnion);
                                objectsToUnion.Clear();
                            }

                            var unionedGroup = false;
                            // Two or more union operands are first combined additively into the
                            // union master, which then joins the merge list as one operand. Zero
                            // or one operand is moved straight into the merge list.
                            if (objectsToUnion.Count >= 2)
                            {
                                if (unionMaster == null)
                                {
                                    unionMaster = objectsToUnion[0].GetComponent<CSGObject>();
                                }

                                // Removed from the operand list so the union master is not
                                // combined with itself.
                                objectsToUnion.Remove(unionMaster.gameObject);
                                
                                try
                                {
                                    HasErrorInCSG = false;
                                    if (!usingCGAL)
                                    {
                                        // CsgProgressHandler may set HasErrorInCSG while this
                                        // runs, so the flag is checked only after the yield has
                                        // completed.
                                        yield return unionMaster.PerformCSG(CsgOperation.ECsgOperation.CsgOper_Additive,
                                            objectsToUnion.ToArray(), CsgProgressHandler);
                                    }
                                }
                                finally
                                {
                                    // The union master joins the merge list whether or not the
                                    // union reported an error.
                                    if (!HasErrorInCSG)
                                    {
                                        unionedGroup = true;
                                    }

                                    objectsToMerge.Add(unionMaster.gameObject);
                                }

                                // A failed union leaves HasErrorInCSG true, which skips the whole
                                // main operation for this candidate.
                                if (!unionedGroup)
                                {
                                    HasErrorInCSG = true;
                                    DebugLogUtils.LogErrorRelease("Error performing CSG union");
                                }
                            }
                            else
                            {
                                foreach (var viewShape in objectsToUnion)
                                {
                                    objectsToMerge.Add(viewShape);
                                }
                            }

                            if (!HasErrorInCSG)
                            {
                                try
                                {
                                    // we haven't set the own modifier but have found a difference/intersection
                                    if (masterViewShape.dataModelShape.GetCSGType() == ModifierType.NONE)
                                    {
                                        masterViewShape.dataModelShape.AddModifier(ModifierType.INTERSECT);
                                    }

                                    // all the shapes we want to merge have a modifier
                                    var allShapesAreUnion = true;
                                    // Counts only merge objects whose parent ViewShape has no CSG
                                    // modifier. Objects whose parent has no ViewShape never clear
                                    // the flag.
                                    foreach (var viewShape in objectsToMerge)
                                    {
                                        var otherViewShape = viewShape.transform.parent.GetComponent<ViewShape>();
                                        if (otherViewShape != null && otherViewShape.dataModelShape.GetCSGType() == ModifierType.NONE)
                                        {
                                            allShapesAreUnion = false;
                                        }
                                    }
                                    // Every operand is a modifier shape, so nothing remains. An
                                    // empty mesh is saved under the candidate's meshUID, and all
                                    // sources are removed from dataShapes and ShapesDict and
                                    // destroyed. Setting HasErrorInCSG here keeps
                                    // CreateMeshFromBoolean from running, while createdShape still
                                    // adds the candidate to the canvas.
                                    if (allShapesAreUnion)
                                    {
                                        // an empty mesh represents a completely removed body so it exists for serialize/deserialize purposes
                                        DataModelMesh dataModelMesh = new DataModelMesh();
                                        dataModelMesh.uniqueID = tempTargetDataModelShapeCreatedByBoolean.modelBase.meshUID;
                                        dataModelMesh.ownerID = SocialManager.Instance.m_nUserID;
                                        dataModelMesh.ownerName = SocialManager.Instance.m_sUsername;
                                        dataModelMesh.meshName = "EmptyMeshCreatedByCSG";
                                        dataModelMesh.SetLocalisedName(dataModelMesh.meshName);
                                        dataModelMesh.meshType = MeshType.SHAPE2D;
                                        dataModelMesh.isBaseDataLoaded = true;
                                        dataModelMesh.attachmentPoints = new Vector3[] { };
                                        dataModelMesh.attachmentRotations = new Vector3[] { };
                                        dataModelMesh.initialScale = 1;
                                        dataModelMesh.isGenerated = true;
                                        Vector3[] meshVertices = new Vector3[] { };
                                        dataModelMesh.vertices = meshVertices;
                                        Vector2[] meshUvs = new Vector2[] { };
                                        dataModelMesh.uv = meshUvs;
                                        int[] meshTriangles = new int[] { };
                                        dataModelMesh.triangles = meshTriangles;
                                        dataModelMesh.Save();
                                        generatedMeshes.Add(dataModelMesh);
                                        createdShape = true;
                                        skipShape = true;
                                        HasErrorInCSG = true;
                                        objectsToUnion.Clear();
                                        foreach (var id in createdByShapes)
                                        {
                                            GameObject existingShapeFromCanvasById;
                                            existingShapeFromCanvasById = targetCanvas.GetExistingShapeFromCanvasById(id);
                                            targetCanvas.dataShapes.Remove(existingShapeFromCanvasById.GetComponent<ViewShape>().dataModelShape);
                                            targetCanvas.ShapesDict.Remove(id);
                                            GameObject.Destroy(existingShapeFromCanvasById);
                                        }
                                        // The same candidate is also passed to Remove after the
                                        // pass, where List.Remove simply returns false because it
                                        // is already gone.
                                        shapeCandidatesCreatedByBoolean.Remove(tempTargetDataModelShapeCreatedByBoolean);
                                    }
                                    else
                                    {
                                        // Maps the master's modifier to an operation: DIFFERENCE
                                        // gives subtraction, INTERSECT gives intersection, and
                                        // anything else gives an additive operation.
                                        var operationType = masterViewShape.dataModelShape.GetCSGType() == ModifierType.DIFFERENCE
                                            ? CsgOperation.ECsgOperation.CsgOper_Subtraction
                                            :
                                            (masterViewShape.dataModelShape.GetCSGType() == ModifierType.INTERSECT
                                                ? CsgOperation.ECsgOperation.CsgOper_Intersection
                                                : CsgOperation.ECsgOperation.CsgOper_Additive);

                                        if (!wasCreatedByMCut && masterCsgObject == null)
                                        {
                                            HasErrorInCSG = true;
                                            DebugLogUtils.LogErrorRelease("  " + master.name + "'s" +
                                                                       " collisionObject has no CSGObject");
                                        }
                                        else if (wasCreatedByMCut)
                                        {
                                            // In MCut mode the master is the cutter. The first
                                            // merge object whose owning ViewShape differs from the
                                            // master supplies the target meshes.
                                            var cutViewShape = masterViewShape;
                                            var mCutObjs = cutViewShape.GetMCutObjs();

                                            // slightly unoptimized code that looks for the other viewshape among objectsToMerge (all but one will)
                                            MCutInput[] targetMCutObjs = null;
                                            ViewShape sourceViewShape = null;
                                            foreach (var gameObject in objectsToMerge)
                                            {
                                                sourceViewShape = gameObject != null ? gameObject.transform.parent.GetComponent<ViewShape>() : null;
                                                if (sourceViewShape != cutViewShape && sourceViewShape != null)
                                                {
                                                    targetMCutObjs = sourceViewShape.GetMCutObjs();
                                                    break;
                                                }
                                            }

                                            if (targetMCutObjs == null)
                                            {
                                                DebugLogUtils.LogErrorRelease("source object not found in MCut merge with " + master.name);
                                            }
                                            else
                                            {
                                                // Uses Intersection when the master's modifier, read
                                                // before any INTERSECT was added above, is
                                                // INTERSECT. Every other value uses ANotB, which
                                                // removes the cutter from the target.
                                                var tempHandle = MCutController.Instance.MultiCCBoolean(targetMCutObjs, mCutObjs, modifierType == ModifierType.INTERSECT ? McutOperationType.Intersection : McutOperationType.ANotB, tempTargetMCutVersionType);
                                                // Checks once per frame until the MCut job stops
                                                // running.
                                                while (tempHandle.IsRunning)
                                                {
                                                    yield return null;
                                                }
                                                
                                                // An empty coroutineError counts as success. Each
                                                // result mesh becomes a DataModelMesh in the
                                                // source's transform space under the candidate's
                                                // meshUID.
                                                if (string.IsNullOrEmpty(MCutController.coroutineError))
                                                {
                                                    
                                                    // Numbers results from 1, counting only meshes that
                                                    // are kept. Source 5 cut by 6 with two valid results
                                                    // gives "5-6_1" and "5-6_2", and a null result in
                                                    // between uses no number.
                                                    var meshCounter = 1;
                                                    for (var i = 0; i < MCutController.ProcessedMeshResults.Count; i++)
                                                    {
                                                        var result = MCutController.ProcessedMeshResults[i];
                                                        
                                                        if (result.TriangulatedMesh == null)
                                                        {
                                                            DebugLogUtils.LogErrorRelease("Mesh null from mcut");
                                                        }else if (result.TriangulatedMesh.vertices == null)
                                                        {
                                                            DebugLogUtils.LogErrorRelease("Mesh vertices null from mcut");
                                                        }
                                                        else
                                                        {
                                                            var dataModelMesh = CanvasHelper.CreateDataModelMeshFromNativeMesh(sourceViewShape.dataModelShape.modelBase.shapeID + "-" + cutViewShape.dataModelShape.modelBase.shapeID + "_" + meshCounter++, 
                                                                sourceViewShape.transform, result.TriangulatedMesh, result.MeshDoubleVerts, result.MeshIndices, tempTargetDataModelShapeCreatedByBoolean.modelBase.meshUID, "");
                                                            if (dataModelMesh != null)
                                                            {
                                                                generatedMeshes.Add(dataModelMesh);
                                                            }

                                                            // A success clears the candidate's retry entry, so
                                                            // it no longer keeps the outer loop alive.
                                                            if (retryIndices.ContainsKey(tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID))
                                                            {
                                                                retryIndices.Remove(tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    DebugLogUtils.LogErrorRelease("MCut failed - meshes " + (MCutController.ProcessedMeshResults != null ? MCutController.ProcessedMeshResults.Count : 0));
                                                    
                                                    // The first failure stores -1, so the increment
                                                    // below yields index 0, which is the first offset.
                                                    if (!retryIndices.ContainsKey(tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID))
                                                    {
                                                        retryIndices.Add(tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID, -1);
                                                    }

                                                    // We track which retry we're at for this shape
                                                    retryIndices[tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID]++;
                                                    var retryIndex = retryIndices[tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID];
                                                    
                                                    // If we haven't tried all our offsets yet, try again
                                                    if (retryIndex < retryOffsets.Length)
                                                    {
                                                        // Only one offset is ever applied at a time. Retry 0
                                                        // adds (0.1, 0.1, 0.1), and retry 1 undoes that and
                                                        // adds (-0.1, 0.1, 0.1). Once the index reaches the
                                                        // 30 entries of retryOffsets, no further retry is
                                                        // made.
                                                        if (retryIndex > 0)
                                                        {
                                                            cutViewShape.transform.position -= retryOffsets[retryIndex - 1];
                                                        }

                                                        cutViewShape.transform.position += retryOffsets[retryIndex];

                                                        // Don't mark as processed so it will be tried again 
                                                        continue;
                                                    }
                                                }
                                            }
                                            sourceViewShape = null;
                                        }
                                        else
                                        {
                                            // The non-MCut path subtracts, intersects or adds
                                            // every merge operand into the master's CSGObject and
                                            // waits for it to finish.
                                            yield return masterCsgObject.PerformCSG(operationType, objectsToMerge.ToArray(),
                                                CsgProgressHandler, false);
                                        }
                                    }
                                }
                                finally
                                {
                                    // Any path that leaves HasErrorInCSG false counts as built.
                                    // The MCut branch never sets the flag itself.
                                    if (!HasErrorInCSG)
                                    {
                                        createdShape = true;
                                    }
                                }

                            }

                            // Only the CSGObject path needs its result copied out of the master's
                            // collision mesh. MCut already produced meshes, and the empty-mesh
                            // path saved its own.
                            if (createdShape && !skipShape && !wasCreatedByMCut)
                            {
                                var mesh = CreateMeshFromBoolean(masterViewShape, styleMasterViewShape, createdByShapes, tempTargetDataModelShapeCreatedByBoolean.modelBase.meshUID);
                                if (mesh != null)
                                {
                                    generatedMeshes.Add(mesh);
                                }
                            }
                        }

                        // fix positions if scene loaded is of an old version that didn't have sphere boolean fine-tuning 
                        if (targetDesign.appVersion != null && targetDesign.appVersion.StartsWith("v3"))
                        {
                            // Turns "v3.8.5" into 3.85 by taking the major digit and joining the
                            // remaining digits with the dots removed. Since 3.85 < 3.86 the
                            // correction applies, while "v3.8.6" gives 3.86 and is left alone.
                            var sceneVersion = targetDesign.appVersion != null && targetDesign.appVersion.Length > 3
                                ? float.Parse(targetDesign.appVersion.Substring(1, 1) + "." + targetDesign.appVersion.Substring(3).Replace(".", ""), CultureInfo.InvariantCulture)
                                : 0f;
                            if(sceneVersion < 3.86f) // apply to all scenes from 3.8.5 and earlier
                            {
                                var matrix = styleMasterViewShape.transform.worldToLocalMatrix * masterViewShape.transform.localToWorldMatrix;
                                // Multiplying a Vector3 by a Matrix4x4 converts it to a Vector4
                                // with w = 0, so oldPos is zero. Meanwhile MultiplyPoint returns
                                // the translation, making delta the negated offset of the master
                                // relative to the style master.
                                Vector3 oldPos = matrix * Vector3.zero;
                                var newPos = matrix.MultiplyPoint(Vector3.zero);
                                var delta = oldPos - newPos;
                                tempTargetDataModelShapeCreatedByBoolean.ModifyExtraTransformMatrix(currentTime, Matrix4x4.Translate(delta));
                            }
                        }

                        if (SocialManager.Instance.isImageMaker)
                        {
                            // Image-maker mode stores the style master's world-to-local matrix on
                            // the candidate.
                            tempTargetDataModelShapeCreatedByBoolean.booleanTransformMatrix = styleMasterViewShape.transform.worldToLocalMatrix;
                        }

                        // Restore original scales to master view shapes
                        for (var i = 0; i < viewShapesToMerge.Count; i++)
                        {
                            // The indices match, because viewShapesOrigScale was filled from
                            // viewShapesToMerge in the same order.
                            viewShapesToMerge[i].transform.localScale = viewShapesOrigScale[i];
                        }
                        
                        styleMasterViewShape = null;
                        unionMaster = null;
                    }
                    
                    // This is set even if the build failed, and the candidate is then removed
                    // from the list after the pass.
                    generated = tempTargetDataModelShapeCreatedByBoolean;
                    if (createdShape)
                    {
                        // Records the ID as a boolean result and adds the shape to the canvas. In
                        // undo mode the object is also kept in tempShapes, so it is removed again
                        // at the end.
                        targetCanvas.ShapeIDsCreatedByBoolean.Add(tempTargetDataModelShapeCreatedByBoolean.modelBase.shapeID);
                        generatedObject = targetCanvas.AddShapeWithDataShape_Legacy(tempTargetDataModelShapeCreatedByBoolean, parentObject, false, false, true, true, 0f, false);
                        if (forUndo)
                        {
                            tempShapes.Add(generatedObject);
                        }
                        break; // don't check rest of shapes - we know they're not good and will try again
                    }
                    
                    if (skipShape)
                    {
                        break;
                    }
                    // The failure is recorded and the pass ends right away. The shape is removed
                    // from the list after the pass, so the remaining candidates are tried on
                    // later passes.
                    failedShapes.Add(tempTargetDataModelShapeCreatedByBoolean);
                    break;
                }

                // Settled candidates are removed here, outside the inner loop, so the for index is
                // never disturbed by the removal.
                if (generated != null)
                {
                    shapeCandidatesCreatedByBoolean.Remove(generated);
                    
                    // This shape was settled, whether built or failed, so we don't need to look at this one anymore.
                    // We keep the retryIndices data for any shapes in the group that may have failed in future passes.
                }
                else
                {
                    // Check if any retries are still pending
                    var hasRetriesRemaining = false;
                    // A shape still has a retry left while its index is below Length. Shapes
                    // that never failed in MCut have no entry, so if none did, a pass with no
                    // result ends the whole loop.
                    foreach (var retry in retryIndices.Where(retry => retry.Value < retryOffsets.Length))
                    {
                        hasRetriesRemaining = true;
                        break;
                    }
                    
                    // With no result and no retry pending, another pass could only repeat the same
                    // outcome, so the loop stops and any candidates left are not reported as
                    // failed.
                    if (!hasRetriesRemaining)
                    {
                        break;
                    }
                }

                // let the process run again on failed ones
                generated = null;
                generatedObject = null;

            }

            // Removes every shape restored from undo states or added in undo mode, then empties
            // the list.
            foreach (var temp in tempShapes.ToArray())
            {
                targetCanvas.RemoveShape(temp, false);
            }

            tempShapes.Clear();

            // Meshes generated in image-maker mode have their caches deleted once the run ends.
            if(SocialManager.Instance.isImageMaker)
            {
                foreach (var m in generatedMeshes)
                {
                    m.DeleteCache();
                }
            }

            // Each failure is logged with its raw createdByShapes list, not the resolved chain.
            // Outside image-maker mode each source on the canvas loses its merged flag and CSG
            // modifier and is re-evaluated, so it appears as a plain shape again.
            if (failedShapes.Count > 0)
            {
                DebugLogUtils.LogErrorRelease("Failed to generate all shapes - " + failedShapes.Count);
                foreach (var shape in failedShapes)
                {
                    // ReSharper disable once RedundantAssignment
                    var createdByPos = string.Empty;
                    createdByPos += shape.modelBase.shapeID + " created by ";
                    foreach (var tempId in shape.modelBase.createdByShapes)
                    {
                        createdByPos += tempId + "-";
                        if (!SocialManager.Instance.isImageMaker)
                        {
                            var sourceObject = targetCanvas.GetExistingShapeFromCanvasById(tempId);
                            if (sourceObject != null)
                            {
                                var viewShape = sourceObject.GetComponent<ViewShape>();
                                viewShape.dataModelShape.modelBase.wasMergedByBoolean = false;
                                viewShape.dataModelShape.RemoveModifier(viewShape.dataModelShape.GetCSGType());
                                viewShape.EvaluateShape(currentTime, false, false);
                            }
                        }
                    }
                    DebugLogUtils.LogErrorRelease(createdByPos);
                }
            }
            // Always called when a callback is given, with an empty list when every candidate was
            // settled.
            onProcessComplete?.Invoke(failedShapes);
        }

        /// <summary>
        /// Progress callback for PerformCSG that ignores the progress value and always returns
        /// true. On error it logs the failure, shows the localized boolean-failure message and sets
        /// HasErrorInCSG, which the caller reads after its yield.
        /// </summary>
        private static bool CsgProgressHandler(float progress, bool error)
        {
            if (error)
            {
                DebugLogUtils.LogErrorRelease("Got fail from CSG code in ShapeManager");
                ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), "");
                HasErrorInCSG = true;
            }

            return true;
        }

        /// <summary>
        /// Looks in the canvas dictionary first. With includeUndo it scans undo states from newest
        /// to oldest, deserializes the first matching state that has data, adds it to the canvas
        /// and appends it to tempShapes, so tempShapes must be non-null on that path. States with
        /// empty buffers are logged and skipped, and null is returned when nothing matches.
        /// </summary>
        public static GameObject GetShapeById(ShapeCanvas targetCanvas, int shapeId, bool includeUndo = false, GameObject parentObject = null, List<GameObject> tempShapes = null)
        {
            if (targetCanvas.ShapesDict.ContainsKey(shapeId))
            {
                return targetCanvas.ShapesDict[shapeId];
            }
            else if(includeUndo)
            {
                // step backwards through the undo chain to try and find the shape
                for (var i = targetCanvas.undoStates.Count-1; i >= 0; i--)
                {
                    var undostate = targetCanvas.undoStates[i];
                    foreach (var s in undostate.shapeStatesList)
                    {
                        if (s.shapeID == shapeId)
                        {
                            if (s.bufferDataModelShape == null || s.bufferDataModelShape.Length == 0)
                            {
                                DebugLogUtils.LogErrorRelease("REPLAY: redostate DMS has no data: " + s.shapeID +
                                                           ". How did this happen?");
                            }
                            else
                            {
                                var sDMS = new DataModelShape();
                                sDMS.DoDeserialize(s.bufferDataModelShape);
                                var shp = targetCanvas.AddShapeWithDataShape_Legacy(sDMS, parentObject, false, false, true, true, 0f, false);
                                tempShapes.Add(shp);
                                return shp;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the CSG result held in the master's meshForCollision into a new saved
        /// DataModelMesh expressed in the style master's local space. It is named from the source
        /// IDs, so [5, 6] gives "5-6-", and an empty uid falls back to a new GUID.
        /// </summary>
        [Obsolete]
        public static DataModelMesh CreateMeshFromBoolean(ViewShape csgMasterViewShape, ViewShape styleMasterViewShape, List<int> createdByShapes, string uid = "")
        {
            var createdByPos = "";
            foreach (var tempId in createdByShapes)
            {
                createdByPos += tempId + "-";
            }
            var dataModelMesh = new DataModelMesh();
            dataModelMesh.uniqueID = !string.IsNullOrEmpty(uid) ? uid : SocialManager.Instance.GenerateGUID();
            dataModelMesh.ownerID = SocialManager.Instance.m_nUserID;
            dataModelMesh.ownerName = SocialManager.Instance.m_sUsername;
            dataModelMesh.meshName = createdByPos;
            dataModelMesh.SetLocalisedName(dataModelMesh.meshName);
            dataModelMesh.meshType = MeshType.SHAPE2D;
            dataModelMesh.isBaseDataLoaded = true;
            dataModelMesh.attachmentPoints = new Vector3[] { };
            dataModelMesh.attachmentRotations = new Vector3[] { };
            dataModelMesh.initialScale = 1;
            dataModelMesh.isGenerated = true;

            // deep copy
            var tempVerts = new Vector3[csgMasterViewShape.meshForCollision.vertices.Length];
            Array.Copy(csgMasterViewShape.meshForCollision.vertices, tempVerts, csgMasterViewShape.meshForCollision.vertices.Length);

            // the vertices of the CSG mesh are in their own world space - so we need to transform into local space of the style master
            if (csgMasterViewShape.dataModelShape.IsUsingCGAL())
            {
                // The CGAL path removes only the style master's world position and rotation, so
                // the vertices keep world scale. The other path uses the full worldToLocalMatrix,
                // which also divides out scale: with a style master at scale 2, a vertex 1 unit
                // away stays at 1 on the CGAL path but becomes 0.5 on the other.
                var styleMasterMatrix = Matrix4x4.TRS(styleMasterViewShape.transform.position, styleMasterViewShape.transform.rotation, Vector3.one);
                var styleMatrixInv = styleMasterMatrix.inverse;
                var csgObjectMatrix = csgMasterViewShape.transform.localToWorldMatrix;
                var transform = styleMatrixInv * csgObjectMatrix;
                for (int i = 0; i < tempVerts.Length; i++)
                {
                    tempVerts[i] = transform.MultiplyPoint(tempVerts[i]);
                }
            }
            else
            {
                var styleMatrixInv = styleMasterViewShape.transform.worldToLocalMatrix;
                var csgObjectMatrix = csgMasterViewShape.transform.localToWorldMatrix;
                var transform = styleMatrixInv * csgObjectMatrix;
                for (int i = 0; i < tempVerts.Length; i++)
                {
                    tempVerts[i] = transform.MultiplyPoint(tempVerts[i]);
                }
            }

            dataModelMesh.vertices = tempVerts;


            // deep copy
            var tempUv = new Vector2[csgMasterViewShape.meshForCollision.vertices.Length];
            Array.Copy(csgMasterViewShape.meshForCollision.uv, tempUv, csgMasterViewShape.meshForCollision.vertices.Length);
            dataModelMesh.uv = tempUv;

            // Sums the index counts of all submeshes. Submeshes of 36 and 12 indices give 48, and
            // the copy below places them at offsets 0 and 36.
            int triangleCount = 0;
            for (int i = 0; i < csgMasterViewShape.meshForCollision.subMeshCount; i++)
            {
                triangleCount += csgMasterViewShape.meshForCollision.GetTriangles(i).Length;
            }

            var tempTriangles = new int[triangleCount];
            int newIndex = 0;

            if (csgMasterViewShape.meshForCollision.subMeshCount > 1)
            {
                for (int i = 0; i < csgMasterViewShape.meshForCollision.subMeshCount; i++)
                {
                    int length = csgMasterViewShape.meshForCollision.GetTriangles(i).Length;

                    // The Copy function takes the destinationArray, destinationIndex, and the number of elements as arguments.
                    // so this ensures the full array is added sequentially at index positions after the first set of data 
                    Array.Copy(csgMasterViewShape.meshForCollision.GetTriangles(i), 0, tempTriangles, newIndex, length);

                    newIndex += length;

                }
            }
            else
            {
                // A single submesh is copied directly from triangles, whose length equals the
                // total counted above.
                Array.Copy(csgMasterViewShape.meshForCollision.triangles, tempTriangles, csgMasterViewShape.meshForCollision.triangles.Length);
            }

            dataModelMesh.triangles = tempTriangles;



            // Uses the polygon connectivity check when polygonIndices has entries, and the
            // triangle check otherwise. The result is also passed to Save.
            if (dataModelMesh.polygonIndices != null && dataModelMesh.polygonIndices.Count > 0)
            {
                dataModelMesh.isConnectedComponent = MCutController.Instance.IsSingleConnectedComponent_Polygon(tempVerts, dataModelMesh.polygonIndices);
            }
            else
            {
                dataModelMesh.isConnectedComponent = MCutController.Instance.IsSingleConnectedComponent_Triangulated(tempVerts, dataModelMesh.triangles);
            }

            if (dataModelMesh.isConnectedComponent)
            {
                // doesn't divide to multiple shells itself
                dataModelMesh.GenerateSplitMesh();
            }
            else
            {
                // A mesh with several shells uses its full arrays as the split data, sharing the
                // same array instances rather than copies.
                dataModelMesh.splitVertices = tempVerts; 
                dataModelMesh.splitTriangles = tempTriangles;
                dataModelMesh.splitUVs = tempUv;
            }

            dataModelMesh.Save(true, true, true, false, dataModelMesh.isConnectedComponent);

            // The mesh is registered with MeshManager as well as returned, so the caller receives
            // the same instance that was saved.
            MeshManager.Instance.AddMeshData(dataModelMesh);
            return dataModelMesh;
        }
    }
}
