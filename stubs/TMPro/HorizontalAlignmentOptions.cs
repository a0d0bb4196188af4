// Stand-in for TMPro.HorizontalAlignmentOptions (TextMesh Pro), with its numbers: the horizontal bits of TextAlignmentOptions.
namespace TMPro
{
    [System.Flags]
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
}
