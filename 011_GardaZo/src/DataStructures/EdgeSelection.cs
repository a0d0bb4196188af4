#define BEVEL_DIAGNOSTICS
using System.Collections.Generic;
using GardaZo.Conversion;

namespace GardaZo.DataStructures
{
    /// <summary>
    /// Represents a selection of edges identified by their canonical vertex pair.
    /// </summary>
    public class EdgeSelection
    {
        private readonly HashSet<EdgePair> _edges;

        internal EdgeSelection(IEnumerable<EdgePair> edges)
        {
            _edges = new HashSet<EdgePair>(edges);
        }

        public int Count => _edges.Count;

        public bool Contains(EdgePair edge) => _edges.Contains(edge);

        public IReadOnlyCollection<EdgePair> Edges => _edges;

        /// <summary>
        /// Manually add an edge to the selection.
        /// </summary>
        public void Add(EdgePair edge)
        {
            _edges.Add(edge);
        }

        /// <summary>
        /// Manually remove an edge from the selection.
        /// </summary>
        public void Remove(EdgePair edge)
        {
            _edges.Remove(edge);
        }

        /// <summary>
        /// Clear all selected edges.
        /// </summary>
        public void Clear()
        {
            _edges.Clear();
        }
        
        // ==================== QUAD PREPROCESSING METHODS ====================
        
        /// <summary>
        /// Remove edges corresponding to diagonals that were reconstructed as quads.
        /// This prevents bevel from creating chamfers on quad-worthy edges.
        /// </summary>
        /// <param name="removedEdgeKeys">Edge keys of the diagonals removed by quad reconstruction</param>
        /// <param name="originalToWelded">Mapping from original to welded vertices</param>
        /// <returns>Number of edges removed from selection</returns>
        public int RemoveReconstructedDiagonals(
            HashSet<long> removedEdgeKeys,
            Dictionary<int, VertexHandle> originalToWelded)
        {
            if (originalToWelded == null) return 0;
            
            int removed = 0;
            var toRemove = new List<EdgePair>();
            
            foreach (var edge in _edges)
            {
                if (!originalToWelded.TryGetValue(edge.VertexA, out var wA) ||
                    !originalToWelded.TryGetValue(edge.VertexB, out var wB))
                    continue;
                
                long edgeKey = QuadReconstructor.MakeEdgeKey(wA.Index, wB.Index);
                if (removedEdgeKeys.Contains(edgeKey))
                {
                    toRemove.Add(edge);
                }
            }
            
            foreach (var edge in toRemove)
            {
                _edges.Remove(edge);
                removed++;
            }
            
            return removed;
        }

        /// <summary>
        /// Resolve edge selections to actual half-edge handles in a mesh.
        /// </summary>
        /// <param name="mesh">The half-edge mesh to resolve against</param>
        /// <returns>Set of half-edge handles corresponding to the selected vertex pairs</returns>
        public HashSet<HalfEdgeHandle> ResolveToHalfEdges(HalfEdgeMesh mesh)
        {
            var result = new HashSet<HalfEdgeHandle>();
            var originalToWelded = mesh.GetOriginalVertexMapping();
            
            if (originalToWelded == null)
                return result;
            
            foreach (var edge in _edges)
            {
                if (!originalToWelded.TryGetValue(edge.VertexA, out var welded0) ||
                    !originalToWelded.TryGetValue(edge.VertexB, out var welded1))
                    continue;
                
                var he = mesh.FindHalfEdge(welded0, welded1);
                if (he.IsValid)
                {
                    result.Add(he);
                }
                else
                {
                    // Try reverse
                    he = mesh.FindHalfEdge(welded1, welded0);
                    if (he.IsValid)
                    {
                        result.Add(he);
                    }
                    else
                    {
                        // Guarded Diagnostic
                        #if BEVEL_DIAGNOSTICS
                        GardaZo.Bevel.BevelDiagnostics.LogEdgeResolutionWarning(edge.VertexA, edge.VertexB, welded0.Index, welded1.Index);
                        #endif
                    }
                }
            }
            
            return result;
        }
    }
}
