/*
 * Four scene display modes; DefaultMode comes first and is the default.
 */
namespace Sketch.Core
{
    public enum SceneObjectDisplayMode
    {
        DefaultMode,
        HighlightPolygons,
        ShowSolidShapesOnly,
        ShowAll
    }
}
