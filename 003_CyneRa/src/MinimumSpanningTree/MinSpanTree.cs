/*
 * Wraps an IMinTree. FindMinSpanTree runs the algorithm and stores its edges, which the print and
 * dictionary methods then read. Until FindMinSpanTree has run, MinSpanTreeEdges is null and both
 * readers throw NullReferenceException.
 */
using System.Collections.Generic;
using System.Text;

namespace MinimumSpanningTree
{
    class MinSpanTree
    {
        public IMinTree MinTreeAlgorithm { get; protected set; }

        public List<MST_Edge> MinSpanTreeEdges { get; protected set; }

        public MinSpanTree(IMinTree algorithm)
        {
            this.MinTreeAlgorithm = algorithm;
        }

        public void FindMinSpanTree()
        {
            this.MinSpanTreeEdges = MinTreeAlgorithm.FindMinTree();
        }

        /// <summary>
        /// Produces one line per edge, such as "A &lt;--&gt; B"; an empty tree gives an empty
        /// string.
        /// </summary>
        public string PrintMinSpanTree()
        {
            var stringBuilder = new StringBuilder();
            foreach (var edge in MinSpanTreeEdges)
            {
                stringBuilder.AppendLine($"{edge.Vertex1_UniqueId}" + " <--> " + $"{edge.Vertex2_UniqueId}");
            }

            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Records each edge in both directions, so edges A–B and B–C give A:{B}, B:{A,C}, C:{B}.
        /// Only vertices that touch a tree edge get a key.
        /// </summary>
        public Dictionary<string, HashSet<string>> GetMinSpanTreeDictionary()
        {
            var mstDictionary = new Dictionary<string, HashSet<string>>();
            foreach (var edge in MinSpanTreeEdges)
            {
                if (mstDictionary.ContainsKey(edge.Vertex1_UniqueId))
                {
                    mstDictionary[edge.Vertex1_UniqueId].Add(edge.Vertex2_UniqueId);

                }
                else
                {
                    mstDictionary.Add(edge.Vertex1_UniqueId, new HashSet<string>(){edge.Vertex2_UniqueId});
                }

                if (mstDictionary.ContainsKey(edge.Vertex2_UniqueId))
                {
                    mstDictionary[edge.Vertex2_UniqueId].Add(edge.Vertex1_UniqueId);

                }
                else
                {
                    mstDictionary.Add(edge.Vertex2_UniqueId, new HashSet<string>(){edge.Vertex1_UniqueId});
                }
            }

            return mstDictionary;
        }
    }
}
