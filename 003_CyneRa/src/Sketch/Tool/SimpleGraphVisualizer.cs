/*
 * An editor gizmo tool that builds a graph from a list of node components and draws its edges as
 * lines. Refresh gives each node its list index as its id and a SketchPlanePoint at the node's
 * world x and y. It then adds one edge for every neighbor link and records each end as a neighbor
 * of the other. OnDrawGizmos builds the graph if none exists yet, then draws it. The remaining
 * classes only hold data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sketch.Core;


namespace Sketch.Tool
{
    public class SimpleGraphVisualizer : MonoBehaviour
    {
        public SimpleVisualGraph<float> simpleGraph;
        public List<SimpleVisualNode> nodesToBeDisplay;

        void OnDrawGizmos()
        {
            // Refresh creates no graph for fewer than two nodes, so in that case this check tries
            // again on every gizmo pass.
            if (simpleGraph == null)
            {
                Refresh();
            }


            DrawVisualEdges();
        }


        /// <summary>
        /// Lets the graph be rebuilt from the inspector after nodes or links change, since it is
        /// otherwise built only once.
        /// </summary>
        [ContextMenu("Manual Refresh")]
        public void Refresh()
        {
            if (nodesToBeDisplay == null) return;

            // With fewer than two nodes, any graph built earlier is kept as it was.
            if (nodesToBeDisplay.Count < 2) return;


            simpleGraph = new SimpleVisualGraph<float>();

            // This pass must finish before the next one, which reads the neighbors'
            // RefSketchPlanetPoint.
            for (var index = 0; index < nodesToBeDisplay.Count; index++)
            {
                var node = nodesToBeDisplay[index];
                // Ids come from list order and are given again on each refresh, so the third node
                // gets "2".
                node.UniqueId = index.ToString();

                var sketchPlanePoint = new SketchPlanePoint();
                
               
                sketchPlanePoint.UniqueID = node.UniqueId;
                // The sketch point keeps only world x and y; z is left out.
                sketchPlanePoint.X = node.transform.position.x;
                sketchPlanePoint.Y = node.transform.position.y;

                node.RefSketchPlanetPoint = sketchPlanePoint;
            }

            for (var index = 0; index < nodesToBeDisplay.Count; index++)
            {
                var innerNode = nodesToBeDisplay[index];

                foreach (var connectedNodeOfInnerNode in innerNode.ConnectedNeighbors)
                {
                    var edge = new SimpleEdge<float>()
                    {
                        Value = 1,
                        From = innerNode,
                        To = connectedNodeOfInnerNode
                    };
                    
                    // The link is recorded in both directions, so a pair that lists each other
                    // gets two edges, drawn one over the other.
                    innerNode.RefSketchPlanetPoint.AddNeighbor(connectedNodeOfInnerNode.RefSketchPlanetPoint.UniqueID);
                    connectedNodeOfInnerNode.RefSketchPlanetPoint.AddNeighbor(innerNode.RefSketchPlanetPoint.UniqueID);

                    simpleGraph.SimpleEdges.Add(edge);
                }

                simpleGraph.SimpleNodes.Add(innerNode);
            }
        }

        private void DrawVisualEdges()
        {
            if (simpleGraph == null) return;
            if (simpleGraph.SimpleEdges == null) return;

            foreach (var edge in simpleGraph.SimpleEdges)
            {
                Gizmos.color = edge.EdgeColor;
                // Positions are read at draw time, so moving a node moves its lines without a
                // refresh.
                Gizmos.DrawLine(edge.From.transform.position, edge.To.transform.position);
            }
        }
    }

    public class SimpleVisualNode : MonoBehaviour
    {
        public string UniqueId { get; set; }
        public SketchPlanePoint RefSketchPlanetPoint { get; set; } // one way coupling


        public List<SimpleVisualNode> ConnectedNeighbors = new List<SimpleVisualNode>();
        public Color NodeColor { get; set; } = Color.green;
    }

    public class SimpleEdge<TEdgeType>
    {
        public TEdgeType Value { get; set; }
        public SimpleVisualNode From { get; set; }
        public SimpleVisualNode To { get; set; }
        public Color EdgeColor { get; set; } = Color.blue;
    }

    public class SimpleVisualGraph<TEdgeType>
    {
        public List<SimpleVisualNode> SimpleNodes { get; set; }
        public List<SimpleEdge<TEdgeType>> SimpleEdges { get; set; }

        /// <summary>
        /// Both lists start empty so Refresh can add to them at once.
        /// </summary>
        public SimpleVisualGraph()
        {
            SimpleNodes = new List<SimpleVisualNode>();
            SimpleEdges = new List<SimpleEdge<TEdgeType>>();
        }
    }
}
