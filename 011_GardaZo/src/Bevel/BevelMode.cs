/*
 * Selects whether a bevel acts on edges or vertices; both presets use Edges.
 */
namespace GardaZo.Bevel
{
    public enum BevelMode
    {
        Edges = 0,

        Vertices = 1
    }
}
