namespace CyneRa.Legacy
{
    //General-purpose boolean operation mode (i.e. subtract or intersection)
    //Used in boolean history actions and remove through-beam jpb
    //NOTE: ORDER OF THESE ENUMS CANNOT BE EDITED, AS DEPLOYED APPS ALREADY HAVE THESE VALUES HARD CODED
    public enum BooleanMode {Subtract,Intersect}
}
