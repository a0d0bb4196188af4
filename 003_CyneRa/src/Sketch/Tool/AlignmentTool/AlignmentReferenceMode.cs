namespace Sketch.Tool.AlignmentTool
{
    public enum AlignmentReferenceMode
    {
        SelectionBounds,
        LastSelected,
        LastSelectedShape,
        TargetReference
    }
}
