using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using DataModel;
using CyneRa.Legacy;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace CyneRa.Actions
{
    /// <summary>
    /// Creates a grid of copies of one or more selected SolidShape(s) along the enabled
    /// X, Y and Z axes. All originals and copies share one group UID so they are
    /// treated as a single group.
    /// </summary>
    public class StereoAction_PatternSolidShape : StereoAction
    {
        /// <summary>
        /// Counts below this are raised to it, so every enabled axis gets at least one copy.
        /// </summary>
        private const int MinCount = 2; // At least one extra copy beyond the original

        public List<SolidShape> TargetSolidShapes { get; private set; }
        public int Count { get; private set; }
        public float Spacing { get; private set; }

        public bool XAxisEnabled { get; private set; }
        public bool YAxisEnabled { get; private set; }
        public bool ZAxisEnabled { get; private set; }

        public StereoAction_PatternSolidShape(List<SolidShape> targetSolidShapes, SketchShapeCanvas targetShapeCanvas,
            bool withTransition, int count, float spacing, bool xAxis, bool yAxis, bool zAxis) : base(null,
            targetShapeCanvas,
            withTransition)
        {
            TargetSolidShapes = targetSolidShapes;
            Count = Mathf.Max(count, MinCount);
            Spacing = spacing;

            XAxisEnabled = xAxis;
            YAxisEnabled = yAxis;
            ZAxisEnabled = zAxis;
        }

        public override async UniTask Execute(System.Action<bool, object> onExecuteComplete)
        {
            bool didAction = true;
            
            if (TargetSolidShapes == null || TargetSolidShapes.Count == 0)
            {
                didAction = false;
            }

            if (LocalShapeCanvas == null)
            {
                didAction = false;
            }

            if (LocalShapeCanvas != null && LocalShapeCanvas.editCanvasSaveInfo == null)
            {
                didAction = false;
            }

            if (!didAction)
            {
                // The first argument is true even when nothing was done; the second tells whether
                // the pattern was made.
                onExecuteComplete?.Invoke(true, false);
                return;
            }
            
            PatternSolidShapes(TargetSolidShapes);

            onExecuteComplete?.Invoke(true, true);
        }

        private DesignEditorState CreateUndoRecord(List<GameObject> undoObjects,
            UndoRedoType type, string parent_id = "", List<int> relatedShapeIDs = null)
        {
            Vector3 cameraPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            Vector3 cameraDir = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;

            DesignEditorState undoRecord = new DesignEditorState(LocalShapeCanvas, undoObjects, relatedShapeIDs, type,
                cameraPos, cameraDir, false, PrecisionType.MINUSCULE,
                LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                SocialManager.Instance.m_sUsername, parent_id);
            return undoRecord;
        }

        /// <summary>
        /// Stamps copies of the selected shapes on a grid of Count positions per enabled
        /// axis, each copy offset from its own original by Spacing along world X, Y and Z.
        /// Original shapes are not moved. Every new copy is tagged with the same groupUID
        /// as the source shapes.
        /// </summary>
        private void PatternSolidShapes(List<SolidShape> shapesToArray)
        {
            if (shapesToArray == null || shapesToArray.Count == 0)
            {
                return;
            }
            
            // With no axis enabled the grid has only the origin cell, so nothing would be copied.
            if (!XAxisEnabled && !YAxisEnabled && !ZAxisEnabled)
            {
                return;
            }

            // One fresh group UID shared by the source originals and every new copy.
            string copyGroupUid = SocialManager.Instance.GenerateGUID();
            
            MasterAudio.PlaySoundAndForget("CopyShape");

            // Make sure every source shape belongs to the pattern group.
            foreach (SolidShape ss in shapesToArray)
            {
                // Overwrites any group the source shapes had before.
                ss.LocalSketchViewShape.dataModelShape.modelBase.groupUID = copyGroupUid;
                ss.LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = false;
            }
            // The first source shape becomes group king; the other sources have their isGroupKing
            // flag cleared.
            shapesToArray[0].LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = true;

            List<GameObject> copiedLinear = new List<GameObject>();
            
            List<int> copiedShapeIdsLinear = new List<int>();

            // A disabled axis has one cell, so the grid has Count^n cells for n enabled axes. For
            // example, Count 3 on X and Z gives 9 cells, 8 of them copies.
            int countXAxis = XAxisEnabled ? Count : 1;
            int countYAxis = YAxisEnabled ? Count : 1;
            int countZAxis = ZAxisEnabled ? Count : 1;

            for (int x = 0; x < countXAxis; x++)
            {
                for (int y = 0; y < countYAxis; y++)
                {
                    for (int z = 0; z < countZAxis; z++)
                    {
                        // Skip the first copy (the original)
                        if (x == 0 && y == 0 && z == 0)
                        {
                            continue;
                        }
                        
                        // Offsets follow world axes, not the shapes' own rotation. For example,
                        // Spacing 2 at cell (1,0,2) gives (2, 0, 4).
                        Vector3 offset = Vector3.right * Spacing * x + Vector3.up * Spacing * y + Vector3.forward * Spacing * z;

                        for (int i = 0; i < shapesToArray.Count; i++)
                        {
                            SolidShape originalSolidShape = shapesToArray[i];
                            // Copies by serializing and deserializing, so the copy does not share
                            // model data with the source; it then gets a fresh ID from the global
                            // counter.
                            byte[] oriBytes = originalSolidShape.LocalSketchViewShape.dataModelShape.DoSerialize();
                            DataModelShape newCopyDataShape = new DataModelShape();
                            newCopyDataShape.DoDeserialize(oriBytes);
                            DataModelShape.lastShapeID += 1;
                            newCopyDataShape.modelBase.shapeID = DataModelShape.lastShapeID;

                            // Keep these copies part of the *same* group, but make sure
                            // none of them is the "group king" (the source pattern has one).
                            newCopyDataShape.modelBase.groupUID = copyGroupUid;
                            newCopyDataShape.modelBase.isGroupKing = false;

                            // Text shapes get a cloned mesh under a new UID, so the copy does not
                            // share mesh data with the source.
                            if (newCopyDataShape.modelBase.isText == true)
                            {
                                DataModelMesh social_textMesh =
                                    MeshManager.Instance.GetMeshData(newCopyDataShape.modelBase.meshUID).Clone();
                                social_textMesh.uniqueID = SocialManager.Instance.GenerateGUID();
                                newCopyDataShape.modelBase.meshUID = social_textMesh.uniqueID;
                                MeshManager.Instance.AddMeshData(social_textMesh);
                            }

                            Vector3 newWorldPosition = originalSolidShape.transform.position + offset;

                            // Only the position is replaced; rotation and scale come from the
                            // serialized source.
                            newCopyDataShape.SetPosition(0, newWorldPosition);

                            GameObject copy = LocalShapeCanvas.AddShapeWithDataShape_Legacy(newCopyDataShape,
                                DrawingManager.SolidObjectsParentRoot.gameObject, false);

                            copiedLinear.Add(copy);
                            // The related list holds the source ID for each copy, index for index
                            // with copiedLinear.
                            copiedShapeIdsLinear.Add(originalSolidShape.LocalSketchViewShape.dataModelShape.modelBase
                                .shapeID);
                        }
                    }
                }
            }

            // One undo record covering every new copy so a single Undo removes the whole pattern.
            if (copiedLinear.Count > 0)
            {
                DesignEditorState undoRecord =
                    CreateUndoRecord(copiedLinear, UndoRedoType.PATTERNSELSHAPE, relatedShapeIDs : copiedShapeIdsLinear);
                UndoRecords.Add(undoRecord);
            }

            // Select the originals together with every new copy.
            if (copiedLinear.Count > 0)
            {
                List<SketchInteractableElement> interactables = new List<SketchInteractableElement>();
                foreach (SolidShape ss in shapesToArray)
                {
                    if (ss != null && ss.AttachedSketchInteractable != null)
                    {
                        interactables.Add(ss.AttachedSketchInteractable);
                    }
                }
                foreach (GameObject f in copiedLinear)
                {
                    // The SolidShape may sit on a child object of the created copy, so it is
                    // searched for in children.
                    SolidShape ss = f.GetComponentInChildren<SolidShape>();
                    if (ss != null && ss.AttachedSketchInteractable != null)
                    {
                        interactables.Add(ss.AttachedSketchInteractable);
                    }
                }
                if (interactables.Count > 0)
                {
                    SketchInteractableElement.SetSelectedObjects(interactables, false);
                }
            }
        }
    }
}
