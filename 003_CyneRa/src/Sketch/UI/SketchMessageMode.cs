namespace Sketch.UI
{
    /// <summary>The popup modes of SketchMessageInfoContainer.Mode: 0 OK button only, 1 yes/no.</summary>
    public static class SketchMessageMode
    {
        public const int Mode1 = 1;
    }
}
