/*
 * Checks a minimum spanning tree built over an undirected graph, given as node ids with neighbour
 * sets. The types are found by name and driven through reflection: a Kruskal is built from the
 * graph, a MinSpanTree from the Kruskal, and FindMinSpanTree fills the tree. The edge count and
 * adjacency dictionary are then read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.CustomLibraries
{
    /// <summary>J35: Kruskal's minimum spanning tree over a sketch graph (the classes are internal to the app, so they are reached by name).</summary>
    public class KruskalTests
    {
        static readonly Type KruskalType = Player.SceneBuilder.Find("MinimumSpanningTree.Kruskal");
        static readonly Type TreeType = Player.SceneBuilder.Find("MinimumSpanningTree.MinSpanTree");

        static object Tree(List<(string UniqueId, HashSet<string> Neighbors)> graph)
        {
            // Construction order: the graph goes into Kruskal, the Kruskal into MinSpanTree, then
            // FindMinSpanTree is called with no arguments.
            var kruskal = Activator.CreateInstance(KruskalType, graph);
            var tree = Activator.CreateInstance(TreeType, kruskal);
            TreeType.GetMethod("FindMinSpanTree").Invoke(tree, null);
            return tree;
        }

        /// <summary>
        /// The tree as a dictionary from each node id to its neighbours in the tree.
        /// </summary>
        static Dictionary<string, HashSet<string>> Adjacency(object tree) => (Dictionary<string, HashSet<string>>)TreeType.GetMethod("GetMinSpanTreeDictionary").Invoke(tree, null);

        static int EdgeCount(object tree) => ((IList)TreeType.GetProperty("MinSpanTreeEdges").GetValue(tree)).Count;

        [Fact]
        public void TheTreeOfAGraphWithACycleKeepsEveryNodeAndDropsOneEdge()
        {
            // A square a-b-c-d-a with a tail d-e: five nodes, five edges, one cycle.
            var graph = new List<(string, HashSet<string>)>
            {
                ("a", new HashSet<string> { "b", "d" }),
                ("b", new HashSet<string> { "a", "c" }),
                ("c", new HashSet<string> { "b", "d" }),
                ("d", new HashSet<string> { "c", "a", "e" }),
                ("e", new HashSet<string> { "d" }),
            };
            // Five edges with one cycle: dropping one edge leaves 4, and every node still appears
            // as a key.
            var tree = Tree(graph);
            Assert.Equal(4, EdgeCount(tree));
            var adjacency = Adjacency(tree);
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, adjacency.Keys.OrderBy(k => k));

            // Every node is reached from a without a cycle (4 edges for 5 nodes and connected).
            var seen = new HashSet<string> { "a" };
            // A breadth-first walk over the tree's adjacency from a; reaching all 5 nodes with 4
            // edges confirms a spanning tree.
            var queue = new Queue<string>(new[] { "a" });
            while (queue.Count > 0)
                foreach (var next in adjacency[queue.Dequeue()])
                    if (seen.Add(next)) queue.Enqueue(next);
            Assert.Equal(5, seen.Count);
            // e's only edge, to d, lies off the cycle, so the tree has to keep it.
            Assert.Equal(new[] { "d" }, adjacency["e"]);
        }

        [Fact]
        public void TwoSeparateGraphsGiveAForest()
        {
            var graph = new List<(string, HashSet<string>)>
            {
                ("a", new HashSet<string> { "b" }),
                ("b", new HashSet<string> { "a", "c" }),
                ("c", new HashSet<string> { "b", "a" }),
                ("x", new HashSet<string> { "y" }),
                ("y", new HashSet<string> { "x" }),
            };
            // Adding c to a's set makes a-b-c a triangle, since c already lists a.
            graph[0].Item2.Add("c");
            var tree = Tree(graph);
            // The triangle keeps 2 of its 3 edges and x-y keeps its single edge: 3 edges in all,
            // spread over two trees.
            Assert.Equal(3, EdgeCount(tree));
            Assert.Contains("y", Adjacency(tree)["x"]);
        }
    }
}
