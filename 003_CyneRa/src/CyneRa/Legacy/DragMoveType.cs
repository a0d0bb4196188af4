namespace CyneRa.Legacy
{
    //Used to determine the Type of DragMove
    public enum DragMoveType
    {
        None,
        FreeMove,
        OnPlane,
        OnAxis,
        SingleAxisMove,
        StepMove
    }
}
