/*
 * Places a primitive solid from candidate data given to SetCandidateToSpawn, driven frame by frame
 * from Update. HandlePointerState sorts the primary button or touch into press, drag,
 * release-as-drag or click, measured against a resolution-based pixel threshold. A single-pointer
 * click off the UI that hits a spline solid selects that solid and switches to the Move3D state
 * instead of spawning. Otherwise, with a candidate pending, HandlePrimitiveBehaviour creates one
 * shape through an undoable action, moves it across the y = 0 plane while dragging, records the
 * move on release and selects it. After a click or drag end, ResetStateDatas drops both the
 * candidate and the shape, so each placement needs a new SetCandidateToSpawn call.
 */
using Sketch.Components;
using Sketch.UI.Core;
using Sketch.UI.ContextWheel;
using CommandUndoRedo;
using CyneRa.Actions;
using CyneRa.Legacy;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_AddPrimitiveShape : SketchDrawingState_3DBaseState
    {
        public override string TutorialKey => "3DTool_PrimitiveShape";
        
        /// <summary>
        /// Shape created for the current candidate. While it is set, InitNextPrimitiveCandidate
        /// creates nothing, so every Dragging frame moves this same shape. It is cleared after a
        /// click or drag end and on cleanup.
        /// </summary>
        Sketch.Components.SolidShape _lastUserAddedPrimitiveShape;

        /// <summary>
        /// Click and DragEnd are terminal states that ResetStateDatas returns to None. DragBegin
        /// stays while a held pointer remains within _minDragDistance of the press point.
        /// </summary>
        private enum PointerState
        {
            None,
            DragBegin,
            Dragging,
            DragEnd,
            Click,
        }

        PointerState _currentPointerState = PointerState.None;

        float _minDragDistance;
        /// <summary>
        /// Screen position at the press, compared with the current pointer to tell a click from a
        /// drag.
        /// </summary>
        Vector2 _currentMousePosition;

        /// <summary>
        /// Snapshot of what to spawn next, kept until a click or drag end consumes it.
        /// </summary>
        private class SpawnCandidateData
        {
            public string MeshId { get; set; }
            public Vector3 Position { get; set; }
            public Vector3 RotationEuler { get; set; }
            public float Scale { get; set; }
        }

        SpawnCandidateData _currentSpawnCandidateData;

        public SketchDrawingState_AddPrimitiveShape(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.AddPrimitiveSolid;
        }

        public override void Enter()
        {
            PolytopeShape.Deselect();
            // On a 1920x1080 screen this gives 0.05 * 1080 = 54 pixels.
            _minDragDistance = 0.05f * Mathf.Min(Screen.width, Screen.height); //threshold depending on the resolution
            base.Enter();

            // Play tutorial video
            PlayFirstTimeTutorialVideo();
        }

        /// <summary>
        /// Stays true from the first frame with two or more touches until the next press, so a
        /// pinch that ends in a short release is not taken as a tap on a shape.
        /// </summary>
        private bool _gestureWasMultiTouch = false;

        public override void Update()
        {
            base.Update();

            // Track multi-touch during this gesture — reset on new press
            if (Input.GetMouseButtonDown(0))
            _gestureWasMultiTouch = false;
            if (Input.touchCount > 1)
                _gestureWasMultiTouch = true;

            // The pointer state must be current before the tap check and the spawn handling below
            // read it.
            HandlePointerState();

            if (!_gestureWasMultiTouch && _currentPointerState == PointerState.Click && !CyneRa.Common.UICanvasHelper.IsPointerOnUI("UI"))
            {
                // On a successful hand-off the state goes to None and the frame returns early, so
                // the pending candidate is not spawned or cleared.
                if (TryHandOffShapeTapToMove3D())
                {
                    _currentPointerState = PointerState.None;
                    return;
                }
            }

            if (_currentSpawnCandidateData == null)
                return; // user should not be in this case, but that might be the case in certain interaction(s) where we don't want to commence new primitive shape interaction

            // ResetStateDatas must run after the behaviour so that a click or drag end is acted on
            // exactly once before the state is cleared.
            HandlePrimitiveBehaviour();
            ResetStateDatas();
        }

        public override void Exit()
        {
            CleanUpState();
            base.Exit();
        }

        public override void ResetStateVariables()
        {
            base.ResetStateVariables();
            CleanUpState();
        }

        private void CleanUpState()
        {
            _currentPointerState = PointerState.None;
            _currentSpawnCandidateData = null;
            _lastUserAddedPrimitiveShape = null;
        }

        #region Shape Pointer

        /// <summary>
        /// Press, hold and release are tested in that order, so the press frame always sets
        /// DragBegin. Release is judged by straight-line distance from the press point, not by the
        /// path. With a 54 px threshold, pressing at (100,100) and releasing at (130,120) is about
        /// 36 px, which gives Click; releasing at (200,100) gives DragEnd. Once Dragging is set
        /// while held, it is not reverted if the pointer comes back.
        /// </summary>
        private void HandlePointerState()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _currentMousePosition = Input.mousePosition;
                _currentPointerState = PointerState.DragBegin;
            }
            else if (Input.GetMouseButton(0))
            {
                if (Vector3.Distance(Input.mousePosition, _currentMousePosition) > _minDragDistance)
                {
                    _currentPointerState = PointerState.Dragging;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (Vector3.Distance(Input.mousePosition, _currentMousePosition) > _minDragDistance)
                {
                    _currentPointerState = PointerState.DragEnd;
                }
                else
                {
                    _currentPointerState = PointerState.Click;
                }
            }
        }

        private void HandlePrimitiveBehaviour()
        {
            switch (_currentPointerState)
            {
                // A click spawns at the candidate's own position, not at the pointer, and then
                // selects the new shape.
                case PointerState.Click:
                    InitNextPrimitiveCandidate(); //is done once, only if the current spwan candidate is the first spawn (else-wise it's a separated shape)
                    SelectLastSpawnedShape();
                    break;

                case PointerState.Dragging:
                    // On the first Dragging frame the shape is created at the pointer. Later
                    // frames find the shape already set and only move it.
                    InitNextPrimitiveCandidate(withDragPosition: true); //...to ensure the primitive shape is spanwned but not yet visible or user has already drag the primitive shape again (else-wise we don't want to create a new spawnable primitive shape while user is dragging a single primitive shape)

                    // This writes the transform directly with no history entry; the move becomes
                    // undoable only at DragEnd.
                    _lastUserAddedPrimitiveShape.transform.position = GetPointerToXZPlanePosition();
                    break;

                case PointerState.DragEnd:
                    // A release far from the press with no Dragging frame before it arrives here
                    // with no shape. In that case nothing spawns, and ResetStateDatas still drops
                    // the candidate.
                    if (_lastUserAddedPrimitiveShape == null)
                        break; // should not be the case

                    _lastUserAddedPrimitiveShape.UseCurrentTransformWithUndo(DataModel.UndoRedoType.Move);
                    SelectLastSpawnedShape();
                    break;
            }
        }

        /// <summary>
        /// Creates the candidate's shape once: through the creation action, applied and recorded in
        /// history, then, if the candidate has a rotation, a separate undoable rotate step.
        /// </summary>
        private void InitNextPrimitiveCandidate(bool withDragPosition = false)
        {
            if (_lastUserAddedPrimitiveShape != null)
                return; //an instantiated primitive shape is already possesser by the user

            if (_currentSpawnCandidateData == null)
                return;

            //next primitive
            Vector3 spawnPosition = withDragPosition ? GetPointerToXZPlanePosition() : _currentSpawnCandidateData.Position;
            var createNewtypeAction = new ShaperAction_NewType(_currentSpawnCandidateData.MeshId,
                            spawnPosition,
                            _currentSpawnCandidateData.Scale,
                            (ShapeCanvas)DrawingManager.SketchDesignDataHandler.SketchShapeCanvas,
                            false);

            // Execute, then history, then notify: the action is applied, recorded for undo, and
            // then listeners are told.
            createNewtypeAction.InstantExecute();
            createNewtypeAction.ApplyToHistory();
            createNewtypeAction.NotifyChanges();

            _lastUserAddedPrimitiveShape = createNewtypeAction.LastUserAddedGameobject.GetComponent<Sketch.Components.SolidShape>();

            // An all-zero Euler rotation is skipped, so an unrotated candidate adds no extra undo
            // step.
            if(_currentSpawnCandidateData.RotationEuler != Vector3.zero)
            {
                Quaternion newRotation = Quaternion.Euler(_currentSpawnCandidateData.RotationEuler);
                _lastUserAddedPrimitiveShape.RotateShapeWithUndo(newRotation);
            }
        }

        /// <summary>
        /// Selects the last spawned solid shape.
        /// </summary>
        private void SelectLastSpawnedShape()
        {
            if (_lastUserAddedPrimitiveShape == null)
                return;

            SketchInteractableElement element = _lastUserAddedPrimitiveShape.AttachedSketchInteractable;
            if (element == null)
                return;

            SketchInteractableElement.SetSelectedObjects(
                new System.Collections.Generic.List<SketchInteractableElement> { element },
                false);
        }

        #endregion

        #region Shared Utils

        /// <summary>
        /// The plane has an up normal at distance 0, which is the world plane y = 0. If the ray
        /// runs parallel to it or points away from it, Raycast fails and the world origin is
        /// returned.
        /// </summary>
        private Vector3 GetPointerToXZPlanePosition()
        {
            Plane plane = new Plane(Vector3.up, 0);
            Ray ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);

            if (plane.Raycast(ray, out float enter))
            {
                return ray.GetPoint(enter);
            }

            return Vector3.zero;
        }
        #endregion

        #region Primitive Callbacks/Handlers - Others

        /// <summary>
        /// Only terminal states clear data. DragBegin and Dragging keep the shape, so a drag spans
        /// frames on the same object.
        /// </summary>
        private void ResetStateDatas()
        {
            switch (_currentPointerState)
            {
                case PointerState.Click:
                case PointerState.DragEnd:
                    _currentPointerState = PointerState.None;
                    _currentSpawnCandidateData = null;
                    _lastUserAddedPrimitiveShape = null;
                    break;
            }
        }

        /// <summary>
        /// Called when the user clicks without dragging. Casts a ray and, if a spline
        /// solid shape is hit, selects it and switches to the Move3D tool.
        /// </summary>
        private bool TryHandOffShapeTapToMove3D()
        {
            if (SketchCameraManager.Instance == null || SketchCameraManager.Instance.StereoCamera == null)
                return false;

            Ray ray = SketchCameraManager.Instance.StereoCamera.ScreenPointToRay(Input.mousePosition);
            // Only colliders on the "3DScene" layer are considered, and the nearest one along the
            // ray is taken.
            if (!Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("3DScene")))
                return false;

            // The tag test plus the parent-shape check below reject anything that is not an
            // existing spline solid, so a tap on empty ground falls through to spawning.
            if (!hit.collider.CompareTag("SplineSolid"))
                return false;

            SketchSolidInteractable solidInteractable = hit.collider.GetComponent<SketchSolidInteractable>();
            if (solidInteractable == null || solidInteractable.parentSolidShape == null)
                return false;

            // Select the hit shape
            SketchInteractableElement.SetSelectedObjects(
                new System.Collections.Generic.List<SketchInteractableElement> { solidInteractable },
                false);

            DrawingManager.ChangeSketchState(SketchStateType.Move3DShape);
            return true;
        }

        #endregion

        #region Primitive Shape Data Handling
        /// <summary>
        /// Replaces any pending candidate. The current shape is left alone, so a candidate set
        /// mid-drag spawns only after the next click or drag end.
        /// </summary>
        public void SetCandidateToSpawn(string meshId, Vector3 spawnPosition, Vector3 spawnRotationEuler, float spawnScale)
        {
            _currentSpawnCandidateData = new SpawnCandidateData()
            {
                MeshId = meshId,
                Position = spawnPosition,
                RotationEuler = spawnRotationEuler,
                Scale = spawnScale
            };
        }
        #endregion
    }
}
