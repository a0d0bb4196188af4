/*
 * Subtraction is an alias for ANotB at 0. BNotA is 1, Union 2 and Intersection 3.
 */
namespace MCut_Dotnet
{
    public enum McutOperationType
    {
        ANotB,
        Subtraction = ANotB,
        BNotA,
        Union,
        Intersection,
    }
}
