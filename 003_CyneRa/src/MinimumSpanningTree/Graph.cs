/*
 * Builds adjacency lists from an edge list by adding each edge to the list of both of its
 * endpoints. It stores as Length the number of distinct endpoint indices.
 */
using System.Collections.Generic;

namespace MinimumSpanningTree
{
    class Graph
    {
        private int length;
        
        
        public int Length => length;

        /// <summary>
        /// Endpoint indices must be below this value, or indexing adjList throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int MAX_NODES = 256;

        private List<MST_Edge> edgeList;
        private LinkedList<MST_Edge>[] adjList;

        public Graph(List<MST_Edge> edgeList)
        {
            this.edgeList = edgeList;
            adjList = new LinkedList<MST_Edge>[MAX_NODES];
            for (int v = 0; v < MAX_NODES; v++)
            {
                this.adjList[v] = new LinkedList<MST_Edge>();
            }

            initAdjList();
            
            length = EdgeHandler.CalculateNumNodes(edgeList);
        }

        /// <summary>
        /// Returns the stored list itself, so changing it changes the graph's adjacency.
        /// </summary>
        public LinkedList<MST_Edge> getList(int v)
        {
            return adjList[v];
        }

        private void initAdjList()
        {
            for (int i = 0; i < edgeList.Count; i++)
            {
                adjList[edgeList[i].v1].AddLast(edgeList[i]);
                adjList[edgeList[i].v2].AddLast(edgeList[i]);
            }
        }
    } 


}
