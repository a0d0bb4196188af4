namespace CyneRa.PrintCheck
{
    /// <summary>
    /// The stage of a print check as shown on the print shop panel.
    /// </summary>
    public enum PrintCheckStateType
    {
        Unchecked,
        Not_Checked,
        Union,
        FloatingShapesTest,
        ThicknessTest,
        Complete
    }
}
