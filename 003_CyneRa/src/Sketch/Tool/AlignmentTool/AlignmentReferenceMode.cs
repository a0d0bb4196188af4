namespace Sketch.Tool.AlignmentTool
{
    public enum AlignmentReferenceMode
    {
        SelectionBounds,
        LastSelected,
        // The panel's last-selected toggle, the gizmo's colour and the state's reference unit name one mode.
        LastSelectedShape = LastSelected,
        TargetReference = LastSelected
    }
}
