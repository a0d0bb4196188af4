// Stand-in for BooleanRTLib (Boolean RT runtime CSG asset): the kinds of boolean operation.
public static class BooleanRTLib
{
    public enum BooleanType
    {
        Union,
        Intersection,
        Subtraction
    }
}
