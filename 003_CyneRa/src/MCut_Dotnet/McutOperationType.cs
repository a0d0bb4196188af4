namespace MCut_Dotnet
{
    public enum McutOperationType
    {
        ANotB,
        BNotA,
        Union,
        Intersection,
    }
}
