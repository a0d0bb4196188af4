using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Sketch.Core;
using UnityEngine;
using CyneRa.Common;
using UnityEngine.Splines;

namespace Sketch.Helper
{

    /// <summary>
    /// Helper class for generating hash values for graph nodes and their connections.
    /// This ensures graph structures remain consistent and can be compared across different states.
    /// </summary>
    public static class GraphHashHelper
    {
        /// <summary>
        /// When true, node IDs come from a counter instead of GUIDs.
        /// </summary>
        public static bool IsDebugMode = false;
        
        /// <summary>
        /// Only this counter is cleared by ResetHelper. The other counters keep increasing.
        /// </summary>
        public static int VirtualNodeIntersectionIndex { get; private set; } = 0;
        public static int DebugNodeIndex { get; private set; } = 0;
        
        public static int DebugSolidIndex { get; private set; } = 1;
        
        public static int DebugEdgeIndex { get; private set; } = 1;
        
        public static int DebugSurfaceIndex { get; private set; } = 4;
        
        public static int DebugCPointIndex { get; private set; } = 1;
        
        public static int DebugVisualConstraintIndex { get; private set; } = 1;

        /// <summary>
        /// Generates a SHA-256 hash of the graph from its sorted node IDs, positions and sorted neighbor IDs.
        /// </summary>
        /// <param name="graph">The graph nodes keyed by their ID</param>
        /// <returns>The lowercase hexadecimal hash string</returns>
        public static string GenerateHash(Dictionary<string, SketchPlanePoint> graph)
        {
            var currentHash = new StringBuilder();

            // Keys are sorted so that the hash does not depend on dictionary enumeration order.
            var keys = new List<string>(graph.Keys);
            keys.Sort();
            foreach (var key in keys)
            {
                currentHash.Append(key);
                
                var vec2 = graph[key].ToVec2;
                // Positions enter the hash as their string form, so only differences visible in
                // that text change the hash.
                var pos = $"{vec2}";
                currentHash.Append(pos);

                var sortedNeighbors = new List<string>(graph[key].ConnectedNeighbors);
                // Neighbors are sorted for the same reason, so neighbor list order does not affect
                // the hash.
                sortedNeighbors.Sort();
                foreach (var neighbour in sortedNeighbors)
                {
                    // Keys, positions and neighbors are appended with no separators between them.
                    currentHash.Append(neighbour);          
                }
            }

            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(currentHash.ToString()));
                // The output is 64 lowercase hex characters, because SHA-256 yields 32 bytes.
                return BitConverter.ToString(bytes).Replace("-", "").ToLower();
            }
        }
        
        public static void ResetHelper()
        {   
            VirtualNodeIntersectionIndex = 0;
        }
        /// <summary>
        /// Generates a unique hash ID (non-deterministic). Use when you need a truly unique identity
        /// (e.g., Solid IDs or standalone unique points).
        /// </summary>
        private static int GetUniqueHashId()
        {
            int result = 0;
            // Zero is excluded, so a generated ID is never 0.
            while (result == 0)
            {
                result = Guid.NewGuid().GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// Returns a GUID string that is unique across runs.
        /// Use when self-id equals connectionId is invalid.
        /// </summary>
        private static string GetUniqueStringHashId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets a hash ID for a node. If network debug mode is enabled, returns sequential numbers.
        /// Otherwise returns a unique GUID.
        /// </summary>
        /// <returns>A unique hash ID for the node (either a GUID or a sequential number as string)</returns>
        public static string GetNodeHashId()
        {
            if (IsDebugMode)
            {
                // The counter is incremented before use, so the first debug node is "Node-1".
                DebugNodeIndex++;
                return "Node-" + DebugNodeIndex;
            }
            
            return "Node-" + GetUniqueStringHashId();
        }
        
        /// <summary>
        /// Gets a sequential hash ID for a virtual intersection node.
        /// </summary>
        /// <returns>A hash ID for the virtual intersection node, numbered since the last reset</returns>
        public static string GetVirtualIntersectionNodeHashId()
        {
            // Pre-increment makes the first ID after a reset "Intersection-1". The IDs repeat
            // after every ResetHelper call.
            VirtualNodeIntersectionIndex++;
            return "Intersection-" + VirtualNodeIntersectionIndex; 
        }

        /// <summary>
        /// Gets a stable hash ID for a virtual intersection node so that Undo/Redo
        /// can recreate the exact same virtual node IDs.
        /// </summary>
        public static string GetVirtualIntersectionNodeHashId(string startId, string endId, int index)
        {
            // The ID is fully determined by its inputs, so the same edge and index always produce
            // the same ID.
            return "Int-" + startId + "-" + endId + "-" + index;
        }

        /// <summary>
        /// Tries to parse a stable virtual intersection node ID back into its logical edge endpoints
        /// and intersection index. Candidate node IDs are used to recover the original endpoint IDs.
        /// </summary>
        public static bool TryParseVirtualIntersectionNodeHashId(string nodeId, IEnumerable<string> candidateNodeIds, out string startId, out string endId, out int index)
        {
            startId = null;
            endId = null;
            index = -1;

            if (string.IsNullOrEmpty(nodeId) || candidateNodeIds == null || !nodeId.StartsWith("Int-", StringComparison.Ordinal))
                return false;

            // The index is taken after the last dash, so it is parsed as a non-negative number.
            int lastDash = nodeId.LastIndexOf('-');
            // There must be at least one character between "Int-" and the last dash, and at least
            // one digit after it.
            if (lastDash <= "Int-".Length || lastDash >= nodeId.Length - 1)
                return false;

            if (!int.TryParse(nodeId.Substring(lastDash + 1), out index))
            {
                index = -1;
                return false;
            }

            // canonicalPair is "startId-endId". Both IDs may contain dashes, so the split is
            // resolved against the candidate set below.
            string canonicalPair = nodeId.Substring("Int-".Length, lastDash - "Int-".Length);
            
            // Ensure we have a ready-to-use HashSet for O(1) lookups.
            ISet<string> candidateSet = candidateNodeIds as ISet<string>;
            if (candidateSet == null)
            {
                // Any set passed in is used as given. Other sequences are copied once.
                candidateSet = new HashSet<string>(candidateNodeIds);
            }

            // Sort candidates in descending ordinal order.
            // This exploits prefix overlap: if both "A" and "AB" exist,
            // and our pair is "AB-C", trying "AB" first avoids splitting into ["A","B-C"].
            var sortedCandidates = new List<string>(candidateSet);
            // Descending ordinal order tries longer IDs that share a prefix before the shorter
            // ones.
            sortedCandidates.Sort((a, b) => string.CompareOrdinal(b, a));

            // For each candidate "startId", check if it's a prefix
            // of the Pair string, followed by '-'.  If so,
            // we slice out the rest as a potential "endId" and does a set lookup instead of substring checks
            foreach (string candidate in sortedCandidates)
            {
                string prefix = candidate + "-";
                if (canonicalPair.StartsWith(prefix, StringComparison.Ordinal))
                {
                    string remainder = canonicalPair.Substring(prefix.Length);
                    
                    // Fast O(1) lookup: Is this a valid candidate ID?
                    if (candidateSet.Contains(remainder))
                    {
                        // Rebuilding the ID and comparing it exactly ensures that only a true
                        // round-trip of GetVirtualIntersectionNodeHashId is accepted.
                        if (string.Equals(GetVirtualIntersectionNodeHashId(candidate, remainder, index), nodeId, StringComparison.Ordinal))
                        {
                            startId = candidate;
                            endId = remainder;
                            return true;
                        }
                    }
                }
            }

            // On failure every out value is left at its default: null IDs and index -1.
            index = -1;
            return false;
        }

        /// <summary>
        /// Gets a hash ID for a solid, incrementing the debug solid counter.
        /// </summary>
        /// <returns>A unique hash ID for the solid</returns>
        public static int GetSolidId()
        {
           // Post-increment means the first solid ID is 1. The counter never resets.
           return  DebugSolidIndex++;
        }
        
        /// <summary>
        /// Gets a hash ID for a scene edge, incrementing the debug edge counter.
        /// </summary>
        /// <returns>A unique hash ID for the edge</returns>
        public static int GetSceneEdgeId()
        {
            // Post-increment means the first edge ID is 1.
            return DebugEdgeIndex++;
        }
        
        /// <summary>
        /// Generates an edge ID from a pair of node IDs regardless of their order: AB == BA.
        /// </summary>
        /// <returns>The edge ID and the ordered start and end node IDs</returns>
        public static (string PrimaryEdgeId, string StartNodeId, string EndNodeId) GenerateGraphEdgeId(string startNodeId, string endNodeId)
        {
            string result = string.Empty;
            string start = string.Empty;
            string end = string.Empty;
            
            // Compare returns a positive value only when startNodeId sorts after endNodeId. Equal
            // IDs take the else branch. For example, ("B", "A") gives "A_B" with start "A".
            bool isGreaterOrEqual = string.Compare(startNodeId, endNodeId, StringComparison.Ordinal) >= 1;
   
            if (isGreaterOrEqual)
            {
                result = $"{endNodeId}_{startNodeId}";
                start = endNodeId;
                end = startNodeId;
                
            }
            else
            {
                result = $"{startNodeId}_{endNodeId}";
                start = startNodeId;
                end = endNodeId;
            }
                
            // The returned start and end are in ordinal order, not in argument order.
            return (result, start, end);
        }
        
        /// <summary>
        /// Gets a hash ID for a surface, incrementing the debug surface counter.
        /// </summary>
        /// <returns>A unique hash ID for the surface</returns>
        public static int GetSurfaceId()
        {
            // Surface IDs start at 4 and increase by one per call.
            return DebugSurfaceIndex++;
        }
        
        /// <summary>
        /// Gets a hash ID for a construction point, incrementing the debug point counter.
        /// </summary>
        /// <returns>A unique hash ID for the point</returns>
        public static int GetCPointId()
        {
            return DebugCPointIndex++;
        }
        
        /// <summary>
        /// Gets a hash ID for a visual constraint, incrementing the debug visual constraint counter.
        /// </summary>
        /// <returns>A unique hash ID for the visual constraint</returns>
        public static int GetVisualConstraintId()
        {
            return DebugVisualConstraintIndex++;
        }
    }
    

    /// <summary>
    /// Immutable value type representing a virtual line segment between two nodes.
    /// Supports both straight lines and curved Bezier curves.
    /// </summary>
    public struct VirtualLineSegment
    {
        // Node IDs
        public string StartNodeId { get; set; }
        public string EndNodeId { get; set; }

        // Node positions (XZ plane)
        public Vector2 StartNodePos { get; set; }
        public Vector2 EndNodePos { get; set; }

        /// <summary>
        /// This uses the same ordinal rule as GenerateGraphEdgeId, so A-B and B-A share one key.
        /// </summary>
        public string CanonicalNodePairKey =>
            string.CompareOrdinal(StartNodeId, EndNodeId) > 0
                ? $"{EndNodeId}_{StartNodeId}"
                : $"{StartNodeId}_{EndNodeId}";

        public string ShapeSignature =>
            BuildShapeSignature(StartNodeId, EndNodeId, IsCurved, CurveP1, CurveP2);

        /// <summary>
        /// The key is the same for both directions but differs between a straight edge and a curved
        /// edge on the same nodes.
        /// </summary>
        public string InstanceKey => $"{CanonicalNodePairKey}|{ShapeSignature}";

        /// <summary>
        /// This key depends on direction, while the shape part is still canonical, so EdgeKey of
        /// A→B equals ReverseEdgeKey of B→A.
        /// </summary>
        public string EdgeKey => $"{StartNodeId}_{EndNodeId}|{ShapeSignature}";
        public string ReverseEdgeKey => $"{EndNodeId}_{StartNodeId}|{ShapeSignature}";

        // Curve properties
        public bool IsCurved { get; set; }
        public Vector3 CurveP0 { get; set; }
        public Vector3 CurveP1 { get; set; }
        public Vector3 CurveP2 { get; set; }
        public Vector3 CurveP3 { get; set; }


        /// <summary>
        /// Constructor from SketchPointGeneric pair.
        /// Automatically detects if curve data exists.
        /// </summary>
        public VirtualLineSegment(SketchPointGeneric start, SketchPointGeneric end)
        {
            StartNodeId = start.UniqueID;
            EndNodeId = end.UniqueID;
            // Sketch X,Y are kept as 2D and map to world X,Z in the curve points below.
            StartNodePos = new Vector2(start.X, start.Y);
            EndNodePos = new Vector2(end.X, end.Y);

            // Initialize as straight line
            IsCurved = false;
            // These defaults hold whenever curve data is absent or both tangents are zero.
            CurveP0 = CurveP1 = CurveP2 = CurveP3 = Vector3.zero;

            // Detect if both nodes are GraphSketchNode with tangent data
            if (start is GraphSketchNode vanGraphStart && end is GraphSketchNode vanGraphEnd)
            {
                // Both nodes must hold a tangent entry for each other. An entry on one side alone
                // leaves the segment straight.
                bool hasTangentData =
                    vanGraphStart.EdgeTangentInValues.ContainsKey(end.UniqueID) &&
                    vanGraphEnd.EdgeTangentInValues.ContainsKey(start.UniqueID);

                if (hasTangentData)
                {
                    // Get tangent vectors
                    Vector3 tanIn = vanGraphStart.EdgeTangentInValues[end.UniqueID].TangentInValue.ToVec3();
                    // Each node's tangent is read from its own entry keyed by the opposite node.
                    Vector3 tanOut = vanGraphEnd.EdgeTangentInValues[start.UniqueID].TangentInValue.ToVec3();

                    // Only curve if tangents are non-zero
                    if (tanIn != Vector3.zero || tanOut != Vector3.zero)
                    {
                        // Build Bezier curve
                        BezierKnot knot0 = new BezierKnot(
                            new Vector3(vanGraphStart.X, 0, vanGraphStart.Y),
                            Vector3.zero,
                            tanIn
                        );

                        // The end knot's in tangent is tanOut, so P2 sits at P3 + tanOut.
                        BezierKnot knot1 = new BezierKnot(
                            new Vector3(vanGraphEnd.X, 0, vanGraphEnd.Y),
                            tanOut,
                            Vector3.zero
                        );

                        BezierCurve curve = new BezierCurve(knot0, knot1);

                        IsCurved = true;
                        CurveP0 = curve.P0;
                        CurveP1 = curve.P1;
                        CurveP2 = curve.P2;
                        CurveP3 = curve.P3;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor for straight lines (virtual intersection segments).
        /// </summary>
        public VirtualLineSegment(string startId, string endId, Vector2 startPos, Vector2 endPos)
        {
            StartNodeId = startId;
            EndNodeId = endId;
            StartNodePos = startPos;
            EndNodePos = endPos;
            IsCurved = false;

            // Straight line stored as a degenerate curve on the XZ plane
            CurveP0 = new Vector3(startPos.x, 0, startPos.y);
            // P1 = P0 and P2 = P3 make the cubic trace the straight segment between the endpoints.
            CurveP1 = CurveP0;
            CurveP2 = new Vector3(endPos.x, 0, endPos.y);
            CurveP3 = CurveP2;
        }

        private static string BuildShapeSignature(string startId, string endId, bool isCurved, Vector3 curveP1, Vector3 curveP2)
        {
            if (!isCurved)
                return "L";

            // The control points are swapped for non-canonical order, so reversing an edge keeps
            // the same signature. For example, B→A with (P1, P2) produces the same signature as
            // A→B with (P2, P1).
            bool isCanonical = string.CompareOrdinal(startId, endId) <= 0;
            Vector3 optionalStartSide = isCanonical ? curveP1 : curveP2;
            Vector3 optionalEndSide = isCanonical ? curveP2 : curveP1;

            return $"C:{FormatVector3Key(optionalStartSide)}:{FormatVector3Key(optionalEndSide)}";
        }

        private static string FormatVector3Key(Vector3 value)
        {
            // Each component is rounded to thousandths. For example, 1.2346 becomes 1235, and
            // values within about 0.0005 of each other share a key.
            return $"{Mathf.RoundToInt(value.x * 1000f)},{Mathf.RoundToInt(value.y * 1000f)},{Mathf.RoundToInt(value.z * 1000f)}";
        }
    }

}
