/*
 * Stores a handle kind, axis and axis sign; one per GameObject.
 */
using UnityEngine;

namespace RuntimeGizmos
{
    [DisallowMultipleComponent]
    public sealed class GizmoHandleTag : MonoBehaviour
    {
        public GizmoHandleKind Kind;
        public Axis Axis;
        public float AxisSign = 1f;
    }
}
