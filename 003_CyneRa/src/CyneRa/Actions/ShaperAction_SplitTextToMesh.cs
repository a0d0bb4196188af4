/*
 * Splits a text shape into separate mesh shapes, one per MCut input the text view provides, and
 * removes the original text shape. A user-driven run builds each piece by round-tripping its MCut
 * input through an OBJ string into a clockwise-wound mesh. Each piece is added to the canvas with
 * the parent's colour and material settings. The parent is then deleted through a
 * ShaperAction_DeleteType, and both the deletion and a shapeAdd state are recorded as undo
 * records. When a design editor state is present, Execute and UnExecute defer to the base class's
 * data-state handling instead.
 */
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Helper;
using CyneRa.Legacy;
using Obvious.Soap;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Custom.Tool;
using MCut_Dotnet;
using Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Rendering;

namespace CyneRa.Actions
{
    public class ShaperAction_SplitTextToMesh : ShaperAction
    {
        /// <summary>
        /// This is set only by the constructor. The user-driven path reads it, and the data-state
        /// path does not.
        /// </summary>
        public ViewShape TargetTextViewShape { get; private set; }
        /// <summary>
        /// DoActionBasedOnUser fills this list in creation order, so index i here matches the i in
        /// the piece's mesh name.
        /// </summary>
        public List<ViewShape> AddedSplitViewShapes { get; private set; } = new List<ViewShape>();

        /// <summary>
        /// The base receives null, false and 0. Execute takes the user-driven branch whenever
        /// LocalDesignEditorState is null and a target is set.
        /// </summary>
        public ShaperAction_SplitTextToMesh(ViewShape targetTextViewShape, ShapeCanvas targetShaper) : base(null, targetShaper, false, 0)
        {
            TargetTextViewShape = targetTextViewShape;
        }

        public override async Cysharp.Threading.Tasks.UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            bool actionHandleSucceeded = false;

            if (LocalDesignEditorState != null)//This mean data states came from Redo/Undo
            {
                actionHandleSucceeded = DoActionBasedOnDataState();
            }
            else if (TargetTextViewShape != null)
            {
                actionHandleSucceeded = DoActionBasedOnUser();
            }

            // If neither a state nor a target is available, the callback reports false.
            onExecuteComplete?.Invoke(actionHandleSucceeded, null);
        }

        public override async Cysharp.Threading.Tasks.UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            bool actionHandleSucceeded = false;
            if (LocalDesignEditorState != null)
            {
                // Without a data state there is nothing to undo, and the callback reports false.
                actionHandleSucceeded = UnDoActionBasedOnDataState();
            }

