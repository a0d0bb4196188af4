namespace Sketch.UI
{
    /// <summary>The tutorial popup modes of SketchTutorialInfoContainer.Mode: 2 shows the close button.</summary>
    public static class SketchDisplayMode
    {
        public const int CreativeModeDemo = 2;
    }
}
