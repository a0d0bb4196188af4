/*
 * Outcomes of an inside or outside query between a source mesh and a cut mesh.
 */
namespace MCut_Dotnet
{
    public enum InOutQueryResultType
    {
        NoIntersection,
        StandardIntersection,
        SourceInsideCut,
        CutInsideSource,
        Unknown,
    }
}
