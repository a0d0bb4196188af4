/*
 * Keeps a table of sketch drawing states keyed by SketchStateType, switches between them and runs
 * the current one every frame. InitSketchStateMachine must fill the table before
 * ChangeState(SketchStateType) does anything, because unknown keys are silently ignored. Each
 * switch calls Exit on the old state, then Enter on the new one, and Update then calls Process on
 * the current state each frame. DisposeAndResetStateMachine exits the current state and empties
 * the table, leaving the handler with no state until the table is filled again.
 */
using System.Collections.Generic;
using Sketch.Components.UI;
using Sketch.Core.FSM;
using Sketch.UI.ContextWheel;
using UnityEngine;
using SketchInteractableElement = Sketch.UI.ContextWheel.SketchInteractableElement;

namespace Sketch.Core
{
    public class SketchStateHandler : MonoBehaviour
    {
        /// <summary>
        /// Holds one state object per key. The None key maps to null, so switching to None exits
        /// the current state and leaves none active.
        /// </summary>
        public Dictionary<SketchStateType, SketchDrawingState> LoadedSketchStates { get; } = new Dictionary<SketchStateType, SketchDrawingState>();

        /// <summary>
        /// The active state, or null before the first switch, after switching to None, and after
        /// DisposeAndResetStateMachine.
        /// </summary>
        public SketchDrawingState CurrentState
        {
            get;
            private set;
        }

        /// <summary>
        /// Comes from the active state's own StateType rather than from the key used to look it up.
        /// When there is no state, it falls back to None.
        /// </summary>
        public SketchStateType CurrentStateType
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears first, so calling this again rebuilds the table. Without the Clear, the
        /// Dictionary.Add calls would throw on the keys that already exist.
        /// </summary>
        public void InitSketchStateMachine()
        {
            LoadedSketchStates.Clear();
            LoadedSketchStates.Add(SketchStateType.None, null);
            // Each constructor takes a SketchStateType that is different from the key it is stored
            // under; Transform3DShape is the exception, as noted below.
            var idle = new Idle(SketchStateType.None);
            LoadedSketchStates.Add(SketchStateType.Idle, idle);
            var slerpBack = new SlerpToPrevious(SketchStateType.Idle);
            LoadedSketchStates.Add(SketchStateType.SlerpToPrevious, slerpBack);
            var transform2d = new Transform2DShape(SketchStateType.SlerpToPrevious);
            // The 2D transform state is stored under the Move2DPoint key, not under a key named
            // after the class.
            LoadedSketchStates.Add(SketchStateType.Move2DPoint, transform2d);
            var edit2D = new EditSelectedSketch(SketchStateType.None);
            LoadedSketchStates.Add(SketchStateType.EditSelectedSketch, edit2D);
            var slerpToPlane = new SlerpToPlane(SketchStateType.Move2DPoint, Quaternion.identity);
            LoadedSketchStates.Add(SketchStateType.SlerpToPlane, slerpToPlane);
            var waitPlane = new WaitForPlaneSelection(SketchStateType.SlerpToPlane);
            LoadedSketchStates.Add(SketchStateType.WaitForPlaneSelection, waitPlane);
            var sketching = new SketchingShape(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.SketchingShape, sketching);
            var scaling = new Scale2DShape(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.Scale2DShape, scaling);
            var heightExtrude = new SketchDrawingState_HeightExtrude(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Extrude, heightExtrude);
            var orientState = new OrientWorld(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.OrientWorld, orientState);
            var dragRectState = new DragRectangleShape(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.DragRectangleShape, dragRectState);
            var dragCircleState = new DragCircleShape(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.DragCircleShape, dragCircleState);
            var dragPolyState = new DragPolygonShape(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.DragPolygonShape, dragPolyState);
            // Three separate Transform3DShape instances are created. Each receives its own key as
            // the first argument and a second state type after it.
            var move3DState = new Transform3DShape(SketchStateType.Move3DShape, SketchStateType.Idle);
            LoadedSketchStates.Add(SketchStateType.Move3DShape, move3DState);
            var scale3DState = new Transform3DShape(SketchStateType.Scale3DShape, SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Scale3DShape, scale3DState);
            var rotateState = new Transform3DShape(SketchStateType.Rotate3DShape, SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Rotate3DShape, rotateState);
            var booleanState = new SketchDrawingState_Boolean(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Boolean3DShape, booleanState);
            var groupState = new SketchDrawingState_Group(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Group3DShape, groupState);
            var addNodeState = new SketchDrawingState_AddNodeConstrain(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.AddNodeConstraint, addNodeState);
            var dataInitializationState = new SketchDrawingState_DataInitialization(SketchStateType.Idle);
            LoadedSketchStates.Add(SketchStateType.DataInitState, dataInitializationState);
            var change3DColorState = new SketchDrawingState_Change3DShapeColor(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Change3DShapeColor, change3DColorState);
            var faceExtrudeState = new SketchDrawingState_FaceExtrude(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.FaceExtrude, faceExtrudeState);
            var bevel2State = new SketchDrawingState_Bevel(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Bevel, bevel2State);
            var sketchChangeTangentState = new Sketch2DState_ChangeTangent(SketchStateType.Move2DPoint);
            LoadedSketchStates.Add(SketchStateType.ChangeSketchTangent, sketchChangeTangentState);
            var addPrimitiveState = new SketchDrawingState_AddPrimitiveShape(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.AddPrimitiveSolid, addPrimitiveState);
            var addTextState = new SketchDrawingState_AddText(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.AddText, addTextState);
            // The magnet indicator prefab is read from SketchDrawingResourceManager at this point,
            // so that resource must be available before this method runs.
            var magnetState = new SketchDrawingState_Magnet3D(SketchStateType.Move3DShape, SketchDrawingResourceManager.MagnetIndicatorPrefab);
            LoadedSketchStates.Add(SketchStateType.Magnet3DShape, magnetState);
            var patternState = new SketchDrawingState_Pattern(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.Pattern3DShape, patternState);
            var alignmentState = new SketchDrawingState_Alignment(SketchStateType.Move3DShape);
            LoadedSketchStates.Add(SketchStateType.AlignmentTool, alignmentState);
        }

