/*
 * Tags a face as original, vertex, edge, reconstructed, or none.
 */
namespace GardaZo.Bevel
{
    public enum FaceKind
    {
        None = 0,
        Orig = 1,
        Vert = 2,
        Edge = 3,
        Recon = 4,
    }
}
