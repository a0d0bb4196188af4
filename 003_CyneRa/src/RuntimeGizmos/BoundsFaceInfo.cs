namespace RuntimeGizmos
{
    /// <summary>
    /// A face of the selection's bounds box: the axis it is normal to and its side (+1 or -1).
    /// </summary>
    public struct BoundsFaceInfo
    {
        public Axis Axis;
        public float AxisSign;
        public bool IsValid;
    }
}
