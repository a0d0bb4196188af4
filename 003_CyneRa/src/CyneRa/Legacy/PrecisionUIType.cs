namespace CyneRa.Legacy
{
    //Used to determine the precision UI menu type
    public enum PrecisionUIType {
        None=0, Dimension, Rotation, Position
    }
}
