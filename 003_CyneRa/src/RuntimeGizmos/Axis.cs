namespace RuntimeGizmos
{
    /// <summary>
    /// A gizmo handle's axis; Any is the free (centre / uniform) handle.
    /// </summary>
    public enum Axis { None, X, Y, Z, Any }
}
