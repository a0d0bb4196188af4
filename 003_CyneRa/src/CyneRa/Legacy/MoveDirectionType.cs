namespace CyneRa.Legacy
{
    //Used to determine the direction of 'snap' MoveUI
    public enum MoveDirectionType
    {
        None,Left,Right,Up,Down,Forward,Backward,
        // Values the callers use that were missing:
        MOVEDIRECTIONTYPE_STEP
    }
}
