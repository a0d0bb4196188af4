/*
 * Redoes or undoes a text edit on each listed shape still on the canvas. Annotation shapes only
 * get their note text replaced. For 3D text, a single Text3d object owned by the canvas is reused
 * as a generator: its TTFText is given the buffered font and text and rebuilt. The resulting mesh
 * geometry is copied into the mesh data registered under the shape's mesh UID, and that entry is
 * created when missing. Execute creates the Text3d object on first use. UnExecute skips 3D text
 * when no generator exists and refuses to overwrite mesh data not marked as text.
 */
using System;
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Legacy;
using Obvious.Soap;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Custom.Tool;
using CyneRa.Helper;
using MCut_Dotnet;
using Shapes;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Rendering;

namespace CyneRa.Actions
{
    public class ShaperAction_TextChange : ShaperReplayAction
    {
        public ShaperAction_TextChange(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition) : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var undoRecord= CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(undoRecord);
            
            foreach (var tempUndoRedoState in LocalDesignEditorState.shapeStatesList)
            {
                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempUndoRedoState.shapeID);
                if (shapeViewGo != null)
                {
                    var viewShape = shapeViewGo.GetComponent<ViewShape>();
                    // The buffered model supplies the new text and font, and the same buffer is
                    // applied to the canvas before the text mesh is regenerated.
                    var shapeInfo = tempUndoRedoState.ExtractBufferToDataModelShape();
                    tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(false);

                    if (shapeInfo.modelBase.isAnnotation)
                    {
                        var newText = shapeInfo.modelBase.text;
                        viewShape.noteShape.uIWorldNote.SetNoteText(newText);
                    }
                    else
                    {
                        var fontTypeName = shapeInfo.modelBase.fontName;
                        var newText = shapeInfo.modelBase.text;

                       
                        // The Text3d generator is created lazily as a child of the canvas and kept
                        // for later text changes.
                        if (LocalShapeCanvas.Text3d == null)
                        {
                            GameObject text3d = GameObject.Instantiate(ReferenceManagerStart.Instance.text3d, LocalShapeCanvas.transform);
                            LocalShapeCanvas.Text3d = text3d;
                        }
                        
                        var text3DComp = LocalShapeCanvas.Text3d.GetComponent<TTFText>();
                        text3DComp.FontId = fontTypeName;
                        text3DComp.Text = newText;
                        // RebuildMesh runs first so that the mesh read below holds the geometry of
                        // the new text.
                        text3DComp.RebuildMesh();

                        // A missing mesh entry is created under the same UID.
                        var meshData = GetOrAddTextMeshData(shapeInfo.modelBase.meshUID);
                        var cachedMesh = LocalShapeCanvas.Text3d.GetComponent<MeshFilter>().sharedMesh;
                        cachedMesh.name = "Text3d " + newText;
                        meshData.isBaseDataLoaded = true;

                        // Clone gives the mesh data its own arrays, independent of the Text3d mesh
                        // that the next text change rebuilds.
                        meshData.vertices = (Vector3[]) cachedMesh.vertices.Clone();
                        meshData.uv = (Vector2[]) cachedMesh.uv.Clone();
                        meshData.triangles = (int[]) cachedMesh.triangles.Clone();
                        // Execute derives outlines from the mesh points, while UnExecute derives
                        // them from the TTFText component.
                        meshData.ExtractOutlinePoints();
                        meshData.GenerateSplitMesh();
                        meshData.OnMeshChanged();
                        
                    }
                    // The highlight is shown for annotation and 3D text shapes alike.
                    ShowReplayHighlight(viewShape, LoadingReason, TransitionTime);
                }
            }
            onExecuteComplete?.Invoke(true, null);
        }

        public override async Cysharp.Threading.Tasks.UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var redoRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(redoRecord);
            foreach (var tempUndoRedoState in LocalDesignEditorState.shapeStatesList)
            {
                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempUndoRedoState.shapeID);
                if (shapeViewGo != null)
                {
                    var shapeInfo = new DataModelShape();
                    // Here the model is deserialized directly from bufferDataModelShape instead of
                    // through ExtractBufferToDataModelShape.
                    shapeInfo.DoDeserialize(tempUndoRedoState.bufferDataModelShape);
                    tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(false);

                    if (shapeInfo.modelBase.isAnnotation)
                    {
                        var viewShape = shapeViewGo.GetComponent<ViewShape>();
                        var newText = shapeInfo.modelBase.text;
                        viewShape.noteShape.uIWorldNote.SetNoteText(newText);
                    }
                    else
                    {
                        var fontTypeName = shapeInfo.modelBase.fontName;
                        var newText = shapeInfo.modelBase.text;
                        // Unlike Execute, a missing Text3d generator skips this shape's mesh
                        // update, though the buffer has already been applied above.
                        if (LocalShapeCanvas.Text3d == null)
                            continue;
                        var text3DComp = LocalShapeCanvas.Text3d.GetComponent<TTFText>();
                        text3DComp.FontId = fontTypeName;
                        text3DComp.Text = newText;

                        text3DComp.RebuildMesh();

                        //Update Mesh
                        // A missing mesh entry is recreated under the same UID as a generated text
                        // mesh.
                        var meshData = GetOrAddTextMeshData(shapeInfo.modelBase.meshUID);

                        // An entry created by GetOrAddTextMeshData is always marked as text, so
                        // only a pre-existing non-text entry reaches the error branch.
                        if (!meshData.isText)
                        {
                            Debug.LogError("ShaperAction_TextChange - UnExecute: Mesh data id found for text object, but existing mesh isn't text - would be overwritten");
                        }
                        else
                        {
                            // This reads MeshFilter.mesh, while Execute reads sharedMesh.
                            var cachedMesh = LocalShapeCanvas.Text3d.GetComponent<MeshFilter>().mesh;
                            cachedMesh.name = "Text3d " + newText;
                            meshData.isBaseDataLoaded = true;

                            meshData.vertices = (Vector3[]) cachedMesh.vertices.Clone();
                            meshData.uv = (Vector2[]) cachedMesh.uv.Clone();
                            meshData.triangles = (int[]) cachedMesh.triangles.Clone();
                            
                            meshData.ExtractOutlineFromText(text3DComp);
                            meshData.GenerateSplitMesh();
                            meshData.OnMeshChanged();
                        }
                    }
                }
            }
            onUnExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Returns the registered mesh data for the UID, or registers a new generated text entry
        /// under that UID so later lookups find it. A new entry starts without geometry, which the
        /// callers fill in.
        /// </summary>
        private static DataModelMesh GetOrAddTextMeshData(string meshUid)
        {
            var meshData = MeshManager.Instance.GetMeshData(meshUid);
            if (meshData == null)
            {
                // Cannot rely on the meshData to generate the text anymore because user can modfiy it via json data.
                meshData = new DataModelMesh
                {
                    meshName = "Text"
                };
                meshData.SetLocalisedName("Text");
                meshData.uniqueID = meshUid;
                meshData.tagDatas = new List<DataModelTag>();
                meshData.isText = true;
                meshData.isGenerated = true;
                MeshManager.Instance.AddMeshData(meshData);
            }
            return meshData;
        }
    }
}
