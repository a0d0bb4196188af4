/*
 * Turns a list of vertices that carry neighbor ids into undirected edges for the spanning-tree
 * code. Each InitEdges overload first rebuilds the shared VertexRemapDict, which gives every
 * UniqueId a dense index in list order. It then emits one MST_Edge per unordered neighbor pair,
 * carrying both the string ids and those indices. CalculateNumNodes counts the distinct indices
 * that appear in an edge list.
 */
using System.Collections.Generic;
using Sketch.Core;

namespace MinimumSpanningTree
{
    static class EdgeHandler
    {
        /// <summary>
        /// Static and shared by every caller. Each UpdateRemapDictionary or InitEdges call clears
        /// it, so the indices in edges built earlier refer to the mapping that was current when
        /// they were built.
        /// </summary>
        public static Dictionary<string, int> VertexRemapDict { get; set; } = new();

        /// <summary>
        /// Maps the i-th node's UniqueId to i, so ids [a, b, c] become a→0, b→1, c→2. A repeated
        /// UniqueId makes Dictionary.Add throw ArgumentException after the dictionary has already
        /// been cleared.
        /// </summary>
        public static void UpdateRemapDictionary(List<(string UniqueId, SketchPlanePoint planePoint)> dataNodes)
        {
            VertexRemapDict.Clear();
            int remapId = 0;
            for (int i = 0; i < dataNodes.Count; i++)
            {
                VertexRemapDict.Add(dataNodes[i].UniqueId, remapId++);
            }
        }

        /// <summary>
        /// Gives the same numbering as the other overload, read from the adjacency list instead of
        /// plane points.
        /// </summary>
        public static void UpdateRemapDictionary(List<(string UniqueId, HashSet<string> Neighbors)> graph)
        {
            VertexRemapDict.Clear();
            int remapId = 0;
            for (int i = 0; i < graph.Count; i++)
            {
                VertexRemapDict.Add(graph[i].UniqueId, remapId++);
            }
        }

        public static List<MST_Edge> InitEdges(List<(string UniqueId, SketchPlanePoint planePoint)> dataNodes)
        {
            UpdateRemapDictionary(dataNodes);
            List<MST_Edge> mstEdges = new List<MST_Edge>();
            HashSet<string> visitedEdgeIds = new HashSet<string>();

            for (int i = 0; i < dataNodes.Count; i++)
            {
                var planePointData = dataNodes[i];
                if (planePointData.planePoint.ConnectedNeighbors.Count <= 0) continue;

                foreach (var neighbor in planePointData.planePoint.ConnectedNeighbors)
                {
                    // Both orientations of the pair are recorded. When b later lists a as a
                    // neighbor, "b_a" is already present, so the edge between a and b is emitted
                    // once.
                    string edgeId1 = $"{planePointData.UniqueId}_{neighbor}";
                    string edgeId2 = $"{neighbor}_{planePointData.UniqueId}";
                
                    if (visitedEdgeIds.Contains(edgeId1) || visitedEdgeIds.Contains(edgeId2))
                        continue;
                    
                    visitedEdgeIds.Add(edgeId1);
                    visitedEdgeIds.Add(edgeId2);

                    // Every edge gets weight 0. A neighbor id that is not a UniqueId in the list
                    // makes the VertexRemapDict indexer throw KeyNotFoundException.
                    MST_Edge edge = new MST_Edge()
                    {
                        Vertex1_UniqueId = planePointData.UniqueId,
                        Vertex2_UniqueId = neighbor,
                        v1 = VertexRemapDict[planePointData.UniqueId],
                        v2 = VertexRemapDict[neighbor],
                        weight = 0
                    };
                    mstEdges.Add(edge);
                }
            }

            return mstEdges;
        }  
        
        
        /// <summary>
        /// Works like the plane-point overload, but takes neighbors from each entry's Neighbors
        /// set. Entries with no neighbors still receive an index.
        /// </summary>
        public static List<MST_Edge> InitEdges(List<(string UniqueId, HashSet<string> Neighbors)> graphList)
        {
            UpdateRemapDictionary(graphList);
            List<MST_Edge> mstEdges = new List<MST_Edge>();
            HashSet<string> visitedEdgeIds = new HashSet<string>();

            for (int i = 0; i < graphList.Count; i++)
            {
                var planePointData = graphList[i];
                if (planePointData.Neighbors.Count <= 0) continue;

                foreach (var neighbor in planePointData.Neighbors)
                {
                    string edgeId1 = $"{planePointData.UniqueId}_{neighbor}";
                    string edgeId2 = $"{neighbor}_{planePointData.UniqueId}";
                
                    if (visitedEdgeIds.Contains(edgeId1) || visitedEdgeIds.Contains(edgeId2))
                        continue;
                    
                    visitedEdgeIds.Add(edgeId1);
                    visitedEdgeIds.Add(edgeId2);

                    MST_Edge edge = new MST_Edge()
                    {
                        Vertex1_UniqueId = planePointData.UniqueId,
                        Vertex2_UniqueId = neighbor,
                        v1 = VertexRemapDict[planePointData.UniqueId],
                        v2 = VertexRemapDict[neighbor],
                        weight = 0
                    };
                    mstEdges.Add(edge);
                }
            }

            return mstEdges;
        }
        
        /// <summary>
        /// Counts distinct endpoint indices: edges (0,1) and (1,2) give 3. A vertex with no edges
        /// is not counted, and an empty list gives 0.
        /// </summary>
        public static int CalculateNumNodes(List<MST_Edge> edges)
        {
            int numNodes = 0;
            var calculatedNodes = new HashSet<int>();
            foreach (var edge in edges)
            {
                if (!calculatedNodes.Contains(edge.v1))
                {
                    calculatedNodes.Add(edge.v1);
                    numNodes++;
                }
                if (!calculatedNodes.Contains(edge.v2))
                {
                    calculatedNodes.Add(edge.v2);
                    numNodes++;
                }
            }

            return numNodes;
        }
    }
}