            onUnExecuteComplete?.Invoke(actionHandleSucceeded, null);
        }

        public override void ApplyToHistory()
        {
            if (LocalShapeCanvas == null)
                return;

            // Redo records are appended before undo records, and empty lists are skipped.
            if (RedoRecords.Count > 0)
                LocalShapeCanvas.redoStates.AddRange(RedoRecords);

            if (UndoRecords.Count > 0)
                LocalShapeCanvas.undoStates.AddRange(UndoRecords);
        }

        public override void NotifyChanges()
        {
            // The tuple carries the redo records first and the undo records second.
            OnNotified?.Invoke(this, new ValueTuple<List<DesignEditorState>, List<DesignEditorState>>(RedoRecords, UndoRecords));
        }

        protected override bool DoActionBasedOnUser()
        {
            bool hasError = false;
            // A missing target or a non-text shape leaves the canvas untouched and returns false.
            if (TargetTextViewShape == null)
            {
                hasError = true;
            }
            else if (TargetTextViewShape.dataModelShape.modelBase.isText == false)
            {
                hasError = true;
            }

            if (hasError)
                return false;

            //Create Separate MeshInput for splitted Text char
            var meshInputsList = new List<MCutInput>();
            // Each MCut input from the text view becomes one split shape.
            var splitMCutInputs = TargetTextViewShape.GetMCutObjs();
            meshInputsList.AddRange(splitMCutInputs);


            var splitShapeGameobjects = new List<GameObject>();
            for (int i = 0; i < meshInputsList.Count; i++)
            {
                var splitShape = AddSplitCharShapeToCanvas(TargetTextViewShape, meshInputsList[i], i);
                AddedSplitViewShapes.Add(splitShape);
                splitShapeGameobjects.Add(splitShape.gameObject);
            }

            //Parent Text Object Deleted.
            var deleteShapeAction = new ShaperAction_DeleteType(new List<GameObject> { TargetTextViewShape.gameObject }, LocalShapeCanvas, false);
            deleteShapeAction.InstantExecute();
            UndoRecords.AddRange(deleteShapeAction.UndoRecords);

            // This shapeAdd state lists every new piece and is stamped with the canvas's last
            // change and the current username.
            var designEditorState = new DesignEditorState(LocalShapeCanvas, splitShapeGameobjects, null, UndoRedoType.shapeAdd,
                Vector3.zero, Vector3.zero, false, PrecisionType.preview, LocalShapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername, "");
            UndoRecords.Add(designEditorState);
            return true;
        }

        protected override bool DoActionBasedOnDataState()
        {
            return base.DoActionBasedOnDataState();
        }

        protected override bool UnDoActionBasedOnDataState()
        {
            return base.UnDoActionBasedOnDataState();
        }

        private ViewShape AddSplitCharShapeToCanvas(ViewShape parentViewShape, MCutInput splitMCutInput, int count)
        {
            // The piece is round-tripped through an OBJ string to get a triangle mesh with indices
            // and double-precision vertices that the MCut helpers can check.
            var splitObjStr = MeshToObjHelper.ExportToObjStr(splitMCutInput);
            var triangleMeshResult = ObjToMeshHelper.LoadFromString(splitObjStr);
            MCut_Dotnet.MCutHelper.ValidateAndParseVertexData(triangleMeshResult);
            // Indices are reversed whenever the winding is not clockwise, so every piece is
            // clockwise before the mesh is rebuilt.
            if (MCut_Dotnet.MCutHelper.GetMeshWindingOrder(triangleMeshResult.MeshVertices.ToArray(), triangleMeshResult.MeshIndices) != WindOrderType.CW)
            {
                triangleMeshResult.MeshIndices = MCut_Dotnet.MCutHelper.ReverseWindingOrder(triangleMeshResult.MeshIndices);
            }

            ObjToMeshHelper.RebuildMesh(ref triangleMeshResult);
            // For a target named Hello and index 0, the mesh is named SplitText_Hello_Char_0.
            var splitCharMesh = CanvasHelper.CreateDataModelMeshFromNativeMesh($"SplitText_{splitMCutInput.TargetName}_Char_{count}", null, triangleMeshResult.TriangulatedMesh, triangleMeshResult.MeshDoubleVerts, triangleMeshResult.MeshIndices);
            splitCharMesh.objStr = triangleMeshResult.ObjString;
            
            //Add To ShapeCanvas
            var splitShapeViewShape = LocalShapeCanvas.AddSplitTextShapeFromMesh(null, splitCharMesh.uniqueID);
            // The parent's shape ID is recorded as the piece's creator.
            splitShapeViewShape.dataModelShape.modelBase.createdByShapes = new List<int>() { parentViewShape.dataModelShape.modelBase.shapeID };
            var material = parentViewShape.GetComponent<Renderer>().sharedMaterial;
            splitShapeViewShape.SetColor("_Color", material.color);
            // The x, y and z of this vector hold metallic, smoothness and normal strength, in that
            // order.
            var metallicSmoothNormal = parentViewShape.dataModelShape.GetMetallicSmoothnessNormalStrength();
            splitShapeViewShape.SetMetallic(metallicSmoothNormal.x);
            splitShapeViewShape.SetSmoothness(metallicSmoothNormal.y);
            splitShapeViewShape.SetNormalStrength(metallicSmoothNormal.z);
            splitShapeViewShape.SetMatcap(parentViewShape.dataModelShape.GetMatcap(), 0, true);
            
            return splitShapeViewShape;
        }
    }
}
