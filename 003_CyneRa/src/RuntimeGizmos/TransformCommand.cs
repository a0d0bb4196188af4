using CommandUndoRedo;
using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// One target's transform change by the gizmo: the values when the drag began (OldValues) and
    /// when it ended (NewValues, kept by StoreNewTransformValues). Execute applies the new values,
    /// UnExecute puts the old ones back; both move the gizmo's pivot along.
    /// </summary>
    public class TransformCommand : ICommand
    {
        public struct TransformValues
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
        }

        private readonly TransformGizmo transformGizmo;

        public Transform TargetTransform { get; private set; }
        public TransformValues OldValues { get; private set; }
        public TransformValues NewValues { get; private set; }

        public TransformCommand(TransformGizmo transformGizmo, Transform transform)
        {
            this.transformGizmo = transformGizmo;
            TargetTransform = transform;
            OldValues = Capture(transform);
            NewValues = OldValues;
        }

        public void StoreNewTransformValues()
        {
            NewValues = Capture(TargetTransform);
        }

        public void Execute()
        {
            Apply(NewValues);
        }

        public void UnExecute()
        {
            Apply(OldValues);
        }

        private static TransformValues Capture(Transform transform)
        {
            return new TransformValues { position = transform.position, rotation = transform.rotation, scale = transform.localScale };
        }

        private void Apply(TransformValues values)
        {
            if (TargetTransform == null) return;
            TargetTransform.position = values.position;
            TargetTransform.rotation = values.rotation;
            TargetTransform.localScale = values.scale;
            if (transformGizmo != null) transformGizmo.SetPivotPoint();
        }
    }
}
