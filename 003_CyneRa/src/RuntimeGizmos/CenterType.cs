namespace RuntimeGizmos
{
    /// <summary>
    /// All: the centre of the bounds of a target and its children; Solo: of the target alone.
    /// </summary>
    public enum CenterType { All, Solo }
}
