/*
 * A game state that lets the local player move, rotate or scale one selected planet design with a
 * runtime-editor gizmo and with typed values from a view. Enter reads scale limits and a reference
 * renderer from a shared blackboard, then a coroutine creates the runtime editor and gizmo handler
 * and records the starting transform. Each Execute recomputes the value shown in the view for the
 * current sub-state. In Scale mode it also rewrites the design's scale. Changes are broadcast as
 * events. View events arrive through OnExternalEventNotified and are recorded through the editor's
 * undo system. Exit removes the editor objects; saving submits the design and completes the state.
 */
using System.Collections;
using Battlehub.RTCommon;
using Custom.Editor;
using Custom.PriorityEventService;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.CameraSystem;
using Newtonsoft.Json;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// Runs only after Enter has stored a design reference. The view drives it through named
    /// events, and every transform edit goes straight to _designReference.transform.
    /// </summary>
    public class PlanetGameState_ModifyDesign : PlanetGameState
    {
        public const string StateName = "PlanetGameState_ModifyDesign";
        public override string GetStateName => StateName;
        
        /// <summary>
        /// Chooses which transform property Execute reports and which property the per-axis modify
        /// and reset calls change. SetMode keeps it in step with the editor's gizmo tool.
        /// </summary>
        private enum SubState
        {
            Scale,
            Move,
            Rotate
        }

        /// <summary>
        /// Set in CollectionInfo from Enter's data object. Execute and LimitSnapPoint test it for
        /// null, but the modify, reset and ExitCall paths use it without a check.
        /// </summary>
        [Header("ModifyDesign Components")]
        
        [InspectorReadOnly]
        [SerializeField]
        private GameObject _designReference;
        
        /// <summary>
        /// First MeshFilter on the design or its children; passed to the scale helper together with
        /// the reference renderer.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private MeshFilter _meshFilterInfo;
        
        /// <summary>
        /// Renderer read from the blackboard as the size reference that design scales are measured
        /// against.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private SkinnedMeshRenderer _referenceObjectRenderer;

        /// <summary>
        /// Gizmo handler prefab, instantiated under this object at the design's pose once the
        /// editor is ready.
        /// </summary>
        [SerializeField]
        private GameObject rtHandlerPrefab;
        /// <summary>
        /// Shared store from which CollectionInfo reads the scale range and the reference renderer.
        /// </summary>
        [SerializeField]
        private DataBlackboard _externalDataBlackboard;
        [SerializeField]
        private GameObject _planetRTEPrefab;
        
        /// <summary>
        /// Instances created in SetReferenceRoutine; Exit destroys them and nulls the fields so a
        /// later Exit skips them.
        /// </summary>
        private GameObject _cachedHandler;
        private GameObject _cachedplanetRTEPrefab;
        private ExposeToEditor _cachedExposeToEditor;
        /// <summary>
        /// Holds the design's live Transform, not a copy. The _start values below are the values
        /// snapshotted from it.
        /// </summary>
        private Transform _startTransform;

        /// <summary>
        /// Snapshot taken once the editor is set up; ExitCall and the per-axis reset methods
        /// restore from these.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private Vector3 _startPosition;

        [InspectorReadOnly]
        [SerializeField]
        private Vector3 _startRotation;

        [InspectorReadOnly]
        [SerializeField]
        private Vector3 _startScale;
        
        /// <summary>
        /// Read from the blackboard on every Enter. Min and max bound the relative scale shown in
        /// the view and accepted from it, and _standardScale multiplies the reference-derived base
        /// scale.
        /// </summary>
        [InspectorReadOnly]
        [SerializeField]
        private float _designNormalizeScale;
        [InspectorReadOnly]
        [SerializeField]
        private float _designMinScale;
        [InspectorReadOnly]
        [SerializeField]
        private float _designMaxScale;
        
        [InspectorReadOnly]
        [SerializeField]
        private float _standardScale;
        
        private IRTE _runTimeEditor;
        private SubState _currentSubState;
        /// <summary>
        /// Used both as the height above the design where the ground raycast starts and as the ×100
        /// factor for rounding scale values to two decimals.
        /// </summary>
        const float _verticalOffset = 100.0f;

        /// <summary>
        /// Returns false, leaving every field unchanged, unless the data object is present and all
        /// five blackboard entries exist. A missing renderer entry fails without a log. The stored
        /// values must be a boxed float and a SkinnedMeshRenderer, because the unboxing casts below
        /// throw otherwise.
        /// </summary>
        private bool CollectionInfo(object dataObj)
        {
            if (dataObj == null)
            {
                Debug.LogError(
                    "<color=blue>[PlanetCollabGameFSM]</color> <color=red> try to get enter data object reference: Fail</color>");
                return false;
            }

            if (!_externalDataBlackboard.TryGetData("PlanetCollab_DesignNormalizeScale", out object designNormalizeScale))
            {
                Debug.LogError("[PlanetGameState_ModifyDesign]: unable to get the design normalize scale value...");
                return false;
            }
		    
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_DesignMinScale", out object designMinScale))
            {
                Debug.LogError("[PlanetGameState_ModifyDesign]: unable to get the design min scale value...");
                return false;
            }
		    
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_DesignMaxScale", out object designMaxScale))
            {
                Debug.LogError("[PlanetGameState_ModifyDesign]: unable to get the design max scale value...");
                return false;
            }
		    
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_DesignStandardScale", out object designStandardScale))
            {
                Debug.LogError("[PlanetGameState_ModifyDesign]: unable to get the design standard scale value...");
                return false;
            }
            
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_ScaleReferenceObjectRenderer", out object renderer))
            {
                return false;
            }

            // The assignments come only after every lookup has succeeded, so a partial failure
            // keeps the previous Enter's values.
            _designNormalizeScale = (float)designNormalizeScale;
            _designMinScale = (float)designMinScale;
            _designMaxScale = (float)designMaxScale;
            _standardScale = (float)designStandardScale;
            _referenceObjectRenderer = (SkinnedMeshRenderer)renderer;
            
            // Enter's data object must be the design GameObject; GetComponentInChildren also
            // searches the object itself.
            GameObject refObj = (GameObject) dataObj;
            _designReference = refObj;
            _meshFilterInfo = refObj.GetComponentInChildren<MeshFilter>();
            return true;
        }

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            // On failure the state stays entered with no gizmo, editor or subscription. Execute
            // stops on the null _designReference, and Exit on the null _runTimeEditor.
            if (!CollectionInfo(dataObj))
            {
                return;
            }
            
            // SetReference only starts a coroutine, so the editor and start values are not ready
            // when Enter returns. Execute can run in the meantime, because it tests only
            // _designReference.
            SetReference();
            _externalEventNotifier.NotifyEvent("PlanetCollab_SetGameObjectHighlightEffect", (_designReference, false));
        }

        /// <summary>
        /// Each frame it builds the three-number value for the view from the current sub-state,
        /// sends one change event when the transform moved, then pushes the value to the view.
        /// </summary>
        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            if (_designReference== null)
            {
                return;
            }
            
            // Stays zero if no sub-state case matches.
            Vector3 value = new Vector3();
            switch (_currentSubState)
            {
                case SubState.Scale:
                    Vector3 lsca = _meshFilterInfo.transform.lossyScale;
                    Vector3 referenceObjectScale =
                        DesignScaleHelper.LimitObjectScaleWithReferenceObjectWithStandardScale(_meshFilterInfo, _referenceObjectRenderer, _designNormalizeScale, _designNormalizeScale);
                    
                    // The UI value is the lossy scale divided by the reference-derived base scale
                    // (the mesh size cancels out of size over base size, so an axis on which the
                    // mesh is flat divides no zero by zero), rounded to two decimals (×100, round,
                    // ÷100) and clamped to the design scale range. Example: lossy 3.0, reference
                    // 1.5, standard 1.0 gives 2.00, then clamped.
                    value.x = Mathf.Clamp(Mathf.Round(lsca.x / (referenceObjectScale.x * _standardScale) * _verticalOffset)/_verticalOffset, _designMinScale, _designMaxScale);
                    value.y = Mathf.Clamp(Mathf.Round(lsca.y / (referenceObjectScale.y * _standardScale) * _verticalOffset)/_verticalOffset, _designMinScale, _designMaxScale);
                    value.z = Mathf.Clamp(Mathf.Round(lsca.z / (referenceObjectScale.z * _standardScale) * _verticalOffset)/_verticalOffset, _designMinScale, _designMaxScale);
                    
                    // Each base axis is kept at least 1e-06 before it is multiplied back, so the
                    // rebuilt scale is base × rounded, clamped value.
                    Vector3 globalDesignScale = new Vector3(Mathf.Max(referenceObjectScale.x * _standardScale, 1e-06f), Mathf.Max(referenceObjectScale.y * _standardScale, 1e-06f), Mathf.Max(referenceObjectScale.z * _standardScale, 1e-06f));
                    var designScale = new Vector3(globalDesignScale.x * value.x, globalDesignScale.y * value.y, globalDesignScale.z * value.z);
                    // Rewriting the scale every frame snaps any gizmo scaling to 0.01 steps inside
                    // the min-max range. For example, a relative value of 7.234 with max 5 becomes
                    // 5.00 × base.
                    _designReference.transform.localScale = designScale;
                    break;
                // Position is clamped to the ground before it is read, so the view and the move
                // event see the corrected position.
                case SubState.Move:
                    LimitSnapPoint();
                    value = _designReference.transform.position;
                    break;
                case SubState.Rotate:
                    value = _designReference.transform.eulerAngles;
                    break;
            }

            // Unity sets hasChanged when a transform changes but never clears it. Clearing it here
            // gives one event per frame with a change, carrying only the property of the active
            // sub-state.
            if (_designReference.transform.hasChanged)
            {
                _designReference.transform.hasChanged = false;
                switch (_currentSubState)
                {
                    case SubState.Move:
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerMoveDesign", _designReference.transform.position);
                        break;
                    case SubState.Rotate:
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerRotateDesign", _designReference.transform.rotation);
                        break;
                    case SubState.Scale:
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerScaleDesign", _designReference.transform.localScale);
                        break;
                }
            }
            
            // Sent every frame, changed or not, so the view always shows the current relative
            // scale, world position or Euler angles.
            _externalEventNotifier.NotifyEvent("UpdateModifyDesignViewController", new CustomEventData {GenericData = value});
        }
        
        /// <summary>
        /// Exit may follow an Enter whose setup failed or has not finished, so each cleanup step
        /// checks its own object.
        /// </summary>
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            
            // Unsubscribing here matters because the handler forces the selection back to this
            // design. An entry without design data set up no editor.
            if (_runTimeEditor != null)
            {
                // Clears the undo history so recorded steps for this design do not carry into a
                // later entry.
                _runTimeEditor.Undo.Purge();
                _runTimeEditor.Selection.SelectionChanged -= OnSelectionChange;
            }
            
            if (_cachedHandler != null)
            {
                Destroy(_cachedHandler);
            }
            _cachedHandler = null;
            
            // Destroys only the ExposeToEditor component that was added; the design object itself
            // stays.
            if(_cachedExposeToEditor != null)
            {
                Destroy(_cachedExposeToEditor);
            }
            _cachedExposeToEditor = null;

            if(_cachedplanetRTEPrefab != null)
            {
                Destroy(_cachedplanetRTEPrefab);
            }
            _cachedplanetRTEPrefab = null;
        }
        
        /// <summary>
        /// Maps the view's named events to sub-state changes, per-axis edits, undo and redo, save
        /// and exit. Indices 0, 1 and 2 mean X, Y and Z. The tool event's data must be a boxed int,
        /// and the field events' data a boxed float.
        /// </summary>
        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);

            switch(eventName)
            {
               // Tool index 0 is Scale, 1 is Move and 2 is Rotate; see SetMode.
               case "PlanetCollab_Planet_ModifyDesignSwapTool":
                   {
                       SetMode((int)eventData);
                       break;
                   }
               case "PlanetCollab_Planet_ModifyDesignResetXField":
                   {
                       ResetValue(0);
                       break;
                   }
               case "PlanetCollab_Planet_ModifyDesignResetYField":
                   {
                       ResetValue(1);
                       break;
                   }
                case "PlanetCollab_Planet_ModifyDesignResetZField":
                   {
                       ResetValue(2);
                       break;
                   }                
                case "PlanetCollab_Planet_ModifyDesignUndoAction":
                   {
                       UndoCall();
                       break;
                   }
                case "PlanetCollab_Planet_ModifyDesignRedoAction":
                   {
                       RedoCall();
                       break;
                   }
                case "PlanetCollab_Planet_ModifyDesignXField":
                   {
                       ModifyValue(0, (float)eventData);
                       break;
                   }
                case "PlanetCollab_Planet_ModifyDesignYField":
                   {
                       ModifyValue(1, (float)eventData);
                       break;
                   }
                case "PlanetCollab_Planet_ModifyDesignZField":
                   {
                       ModifyValue(2, (float)eventData);
                       break;
                   }
                case "PlanetCollab_Planet_ModifyDesignSaveAndExitAction":
                {
                    SaveAndExitCall();
                    break;
                }
                case "PlanetCollab_Planet_ModifyDesignExitAction":
                {
                    ExitCall();
                    break;
                }
                case "PlanetCollab_OnPlanetDesignSceneObjectRemoved":
                {
                    (string, Vector3)? removedPlanetDesign = eventData as (string, Vector3)?;

                    // Data of any other type fails the nullable tuple cast and the event is
                    // ignored.
                    if (removedPlanetDesign == null)
                    {
                        return;
                    }
                    
                    PlanetDesignObject currentHandledDesignObject = null;
                    
                    if (_designReference != null)
                    {
                        currentHandledDesignObject = _designReference.GetComponentInChildren<PlanetDesignObject>();
                    }
                    
                    // Returns to the Play state when nothing is being edited, or when the removed
                    // design's UID (the tuple's string) matches the design being edited. Removal
                    // of a different design is ignored.
                    if (_designReference == null || currentHandledDesignObject == null || currentHandledDesignObject.PlanetDesignInfo.planetDesignUID == removedPlanetDesign.Value.Item1)
                    {
                        _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData {CustomStringData = PlanetGameState_Play.StateName});
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps the design from sinking below the ground on the "3DScene" layer and below world y
        /// = 0. It needs a BoxCollider somewhere under the design and does nothing without one.
        /// </summary>
        private void LimitSnapPoint()
        {
            if (_designReference == null)
            {
                return;
            }
            
            BoxCollider designCollider = _designReference.GetComponentInChildren<BoxCollider>();
            if (designCollider == null)
            {
                return;
            }
            
            Vector3 pointPos = _designReference.transform.position;
            Vector3 backUpPos = pointPos;
            
            // A single-bit layer mask for the named layer.
            LayerMask mask = 1 << LayerMask.NameToLayer("3DScene");

            //Check if the starting point for raycast is below the track object
            if (Physics.Raycast(new Vector3(pointPos.x, pointPos.y + _verticalOffset, pointPos.z), Vector3.down,
                    out RaycastHit hit, 200f, mask))
            {
                // The ray starts 100 above the design and runs 200 down, so it finds ground
                // between 100 above and 100 below. For example, a design at y = 2 with ground hit
                // at y = 5 is lifted to 5; with a hit at y = 1 it stays put.
                float desEdge = hit.point.y;

                if (pointPos.y < desEdge)
                {
                    float scaleUp = desEdge;
                    _designReference.transform.position = new Vector3(backUpPos.x, scaleUp, backUpPos.z);
                }
            }
            
            //Check if the pointPos after apply scale has going below the ground
            if (_designReference.transform.position.y < 0)
            {
                pointPos.y = 0;
                _designReference.transform.position = pointPos;
            }
        }

        /// <summary>
        /// Submits only when a PlanetDesignObject exists under the design and its current state is
        /// PlanetDesignObject_Display. In any other case it asks for the Play state without
        /// submitting.
        /// </summary>
        public void SaveAndExitCall()
        {
            bool isExitGameState = true;
            PlanetDesignObject currentHandledDesignObject = null;
            if (_designReference == null)
            {
                isExitGameState = false;
            }
            else
            {
                currentHandledDesignObject = _designReference.GetComponentInChildren<PlanetDesignObject>();
            }
            
            if(currentHandledDesignObject == null)
            {
                isExitGameState = false;
            }
            else if (currentHandledDesignObject.CurrentState.GetStateName != PlanetDesignObject_Display.StateName)
            {
                isExitGameState = false;
            }
            
            if (!isExitGameState)
            {
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnChangeGameState", new CustomEventData {CustomStringData = PlanetGameState_Play.StateName});
                return;
            }
            
            // After submitting, the design is unselected and this state reports completion through
            // the local notifier.
            currentHandledDesignObject.SubmitChangesToServer();
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnUnselectObject", _designReference.transform);
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        /// <summary>
        /// Restores the pose recorded in SetReferenceRoutine and sends the highlight event with
        /// true, the opposite of Enter. It does not leave the state itself.
        /// </summary>
        private void ExitCall()
        {
            _designReference.transform.position = _startPosition;
            _designReference.transform.rotation = Quaternion.Euler(_startRotation);
            _designReference.transform.localScale = _startScale;
            
            _externalEventNotifier.NotifyEvent("PlanetCollab_SetGameObjectHighlightEffect", (_designReference, true));
        }
        
        private void SetReference()
        {
            StartCoroutine(SetReferenceRoutine());
        }

        /// <summary>
        /// Order matters here. The editor instance is created and a frame passes before IRTE is
        /// resolved. The design is exposed and selected before the selection handler is attached,
        /// and the start pose is read before any edit can happen.
        /// </summary>
        private IEnumerator SetReferenceRoutine()
        {
            yield return StartCoroutine(RegisterPlanetRTE());
            // Resolve comes after the wait, so it runs once the editor instance has existed for a
            // frame.
            _runTimeEditor = IOC.Resolve<IRTE>();
            _cachedExposeToEditor = _designReference.AddComponent<ExposeToEditor>();
            // Selecting the design first, then subscribing, means every later selection change is
            // turned back to it by OnSelectionChange.
            _runTimeEditor.Selection.activeObject = _designReference;
            _runTimeEditor.Selection.SelectionChanged += OnSelectionChange;

            _currentSubState = SubState.Move;
            // The initial sub-state is Move. The handler is parented to this state object, not to
            // the design.
            _cachedHandler = Instantiate(rtHandlerPrefab, _designReference.transform.position, _designReference.transform.rotation, transform);
            
            _startTransform = _designReference.transform;
            _startPosition = _startTransform.position;
            _startRotation = _startTransform.rotation.eulerAngles;
            _startScale = _startTransform.localScale;
            
            // Points the external camera at the design, keeping the previous angle, then shows the
            // modify view.
            _externalEventNotifier.NotifyEvent("CameraFSMEvent_ChangeCameraExternal", new CameraFSMSetting
            {
                cameraType = CameraFSMSetting.CameraChooseType.ExternalCamera,
                targetTransform = _designReference.transform,
                isKeepPreviousAngle = true,
            });
            
            Doozy.Engine.GameEventMessage.SendEvent("ShowModifyDesignView");
        }
        
        /// <summary>
        /// Instantiates the editor prefab under this object and yields one frame, so its caller
        /// resumes only on a later frame.
        /// </summary>
        private IEnumerator RegisterPlanetRTE()
        {
            var rteInstance = Instantiate(_planetRTEPrefab, transform);
            _cachedplanetRTEPrefab = rteInstance;
            yield return null;
        }

        /// <summary>
        /// Ignores which objects were unselected and always reselects the design, so the user
        /// cannot select anything else while this state is active.
        /// </summary>
        private void OnSelectionChange(Object[] unselectedObjects)
        {
            _runTimeEditor.Selection.activeObject = _designReference;
        }
        
        /// <summary>
        /// Undo and redo are skipped while a recording is open, so they never break into a record
        /// still in progress.
        /// </summary>
        public void UndoCall()
        {
            if (!_runTimeEditor.Undo.IsRecordingValues && !_runTimeEditor.Undo.IsRecording)
            {
                _runTimeEditor.Undo.Undo();
            }
        }

        public void RedoCall()
        {
            if (!_runTimeEditor.Undo.IsRecordingValues && !_runTimeEditor.Undo.IsRecording)
            {
                _runTimeEditor.Undo.Redo();
            }
        }
        
        /// <summary>
        /// Brackets the reset with Begin and EndRecordTransform so the change becomes one undo
        /// step. It restores one axis of the start value for the active sub-state.
        /// </summary>
        public void ResetValue(int index)
        {
            _runTimeEditor.Undo.BeginRecordTransform(_designReference.transform);

            switch (_currentSubState)
            {
                case SubState.Scale:
                    ResetScaleField(index);
                    break;
                case SubState.Move:
                    ResetPositionField(index);
                    break;
                case SubState.Rotate:
                    ResetRotationField(index);
                    break;
            }
            
            _runTimeEditor.Undo.EndRecordTransform(_designReference.transform);
        }
        
        /// <summary>
        /// Same undo bracketing as ResetValue. The typed value replaces one axis of the active
        /// sub-state's property.
        /// </summary>
        public void ModifyValue(int index, float value)
        {
            _runTimeEditor.Undo.BeginRecordTransform(_designReference.transform);
            
            switch (_currentSubState)
            {
                case SubState.Scale:
                    ModifyScaleField(index, value);
                    break;
                case SubState.Move:
                    ModifyPositionField(index, value);
                    break;
                case SubState.Rotate:
                    ModifyRotationField(index, value);
                    break;
            }
            
            _runTimeEditor.Undo.EndRecordTransform(_designReference.transform);
        }
        
        /// <summary>
        /// The typed value is relative to the same base scale that Execute uses. For example,
        /// typing 2 with a base of 0.5 on X sets localScale.x to 1.0.
        /// </summary>
        private void ModifyScaleField(int index, float value)
        {
            // Out-of-range typed values are clamped before use; the other two axes keep their
            // current scale.
            value = Mathf.Clamp(value, _designMinScale, _designMaxScale);
            Vector3 referenceObjectScale =
                DesignScaleHelper.LimitObjectScaleWithReferenceObjectWithStandardScale(_meshFilterInfo, _referenceObjectRenderer, _designNormalizeScale, _designNormalizeScale);
            Vector3 globalDesignScale = new Vector3(Mathf.Max(referenceObjectScale.x * _standardScale, 1e-06f), Mathf.Max(referenceObjectScale.y * _standardScale, 1e-06f), Mathf.Max(referenceObjectScale.z * _standardScale, 1e-06f));
            
            // An index other than 0 to 2 changes no axis, but the unchanged scale is still written
            // back.
            Vector3 scale = _designReference.transform.localScale;
            
            switch (index)
            {
                case 0:
                    scale.x = globalDesignScale.x * value;
                    break;
                case 1:
                    scale.y = globalDesignScale.y * value;
                    break;
                case 2:
                    scale.z = globalDesignScale.z * value;
                    break;
            }
            
            _designReference.transform.localScale = scale;
        }
        
        
        /// <summary>
        /// The typed value is a world coordinate. Y is not ground-clamped here, but the next
        /// Execute in Move mode applies LimitSnapPoint.
        /// </summary>
        private void ModifyPositionField(int index, float value)
        {
            Vector3 position = _designReference.transform.position;
            
            switch (index)
            {
                case 0:
                    position.x = value;
                    break;
                case 1:
                    position.y = value;
                    break;
                case 2:
                    position.z = value;
                    break;
            }

            _designReference.transform.position = position;
        }
        
        /// <summary>
        /// Unity reads back Euler angles in 0 to 360, so the two untouched axes may take values
        /// equal in rotation to, but different in number from, the ones last typed.
        /// </summary>
        private void ModifyRotationField(int index, float value)
        {
            Vector3 rotation = _designReference.transform.eulerAngles;
            
            switch (index)
            {
                case 0:
                    rotation.x = value;
                    break;
                case 1:
                    rotation.y = value;
                    break;
                case 2:
                    rotation.z = value;
                    break;
            }
            
            _designReference.transform.eulerAngles = rotation;
        }
        
        /// <summary>
        /// Unlike a typed value, the reset copies the start localScale itself, with no clamping or
        /// conversion to a relative value.
        /// </summary>
        private void ResetScaleField(int index)
        {
            Vector3 scale = _designReference.transform.localScale;
            
            switch (index)
            {
                case 0:
                    scale.x = _startScale.x;
                    break;
                case 1:
                    scale.y = _startScale.y;
                    break;
                case 2:
                    scale.z = _startScale.z;
                    break;
            }
            
            _designReference.transform.localScale = scale;
        }
        
        private void ResetPositionField(int index)
        {
            Vector3 position = _designReference.transform.position;
            
            switch (index)
            {
                case 0:
                    position.x = _startPosition.x;
                    break;
                case 1:
                    position.y = _startPosition.y;
                    break;
                case 2:
                    position.z = _startPosition.z;
                    break;
            }
            
            _designReference.transform.position = position;
        }
        
        private void ResetRotationField(int index)
        {
            Vector3 rotation = _designReference.transform.eulerAngles;
            
            switch (index)
            {
                case 0:
                    rotation.x = _startRotation.x;
                    break;
                case 1:
                    rotation.y = _startRotation.y;
                    break;
                case 2:
                    rotation.z = _startRotation.z;
                    break;
            }
            
            _designReference.transform.eulerAngles = rotation;
        }
        
        /// <summary>
        /// Ignored until SetReferenceRoutine has resolved the editor, and for indices outside 0 to
        /// 2.
        /// </summary>
        private void SetMode(int index)
        {
            if (_runTimeEditor == null)
            {
                return;
            }
            
            // Each case sets the sub-state and the gizmo tool together so that the Execute report
            // and the typed fields match the gizmo in use.
            switch (index)
            {
                case 0:
                    _currentSubState = SubState.Scale;
                    _runTimeEditor.Tools.Current = RuntimeTool.Scale;
                    break;
                case 1:
                    _currentSubState = SubState.Move;
                    _runTimeEditor.Tools.Current = RuntimeTool.Move;
                    break;
                case 2:
                    _currentSubState = SubState.Rotate;
                    _runTimeEditor.Tools.Current = RuntimeTool.Rotate;
                    break;
            }
        }
    }
}
