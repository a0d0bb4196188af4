namespace RuntimeGizmos
{
    /// <summary>
    /// The kind of handle a gizmo collider stands for (see GizmoHandleTag).
    /// </summary>
    public enum GizmoHandleKind { MoveArrow, ScaleCube, ScaleNeck }
}
