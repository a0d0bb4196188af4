/*
 * Selection changes as undoable commands, plus a container for per-axis vertex lists. Each command
 * holds the TransformGizmo and a target, and it applies or reverses the change through AddTarget,
 * RemoveTarget and ClearTargets, always passing false. The commands that take targetRoots copy
 * that list when they are built, so later changes to the caller's list do not alter what UnExecute
 * restores.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// Add appends another instance's four lists onto these; Clear empties them in place.
    /// </summary>
    public class AxisVectors
    {
        public List<Vector3> x = new List<Vector3>();
        public List<Vector3> y = new List<Vector3>();
        public List<Vector3> z = new List<Vector3>();
        public List<Vector3> all = new List<Vector3>();

        public void Add(AxisVectors axisVectors)
        {
            x.AddRange(axisVectors.x);
            y.AddRange(axisVectors.y);
            z.AddRange(axisVectors.z);
            all.AddRange(axisVectors.all);
        }

        public void Clear()
        {
            x.Clear();
            y.Clear();
            z.Clear();
            all.Clear();
        }
    }

    public abstract class SelectCommand : CommandUndoRedo.ICommand
    {
        protected Transform target;
        protected TransformGizmo transformGizmo;

        public SelectCommand(TransformGizmo transformGizmo, Transform target)
        {
            this.transformGizmo = transformGizmo;
            this.target = target;
        }

        public abstract void Execute();
        public abstract void UnExecute();
    }

    public class AddTargetCommand : SelectCommand
    {
        /// <summary>
        /// Selection roots present before this target was added.
        /// </summary>
        List<Transform> targetRoots = new List<Transform>();

        public AddTargetCommand(TransformGizmo transformGizmo, Transform target, List<Transform> targetRoots) : base(transformGizmo, target)
        {
            this.targetRoots.AddRange(targetRoots);
        }

        public override void Execute()
        {
            transformGizmo.AddTarget(target, false);
        }

        public override void UnExecute()
        {
            // Removes the added target, then re-adds each earlier root.
            transformGizmo.RemoveTarget(target, false);
            for (int i = 0; i < targetRoots.Count; i++)
                transformGizmo.AddTarget(targetRoots[i], false);
        }
    }

    public class RemoveTargetCommand : SelectCommand
    {
        public RemoveTargetCommand(TransformGizmo transformGizmo, Transform target) : base(transformGizmo, target)
        {
        }

        public override void Execute()
        {
            transformGizmo.RemoveTarget(target, false);
        }

        public override void UnExecute()
        {
            transformGizmo.AddTarget(target, false);
        }
    }

    public class ClearTargetsCommand : SelectCommand
    {
        List<Transform> targetRoots = new List<Transform>();

        /// <summary>
        /// No single target applies here, so null is passed as the target.
        /// </summary>
        public ClearTargetsCommand(TransformGizmo transformGizmo, List<Transform> targetRoots) : base(transformGizmo, null)
        {
            this.targetRoots.AddRange(targetRoots);
        }

        public override void Execute()
        {
            transformGizmo.ClearTargets(false);
        }

        public override void UnExecute()
        {
            // Re-adds every root from the snapshot without clearing first.
            for (int i = 0; i < targetRoots.Count; i++)
                transformGizmo.AddTarget(targetRoots[i], false);
        }
    }

    public class ClearAndAddTargetCommand : SelectCommand
    {
        List<Transform> targetRoots = new List<Transform>();

        public ClearAndAddTargetCommand(TransformGizmo transformGizmo, Transform target, List<Transform> targetRoots) : base(transformGizmo, target)
        {
            this.targetRoots.AddRange(targetRoots);
        }

        public override void Execute()
        {
            transformGizmo.ClearTargets(false);
            transformGizmo.AddTarget(target, false);
        }

        public override void UnExecute()
        {
            // Removes the new target, then restores the earlier roots.
            transformGizmo.RemoveTarget(target, false);
            for (int i = 0; i < targetRoots.Count; i++)
                transformGizmo.AddTarget(targetRoots[i], false);
        }
    }
}
