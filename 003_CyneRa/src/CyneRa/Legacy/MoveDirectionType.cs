namespace CyneRa.Legacy
{
    //Used to determine the direction of 'snap' MoveUI
    public enum MoveDirectionType
    {
        None,Left,Right,Up,Down,Forward,Backward
    }
}
