/*
 * Undoable action that creates Count − 1 rotated copies of each selected shape around a center
 * point, forming a ring. The constructor clamps the count and stores the parameters; Execute
 * validates them and reports failure or success through its callback. The copy step serializes
 * each source's data model, gives the copy a fresh shape ID, places it at the rotated position and
 * orientation, and adds it to the canvas. Originals and copies join one new group with the first
 * original as group king. All copies go into a single undo record, then originals and copies are
 * selected together.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DarkTonic.MasterAudio;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace CyneRa.Actions
{
    public class StereoAction_RadialPatternSolidShape : StereoAction
    {
        private const int MinCount = 2;
        private const float MinOrbitDistance = 0.001f;

        public List<SolidShape> TargetSolidShapes { get; private set; }
        public int Count { get; private set; }
        public Vector3 CenterPosition { get; private set; }
        public float PlaneRotationDegrees { get; private set; }
        public SolidShape ReferenceShape { get; private set; }

        public StereoAction_RadialPatternSolidShape(List<SolidShape> targetSolidShapes, SketchShapeCanvas targetShapeCanvas, bool withTransition, int count, Vector3 centerPosition, float planeRotationDegrees, SolidShape referenceShape)
            : base(null, targetShapeCanvas, withTransition)
        {
            TargetSolidShapes = targetSolidShapes;
            // A requested count below 2 is raised to 2; for example, 0 becomes 2, which yields one
            // copy at 180 degrees.
            Count = Mathf.Max(count, MinCount);
            CenterPosition = centerPosition;
            PlaneRotationDegrees = planeRotationDegrees;
            ReferenceShape = referenceShape;
        }

        /// <summary>
        /// Every check runs before a single decision is made. Failure invokes the callback with
        /// (true, false) and success with (true, true); the callback may be null.
        /// </summary>
        public override async UniTask Execute(System.Action<bool, object> onExecuteComplete)
        {
            bool isValid = true;

            if (TargetSolidShapes == null || TargetSolidShapes.Count == 0)
            {
                isValid = false;
            }

            if (LocalShapeCanvas == null)
            {
                isValid = false;
            }

            if (LocalShapeCanvas != null && LocalShapeCanvas.editCanvasSaveInfo == null)
            {
                isValid = false;
            }

            // At least one shape must lie off the center. The axis check below looks only at the
            // reference shape, or at the first non-null target when there is no reference.
            if (!HasAnyOrbitDistance(TargetSolidShapes, CenterPosition))
            {
                isValid = false;
            }

            if (!TryGetRotationAxis(CenterPosition, PlaneRotationDegrees, ReferenceShape, out _))
            {
                isValid = false;
            }

            if (!isValid)
            {
                onExecuteComplete?.Invoke(true, false);
                return;
            }

            RadialArraySolidShapes(TargetSolidShapes);
            onExecuteComplete?.Invoke(true, true);
        }

        /// <summary>
        /// Bundles the undo objects with the stereo camera's current position and Euler angles, the
        /// canvas's last change and the social manager's username.
        /// </summary>
        private CyneRa.Legacy.DesignEditorState CreateUndoRecord(List<GameObject> undoObjects, DataModel.UndoRedoType type, string parent_id = "", List<int> relatedShapeIDs = null)
        {
            Vector3 camPos = SketchCameraManager.Instance.StereoCamera.transform.position;
            Vector3 rot = SketchCameraManager.Instance.StereoCamera.transform.eulerAngles;

            return new CyneRa.Legacy.DesignEditorState(LocalShapeCanvas, undoObjects, relatedShapeIDs, type, camPos, rot, false, DataModel.PrecisionType.Object, LocalShapeCanvas.editCanvasSaveInfo.lastChange, CyneRa.Legacy.SocialManager.Instance.m_sUsername, parent_id);
        }

        private void RadialArraySolidShapes(List<SolidShape> shapesToArray)
        {
            if (shapesToArray == null || shapesToArray.Count == 0)
            {
                return;
            }

            // Both checks repeat those done in Execute, so this method also refuses to run on its
            // own when given bad input.
            if (!HasAnyOrbitDistance(shapesToArray, CenterPosition))
            {
                return;
            }

            if (!TryGetRotationAxis(CenterPosition, PlaneRotationDegrees, ReferenceShape, out Vector3 rotationAxis))
            {
                return;
            }

            // One new group ID is shared by the originals and all the copies, so the whole ring
            // forms a single group.
            string groupUid = CyneRa.Legacy.SocialManager.Instance.GenerateGUID();
            MasterAudio.PlaySoundAndForget("CopyShape");

            foreach (SolidShape targetSolidShape in shapesToArray)
            {
                targetSolidShape.LocalSketchViewShape.dataModelShape.modelBase.groupUID = groupUid;
                targetSolidShape.LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = false;
            }
            // Every original is first cleared as king, then the first one is marked, which leaves
            // exactly one king in the group.
            shapesToArray[0].LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = true;

            List<GameObject> objectsToUndo = new List<GameObject>();
            List<int> shapeIDs = new List<int>();
            // For example, Count 6 gives a step of 60 degrees and copies at 60, 120, 180, 240 and
            // 300 degrees.
            float angleStep = 360.0f / Count;

            for (int i = 1; i < Count; i++)
            {
                Quaternion rotation = Quaternion.AngleAxis(angleStep * i, rotationAxis);

                foreach (SolidShape sourceShape in shapesToArray)
                {
                    SketchViewShape sketchViewShapeToCopy = sourceShape.LocalSketchViewShape;
                    // The serialize and deserialize round trip produces a separate data model for
                    // the copy, which can then be edited without touching the source.
                    byte[] data = sketchViewShapeToCopy.dataModelShape.DoSerialize();
                    CyneRa.Legacy.DataModelShape deserializedData = new CyneRa.Legacy.DataModelShape();
                    deserializedData.DoDeserialize(data);
                    // The static counter is incremented before use, so each copy receives an ID
                    // one past the previous highest.
                    CyneRa.Legacy.DataModelShape.lastShapeID++;
                    deserializedData.modelBase.shapeID = CyneRa.Legacy.DataModelShape.lastShapeID;
                    deserializedData.modelBase.groupUID = groupUid;
                    deserializedData.modelBase.isGroupKing = false;

                    // Text shapes refer to mesh data by meshUID. The copy gets a cloned mesh entry
                    // registered under a new GUID instead of pointing at the source's entry.
                    if (deserializedData.modelBase.isText)
                    {
                        CyneRa.Legacy.DataModelMesh mesh = CyneRa.Legacy.MeshManager.Instance.GetMeshData(deserializedData.modelBase.meshUID).Clone();
                        mesh.uniqueID = CyneRa.Legacy.SocialManager.Instance.GenerateGUID();
                        deserializedData.modelBase.meshUID = mesh.uniqueID;
                        CyneRa.Legacy.MeshManager.Instance.AddMeshData(mesh);
                    }

                    // Uses the same orbit formula as the preview renderer, so the created copies
                    // land where the ghosts were drawn.
                    Vector3 targetPosition = CenterPosition + (rotation * (sourceShape.transform.position - CenterPosition));
                    Quaternion targetRotation = rotation * sourceShape.transform.rotation;

                    deserializedData.SetPosition(0, targetPosition);
                    deserializedData.SetSnapRotation(targetRotation, 0);

                    GameObject objectToUndo = LocalShapeCanvas.AddShapeWithDataShape_Legacy(deserializedData, DrawingManager.SolidObjectsParentRoot.gameObject, false, true, false, true, 0.0f, false);
                    objectsToUndo.Add(objectToUndo);
                    // The ID recorded is the source's ID, not the copy's. With 2 sources and Count
                    // 4, the list holds each source ID three times.
                    shapeIDs.Add(sketchViewShapeToCopy.dataModelShape.modelBase.shapeID);
                }
            }

            // Every copy from every step goes into one undo record; nothing is recorded when no
            // copy was added.
            if (objectsToUndo.Count > 0)
            {
                var undoRecord = CreateUndoRecord(objectsToUndo, DataModel.UndoRedoType.ArrayShape, string.Empty, shapeIDs);
                UndoRecords.Add(undoRecord);
            }

            // Originals come first in the selection, followed by the copies in creation order.
            if (objectsToUndo.Count > 0)
            {
                List<SketchInteractableElement> interactables = new List<SketchInteractableElement>();
                foreach (SolidShape originalShape in shapesToArray)
                {
                    if (originalShape != null && originalShape.AttachedSketchInteractable != null)
                    {
                        interactables.Add(originalShape.AttachedSketchInteractable);
                    }
                }
                foreach (GameObject undoObject in objectsToUndo)
                {
                    // The search covers the returned object and its children, so a SolidShape is
                    // found even when it is not on the root.
                    SolidShape solidShape = undoObject.GetComponentInChildren<SolidShape>();
                    if (solidShape != null && solidShape.AttachedSketchInteractable != null)
                    {
                        interactables.Add(solidShape.AttachedSketchInteractable);
                    }
                }
                if (interactables.Count > 0)
                {
                    SketchInteractableElement.SetSelectedObjects(interactables, false);
                }
            }
        }

        private bool TryGetRotationAxis(Vector3 centerPosition, float planeRotationDegrees, SolidShape referenceShape, out Vector3 rotationAxis)
        {
            rotationAxis = Vector3.zero;

            // As in the preview renderer, Unity's null check means a destroyed reference falls
            // back to the first non-null target.
            SolidShape firstSourceShape = referenceShape != null ? referenceShape : TargetSolidShapes?.Find(shape => shape != null);
            if (firstSourceShape == null)
            {
                return false;
            }

            Vector3 radius = firstSourceShape.transform.position - centerPosition;
            if (radius.sqrMagnitude <= MinOrbitDistance * MinOrbitDistance)
            {
                return false;
            }

            Vector3 radiusDirection = radius.normalized;
            if (!TryGetStableVerticalPlaneTangent(radiusDirection, out Vector3 baseTangent))
            {
                return false;
            }

            Vector3 tangentDirection = Quaternion.AngleAxis(planeRotationDegrees, radiusDirection) * baseTangent;
            rotationAxis = Vector3.Cross(radiusDirection, tangentDirection).normalized;
            // r and the tangent are perpendicular unit vectors, so this only rejects a degenerate
            // cross product.
            return rotationAxis.sqrMagnitude > MinOrbitDistance * MinOrbitDistance;
        }

        /// <summary>
        /// Tries world up, then forward, then right as the tangent seed, keeping the first whose
        /// projection perpendicular to the radius has a usable length.
        /// </summary>
        private static bool TryGetStableVerticalPlaneTangent(Vector3 normalizedRadius, out Vector3 planeTangent)
        {
            planeTangent = Vector3.ProjectOnPlane(Vector3.up, normalizedRadius);
            if (planeTangent.sqrMagnitude > MinOrbitDistance * MinOrbitDistance)
            {
                planeTangent.Normalize();
                return true;
            }

            planeTangent = Vector3.ProjectOnPlane(Vector3.forward, normalizedRadius);
            if (planeTangent.sqrMagnitude > MinOrbitDistance * MinOrbitDistance)
            {
                planeTangent.Normalize();
                return true;
            }

            planeTangent = Vector3.ProjectOnPlane(Vector3.right, normalizedRadius);
            if (planeTangent.sqrMagnitude > MinOrbitDistance * MinOrbitDistance)
            {
                planeTangent.Normalize();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one non-null shape is farther than MinOrbitDistance from the
        /// center; a list of nulls or of shapes all on the center returns false.
        /// </summary>
        private static bool HasAnyOrbitDistance(List<SolidShape> sourceShapes, Vector3 centerPosition)
        {
            if (sourceShapes == null || sourceShapes.Count == 0)
            {
                return false;
            }

            foreach (SolidShape sourceShape in sourceShapes)
            {
                if (sourceShape == null)
                {
                    continue;
                }

                if ((sourceShape.transform.position - centerPosition).sqrMagnitude > MinOrbitDistance * MinOrbitDistance)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
