using System.Collections.Generic;

namespace MinimumSpanningTree
{
    /// <summary>
    /// An algorithm that finds the edges of a minimum spanning tree (or forest).
    /// </summary>
    interface IMinTree
    {
        List<MST_Edge> FindMinTree();
    }
}
