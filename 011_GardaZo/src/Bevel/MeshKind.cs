/*
 * Five vertex-mesh kinds, None through Cutoff, stored in BevelVertex.MeshKind.
 */
namespace GardaZo.Bevel
{
    public enum MeshKind
    {
        None = 0,
        Poly = 1,
        Adj = 2,
        TriFan = 3,
        Cutoff = 4,
    }
}
