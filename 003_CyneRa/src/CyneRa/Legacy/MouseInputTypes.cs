namespace CyneRa.Legacy
{
    /// <summary>Mouse button indices as Input.GetMouseButton takes them.</summary>
    public enum MouseInputTypes
    {
        Left = 0,
        Right = 1,
        Middle = 2
    }
}