        /// <summary>
        /// Switches to null first so the current state's Exit runs while its object still exists.
        /// Only then are the states dropped.
        /// </summary>
        public void DisposeAndResetStateMachine()
        {
            ChangeState(null);
            LoadedSketchStates.Clear();
        }

        /// <summary>
        /// Returns true if the given state renders in stereo (3D mode)
        /// </summary>
        public static bool IsStereoState(SketchStateType targetStateType, bool includeTransition = false)
        {
            // Listed types return true regardless of includeTransition. SlerpToPlane and
            // SlerpToPrevious return true only when includeTransition is set, so
            // IsStereoState(SlerpToPlane) is false and IsStereoState(SlerpToPlane, true) is true.
            // None and all 2D states return false.
            switch (targetStateType)
            {
                case SketchStateType.Idle:
                case SketchStateType.Extrude:
                case SketchStateType.Move3DShape:
                case SketchStateType.Scale3DShape:
                case SketchStateType.Rotate3DShape:
                case SketchStateType.Boolean3DShape:
                case SketchStateType.Change3DShapeColor:
                case SketchStateType.FaceExtrude:
                case SketchStateType.Bevel:
                case SketchStateType.AddPrimitiveSolid:
                case SketchStateType.Group3DShape:
                case SketchStateType.AddText:
                case SketchStateType.Magnet3DShape:
                case SketchStateType.Pattern3DShape:
                case SketchStateType.AlignmentTool:
                case SketchStateType.OrientWorld:
                    return true;
                default:
                    if (includeTransition && (targetStateType == SketchStateType.SlerpToPlane || targetStateType == SketchStateType.SlerpToPrevious))
                    {
                        return true;
                    }
                    return false;
            }
        }

        public void ChangeState(SketchStateType toState)
        {
            // A key with no entry, for example any key before InitSketchStateMachine runs, leaves
            // the current state untouched.
            if (!LoadedSketchStates.ContainsKey(toState))
            {
                return;
            }

            ChangeState(LoadedSketchStates[toState]);
        }

        /// <summary>
        /// The order is deliberate: the old state's Exit runs while it is still CurrentState, and
        /// the new state's Enter runs after CurrentState and CurrentStateType already point at it.
        /// A null newState simply ends the current state.
        /// </summary>
        private void ChangeState(SketchDrawingState newState)
        {
            CurrentState?.Exit();
            CurrentState = newState;
            CurrentStateType = CurrentState?.StateType ?? SketchStateType.None;
            CurrentState?.Enter();
        }

        /// <summary>
        /// Runs once per frame as a Unity callback; when no state is active it does nothing.
        /// </summary>
        public void Update()
        {
            CurrentState?.Process();
        }
    }
}
