/*
 * Builds edges from an adjacency list and picks tree edges Kruskal-style. Edges are sorted by
 * weight, then accepted in order unless both endpoints give the same findset result. The endpoints
 * of each accepted edge are joined with union.
 */
using System.Collections.Generic;

namespace MinimumSpanningTree
{
    class Kruskal : IMinTree
    {
        private DisjointSet _djset;
        private int _numNodes;
        
        private List<MST_Edge> _edge = new List<MST_Edge>();
        public Kruskal(List<(string UniqueId, HashSet<string> Neighbors)> graph)
        {
            _djset = new DisjointSet(graph.Count + 1);
            _edge = EdgeHandler.InitEdges(graph);
            _numNodes = EdgeHandler.CalculateNumNodes(_edge);
        }

        public List<MST_Edge> FindMinTree()
        {
            // The comparer returns -1 when e1.weight is smaller, 1 when it is larger and 0 when
            // equal, which gives ascending weight order.
            _edge.Sort((MST_Edge e1, MST_Edge e2) => e1.weight <= e2.weight ? e1.weight >= e2.weight ? 0 : -1 : 1);
            
            var mstEdges = new List<MST_Edge>();
            int i, j;
            for (i = 1; i <= _numNodes; i++)
            {
                _djset.makeset(i);
            }

            // i counts accepted edges and j scans the sorted edges. The loop stops at _numNodes -
            // 1 accepted edges or when the edges run out.
            for (i = 0, j = 0; i < (_numNodes - 1) && j < _edge.Count; j++)
            {
                if (_djset.findset(_edge[j].v1) == _djset.findset(_edge[j].v2)) continue;
                
                mstEdges.Add(_edge[j]);
                i++;
                _djset.union(_edge[j].v1, _edge[j].v2);
            }
            
            return mstEdges;
        }

} 


}
