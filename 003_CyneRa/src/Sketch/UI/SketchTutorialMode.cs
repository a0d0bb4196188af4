namespace Sketch.UI
{
    /// <summary>The popup modes of SketchTutorialInfoContainer.Mode: 2 shows the close button.</summary>
    public static class SketchTutorialMode
    {
        public const int Sketch2DDrawingTools = 2;
    }
}
