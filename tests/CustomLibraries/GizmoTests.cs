/*
 * Tests the transform gizmo's shared logic with no dragging: a minimal move gizmo, transform
 * commands grouped and undone through a DropoutStack, target selection commands, and snap
 * arithmetic. A TransformCommand captures a transform's old values when it is constructed and its
 * new values on StoreNewTransformValues. The order construct, change, store therefore decides what
 * undo and redo restore.
 */
using System.Collections;
using System.Collections.Generic;
using CommandUndoRedo;
using RuntimeGizmos;
using UnityEngine;
using Xunit;

namespace Tests.CustomLibraries
{
    /// <summary>J32 (the parts the 2D and 3D gizmos share): a drag's transform commands undo and redo as one step, and the selection rules.</summary>
    public class GizmoTests
    {
        /// <summary>The least a gizmo supplies: its transform type; dragging is the 2D and 3D gizmos' own.</summary>
        class MoveGizmo : TransformGizmo
        {
            /// <summary>
            /// TransformSelected yields at once, so no drag ever runs here.
            /// </summary>
            protected override TransformType TransformType => TransformType.Move;
            protected override IEnumerator TransformSelected(TransformType transType) { yield break; }
        }

        [Fact]
        public void ADragsCommandGroupPutsTheTargetsBackOnUndoAndAgainOnRedo()
        {
            EngineLoop.Reset();
            // The gizmo is added to an object that carries a Camera.
            var gizmo = new GameObject("Gizmo").AddComponent<Camera>().gameObject.AddComponent<MoveGizmo>();
            var a = new GameObject("A").transform;
            var b = new GameObject("B").transform;
            b.position = new Vector3(0, 1, 0);

            // Constructing each command before the changes below captures the old values: a at the
            // origin, and b at (0,1,0) with unit scale.
            var commands = new List<ICommand> { new TransformCommand(gizmo, a), new TransformCommand(gizmo, b) };
            a.position = new Vector3(2, 0, 0);
            a.rotation = Quaternion.Euler(0, 90, 0);
            b.localScale = new Vector3(2, 2, 2);
            // Storing after the changes captures the new values that the group reapplies on
            // Execute.
            foreach (var command in commands) ((TransformCommand)command).StoreNewTransformValues();
            var group = new CommandGroup();
            group.Set(commands);
            ICommand handed = null;
            // The static hook is set, called the way a drag's end would call it, then reset to
            // null so later tests don't see this handler.
            TransformGizmo.onCommandGroupAdded = c => handed = c;
            TransformGizmo.onCommandGroupAdded(group);
            TransformGizmo.onCommandGroupAdded = null;

            // A DropoutStack of capacity 10 stands in as the undo history; popping and undoing
            // restores every target in the group.
            var undo = new DropoutStack<ICommand>(10);
            undo.Push(handed);
            undo.Pop().UnExecute();
            Assert.Equal(Vector3.zero, a.position);
            Assert.Equal(Quaternion.identity, a.rotation);
            Assert.Equal(Vector3.one, b.localScale);
            Assert.Equal(new Vector3(0, 1, 0), b.position);

            // Redo applies the stored new values; the rotation is checked by its y angle within a
            // tolerance because the quaternion round trip isn't exact.
            group.Execute();
            Assert.Equal(new Vector3(2, 0, 0), a.position);
            Assert.Equal(90f, a.eulerAngles.y, 3);
            Assert.Equal(new Vector3(2, 2, 2), b.localScale);
        }

        [Fact]
        public void TheSelectionTakesRootsOnlyAndItsCommandsUndo()
        {
            EngineLoop.Reset();
            var gizmo = new GameObject("Gizmo").AddComponent<Camera>().gameObject.AddComponent<MoveGizmo>();
            var parent = new GameObject("Parent").transform;
            parent.position = new Vector3(3, 0, 0);
            var child = new GameObject("Child").transform;
            child.SetParent(parent, false);
            var other = new GameObject("Other").transform;

            // A child whose parent is already a target is refused, so only roots are kept. The
            // parent becomes the main root, and the pivot is its position, (3,0,0).
            gizmo.AddTarget(parent);
            gizmo.AddTarget(child);
            Assert.False(gizmo.ContainsTarget(child));
            Assert.Same(parent, gizmo.MainTargetRoot);
            Assert.Equal(new Vector3(3, 0, 0), gizmo.PivotPoint);

            // The command takes the selection as it was before; undo removes other and brings back
            // that list.
            var add = new AddTargetCommand(gizmo, other, new List<Transform> { parent });
            add.Execute();
            Assert.True(gizmo.ContainsTarget(other));
            add.UnExecute();
            Assert.False(gizmo.ContainsTarget(other));
            Assert.True(gizmo.ContainsTarget(parent));

            // Clearing and then undoing puts parent back as the main root.
            var clear = new ClearTargetsCommand(gizmo, new List<Transform> { parent });
            clear.Execute();
            Assert.False(gizmo.HasTargets);
            clear.UnExecute();
            Assert.Same(parent, gizmo.MainTargetRoot);

            // Replaces the whole selection with a single target.
            gizmo.ClearAndAddTarget(other);
            Assert.Same(other, gizmo.MainTargetRoot);
            Assert.False(gizmo.ContainsTarget(parent));
        }

        [Fact]
        public void SnappingReleasesWholeStepsAndCarriesTheRest()
        {
            // Whole steps are released and the remainder carried. 2.5 with step 1 gives 2, rest
            // 0.5; -20 with step 15 gives -15, rest -5; 0.4 with step 1 gives 0, rest 0.4. Step 0
            // passes 0.4 straight through.
            Assert.Equal(2f, TransformGizmo.CalculateSnapAmount(1f, 2.5f, out float rest), 4);
            Assert.Equal(0.5f, rest, 4);
            Assert.Equal(-15f, TransformGizmo.CalculateSnapAmount(15f, -20f, out rest), 4);
            Assert.Equal(-5f, rest, 4);
            Assert.Equal(0f, TransformGizmo.CalculateSnapAmount(1f, 0.4f, out rest), 4);
            Assert.Equal(0.4f, rest, 4);
            Assert.Equal(0.4f, TransformGizmo.CalculateSnapAmount(0f, 0.4f, out rest), 4);
            // Scale within All counts in local space but not in global space.
            Assert.True(TransformType.All.TransformTypeContains(TransformType.Scale, TransformSpace.Local));
            Assert.False(TransformType.All.TransformTypeContains(TransformType.Scale, TransformSpace.Global));
        }
    }
}
