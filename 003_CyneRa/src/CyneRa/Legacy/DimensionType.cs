/*
 * Axis selector with explicit numbers: None is 0, X is 1, Y is 2 and Z is 3.
 */
namespace CyneRa.Legacy { 
    public enum DimensionType {
        None = 0,
        X = 1,
        Y = 2,
        Z = 3
    };
}
