/*
 * Unity component for one sketch surface. It owns the surface's SurfaceData, spawns scene objects
 * for its constraint-graph nodes and edges under dedicated roots, and builds closed polygon shapes
 * from the graph's intersection topology. LoadSurfaceData clears the previous state and applies
 * the new data's transform; RepaintNodes must then fill PaintedCPoints before RepaintEdges can
 * draw edges between them. RebuildPolyMeshOnSurface recomputes the intersection graph and turns
 * each distinct cycle into a polygon keyed by a sorted node-id signature. It keeps unchanged
 * polygons, rebuilds those touching dirty nodes and destroys stale ones. Two events, one per
 * instance and one static across all surfaces, switch which sketch roots are active.
 */
using System.Collections.Generic;
using System.Linq;
using HighlightPlus;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Data;
using Sketch.Helper;
using Sketch.Tool;
using UnityEngine;
namespace Sketch.Core
{
    /// <summary>
    /// The serialized roots, collider, highlight and tangent handles are dereferenced without null
    /// checks, so they must be assigned before the methods that use them run.
    /// </summary>
    public class SketchOnSurface : MonoBehaviour
    {
        #region Delegates
        /// <summary>
        /// Raised by the IsActive setter on every assignment, even when the value is unchanged;
        /// this instance subscribes its own listener in Start.
        /// </summary>
        public System.Action<bool>                OnSketchSurfaceStatusChanged;
        /// <summary>
        /// Static, so one invocation reaches every surface that has run Start. The string names the
        /// surface that should ignore the call, and the bool is the new active state of every other
        /// surface's sketch root.
        /// </summary>
        public static System.Action<string, bool> OnSketchDisplayStatusChanged;
        #endregion
        #region Variables
        [Header("Constraints")]
        [SerializeField]
        private Transform _staticConstraintSpawnRoot;
        [Header("Internal Components")]
        [SerializeField]
        private GameObject      _visualDrawingSurface;
        [SerializeField]
        private Transform       _sketchRoot;
        [SerializeField]
        private Transform       _cPointRoot;
        [SerializeField]
        private Transform       _edgeRoot;
        [SerializeField]
        private MeshCollider    _visualSurfaceCollider;
        [SerializeField]
        private HighlightEffect _localSurfaceHighlight;
        /// <summary>
        /// Handles that RefreshEdgeTangentPointStatus positions and ToggleEdgeTangentPoints shows
        /// or hides together.
        /// </summary>
        public  SceneTangentPoint tangentStartPoint;
        public  SceneTangentPoint tangentEndPoint;
        #endregion
        #region Settings
        [Header("Settings")]
        [SerializeField]
        private bool _isDefaultPlane;
        #endregion
        #region Status
        /// <summary>
        /// Backing field for IsActive; assign through the property so the status event fires.
        /// </summary>
        private bool _isActive;
        #endregion
        #region Properties
        /// <summary>
        /// Null until Awake builds it for a default plane or LoadSurfaceData assigns it.
        /// </summary>
        public SurfaceData SurfaceData { get; private set; }

        /// <summary>
        /// Dereferences SurfaceData, so it is only valid after SurfaceData has been set.
        /// </summary>
        public string SurfaceId
        {
            get { return SurfaceData.UniqueId; }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnSketchSurfaceStatusChanged?.Invoke(_isActive);
            }
        }
        public bool IsDefaultPlane
        {
            get => _isDefaultPlane;
        }
        /// <summary>
        /// Static, so each of these last-click values is shared by every surface instance.
        /// </summary>
        public static CPoint LastClickedCPoint { get; set; }
        public static Vector3 LastClickHitPoint { get; set; }
        public static Vector3 LastClickHitNormal { get; set; }
        public static Transform LastClickedPolygon { get; set; }
        public Transform ConstraintSpawnRoot
        {
            get { return _staticConstraintSpawnRoot; }
        }
        public string DefaultPlaneUniqueId
        {
            get => _defaultPlaneUniqueId;
        }
        public Transform SketchRoot
        {
            get => _sketchRoot;
        }

        public Transform CPointRoot
        {
            get => _cPointRoot;
        }

        public Transform EdgeRoot
        {
            get => _edgeRoot;
        }

        public MeshCollider VisualSurfaceCollider
        {
            get => _visualSurfaceCollider;
        }

        public GameObject VisualDrawingSurface
        {
            get => _visualDrawingSurface;
        }
        /// <summary>
        /// Keyed by PolygonShape.UniqueId; RegisterGeneratedPolygonShape overwrites any entry with
        /// the same id.
        /// </summary>
        public Dictionary<int, PolygonShape> GeneratedClosedPolygonShapes { get; private set; } = new Dictionary<int, PolygonShape>();
        /// <summary>
        /// Keyed by the order-independent signature from GetPolygonControlPointSignature, so
        /// TryGetPolygonShape can find a shape from its node ids in any order.
        /// </summary>
        private Dictionary<string, PolygonShape> _generatedPolygonShapesBySignature = new Dictionary<string, PolygonShape>();
        #region Debug
        /// <summary>
        /// Keyed by node UniqueID. RepaintNodes fills it, and edge building, edge updates and
        /// tangent placement read it to find the scene point for a node.
        /// </summary>
        public Dictionary<string, CPoint> PaintedCPoints { get; private set; } = new Dictionary<string, CPoint>();
        /// <summary>
        /// Keyed by the primary edge id from GraphHashHelper; RepaintEdges fills it and
        /// UpdateVisibleEdges matches against those keys.
        /// </summary>
        public Dictionary<string, SketchSceneEdge> PaintedEdges { get; private set; } = new Dictionary<string, SketchSceneEdge>();
        #endregion
        #endregion
        #region Fields
        [SerializeField]
        private string _defaultPlaneUniqueId = "1";
        #endregion
        #region Default Functions
        /// <summary>
        /// Only a default plane creates its own SurfaceData here, bound to this transform; other
        /// surfaces keep a null SurfaceData until LoadSurfaceData.
        /// </summary>
        private void Awake()
        {
            if (_isDefaultPlane)
                SurfaceData = new SurfaceData(_defaultPlaneUniqueId, gameObject.transform, true);
        }
        private void Start()
        {
            // Both listeners are removed again in OnDestroy; otherwise the static event in
            // particular would keep a delegate into a destroyed surface.
            OnSketchSurfaceStatusChanged +=  OnActiveStatusChangedListener;
            OnSketchDisplayStatusChanged += OnSketchVisualStatusChangedListener;
        }

        private void OnDestroy()
        {
            OnSketchSurfaceStatusChanged -=  OnActiveStatusChangedListener;
            OnSketchDisplayStatusChanged -= OnSketchVisualStatusChangedListener;
        }
        #endregion
        #region Core Logics
        /// <summary>
        /// Load Surface Data
        /// </summary>
        /// <param name="surfaceDataToLoad"></param>
        public void LoadSurfaceData(SurfaceData surfaceDataToLoad, bool showSurfaceVisual = true)
        {
            // Clearing first resets the previous SurfaceData and destroys every spawned
            // constraint, polygon, edge and node before the new data replaces it. Nothing here
            // repaints nodes or edges for the new graph.
            ClearAndReset();
            SurfaceData   = surfaceDataToLoad;
            _isDefaultPlane = SurfaceData.IsDefaultPlane;
            if (!_isDefaultPlane)
            {
                // A loaded surface applies its stored transform matrix; the default plane instead
                // records wherever its transform currently is.
                SurfaceData.UpdateTransformValue(transform, SurfaceData.SurfaceTransformMatrix.ToMatrix4());
            }
            else
            {
                SurfaceData.UpdateTransformValue(transform, transform.localToWorldMatrix);
            }


            // The drawing-surface visual appears only when the caller asks for it and the loaded
            // data is a default plane.
            VisualDrawingSurface.SetActive(showSurfaceVisual && _isDefaultPlane);
        }
        public void ClearAndReset()
        {
            // SurfaceData can still be null on a non-default surface before its first load, hence
            // the conditional call; the scene objects are cleared regardless.
            SurfaceData?.ClearAndReset();
            ClearAllVisualConstraints();
            ClearGeneratedClosedPolygons();
            ClearVisibleEdges();
            ClearVisibleNodes();
        }
        private void ClearAllVisualConstraints()
        {
            // Because we are actually play with UI level game object transform translation, here we
            // should loop from last child to first child (or you may get a missing game object)
            for (int i = ConstraintSpawnRoot.childCount - 1; i >= 0; i--)
            {
                var child = ConstraintSpawnRoot.GetChild(i);
                if (child != null)
                {
                    // Before destroy everything, we need to call clean up.
                    var visualConstraint = child.GetComponent<VisualConstraint>();
                    if (visualConstraint != null)
                    {
                        visualConstraint.CleanUp();
                    }
                    Destroy(child.gameObject);
                }
            }
        }
        /// <summary>
        /// Applies the mode to every generated polygon; with none generated it does nothing.
        /// </summary>
        public void SetPolygonShapesInteractableMode(bool to)
        {
            if (GeneratedClosedPolygonShapes.Count > 0)
            {
                // Iterates a snapshot of the keys rather than enumerating the live dictionary.
                List<int> shapeIds = new List<int>(GeneratedClosedPolygonShapes.Keys);
                foreach (var shapeId in shapeIds)
                {
                    GeneratedClosedPolygonShapes[shapeId].SetInteractableMode(to);
                }
            }
        }
        /// <summary>
        /// Forces every generated polygon's highlight on or off, using the same key snapshot.
        /// </summary>
        public void ForcePolyShapesHighlightState(bool to)
        {
            if (GeneratedClosedPolygonShapes.Count > 0)
            {
                List<int> shapeIds = new List<int>(GeneratedClosedPolygonShapes.Keys);
                foreach (var shapeId in shapeIds)
                {
                    GeneratedClosedPolygonShapes[shapeId].ToggleHighlight(to);
                }
            }
        }
        /// <summary>
        /// Destroys every generated polygon and empties both lookup dictionaries; when nothing is
        /// generated it returns without touching either.
        /// </summary>
        public void  ClearGeneratedClosedPolygons()
        {
            if (GeneratedClosedPolygonShapes.Count > 0)
            {
                List<int> shapeIds = new List<int>(GeneratedClosedPolygonShapes.Keys);
                foreach (var shapeId in shapeIds)
                {
                    var polygonShape = GeneratedClosedPolygonShapes[shapeId];
                    polygonShape.CleanUp();
                    // Destroying the GameObject does not release a mesh assigned to its filter, so
                    // the shared mesh is destroyed explicitly first.
                    Destroy(polygonShape.AttachedMeshFilter.sharedMesh);
                    Destroy(polygonShape.gameObject);
                }
                GeneratedClosedPolygonShapes.Clear();
                _generatedPolygonShapesBySignature.Clear();
            }
        }

        /// <summary>
        /// Keeps only polygons whose BelongToMapKey is in the list. A null or empty list, or a
        /// polygon with an empty key, means that polygon is destroyed. Example: list ["m1"] with
        /// shapes keyed "m1", "m2" and "" leaves only the "m1" shape.
        /// </summary>
        public void ClearGeneratedClosedPolygons(List<string> exceptMapHashKey)
        {
            if (GeneratedClosedPolygonShapes.Count > 0)
            {
                List<int> shapeIds = new List<int>(GeneratedClosedPolygonShapes.Keys);
                foreach (var shapeId in shapeIds)
                {
                    var polygonShape = GeneratedClosedPolygonShapes[shapeId];
                    if (exceptMapHashKey != null && exceptMapHashKey.Count > 0 && !string.IsNullOrEmpty(polygonShape.BelongToMapKey) && exceptMapHashKey.Contains(polygonShape.BelongToMapKey))
                    {
                        continue;
                    }
                    polygonShape.CleanUp();
                    Destroy(polygonShape.AttachedMeshFilter.sharedMesh);
                    Destroy(polygonShape.gameObject);
                    // Removing inside the loop works because the loop walks the copied key list,
                    // not the dictionary.
                    GeneratedClosedPolygonShapes.Remove(shapeId);
                }
            }
        }

        /// <summary>
        /// Destroys every polygon whose signature is not in signaturesToKeep. A null set, or a
        /// polygon whose control points give an empty signature, also leads to removal.
        /// </summary>
        private void ClearGeneratedClosedPolygonsNotInSignatures(HashSet<string> signaturesToKeep)
        {
            if (GeneratedClosedPolygonShapes.Count == 0)
            {
                return;
            }
            List<int> shapeIds = new List<int>(GeneratedClosedPolygonShapes.Keys);
            foreach (var shapeId in shapeIds)
            {
                if (!GeneratedClosedPolygonShapes.TryGetValue(shapeId, out var polygonShape))
                {
                    continue;
                }
                string signature = GetPolygonControlPointSignature(polygonShape.controlPoints);
                if (string.IsNullOrEmpty(signature) || signaturesToKeep == null || !signaturesToKeep.Contains(signature))
                {
                    polygonShape.CleanUp();
                    Destroy(polygonShape.AttachedMeshFilter.sharedMesh);
                    Destroy(polygonShape.gameObject);
                    GeneratedClosedPolygonShapes.Remove(shapeId);
                }
            }
        }

        /// <summary>
        /// Builds the signature set of the currently generated polygons, skipping null shapes and
        /// shapes without control points. RebuildPolyMeshOnSurface calls it after pruning to learn
        /// which target polygons already exist.
        /// </summary>
        private HashSet<string> GetGeneratedPolygonSignatures()
        {
            HashSet<string> signatures = new HashSet<string>(System.StringComparer.Ordinal);
            foreach (var polygonShape in GeneratedClosedPolygonShapes.Values)
            {
                if (polygonShape == null || polygonShape.controlPoints == null || polygonShape.controlPoints.Count == 0)
                {
                    continue;
                }
                string signature = GetPolygonControlPointSignature(polygonShape.controlPoints);
                if (!string.IsNullOrEmpty(signature))
                {
                    signatures.Add(signature);
                }
            }
            return signatures;
        }

        /// <summary>
        /// Looks a polygon up by its node set, ignoring order: ["b","a"] gives the same signature
        /// as ["a","b"]. Null, empty or unknown sets give null.
        /// </summary>
        public PolygonShape TryGetPolygonShape(List<string> nodeUniqueIds)
        {
            if (nodeUniqueIds == null || nodeUniqueIds.Count == 0)
            {
                return null;
            }
            var signature = GetPolygonControlPointSignature(nodeUniqueIds);
            if (string.IsNullOrEmpty(signature))
            {
                return null;
            }
            if (_generatedPolygonShapesBySignature.TryGetValue(signature, out var polygonShape))
            {
                return polygonShape;
            }
            return null;
        }

        /// <summary>
        /// Adds or replaces the shape in both dictionaries; a shape with no control points is
        /// indexed by id only. When two shapes share a signature, the later registration owns the
        /// signature entry.
        /// </summary>
        public void RegisterGeneratedPolygonShape(PolygonShape polygonShape)
        {
            if (polygonShape == null)
            {
                return;
            }
            GeneratedClosedPolygonShapes[polygonShape.UniqueId] = polygonShape;
            string signature = GetPolygonControlPointSignature(polygonShape.controlPoints);
            if (!string.IsNullOrEmpty(signature))
            {
                _generatedPolygonShapesBySignature[signature] = polygonShape;
            }
        }

        /// <summary>
        /// Removes the id entry unconditionally. The signature entry is dropped only while it still
        /// points at this very shape, so a newer shape registered under the same signature keeps
        /// its mapping.
        /// </summary>
        public void UnregisterGeneratedPolygonShape(PolygonShape polygonShape)
        {
            if (polygonShape == null)
            {
                return;
            }
            GeneratedClosedPolygonShapes.Remove(polygonShape.UniqueId);
            string signature = GetPolygonControlPointSignature(polygonShape.controlPoints);
            if (!string.IsNullOrEmpty(signature) && _generatedPolygonShapesBySignature.TryGetValue(signature, out var registeredPolygon) && registeredPolygon == polygonShape)
            {
                _generatedPolygonShapesBySignature.Remove(signature);
            }
        }

        /// <summary>
        /// Produces an order-independent key from a sorted copy of the ids joined with "|".
        /// Example: ["n3","n1","n2"] gives "n1|n2|n3". Duplicates stay, so ["a","a","b"] gives
        /// "a|a|b", and ordinal order puts "B" before "a". Null or empty input gives an empty
        /// string, which every caller treats as no signature. The caller's list is not reordered.
        /// </summary>
        private string GetPolygonControlPointSignature(List<string> nodeUniqueIds)
        {
            if (nodeUniqueIds == null || nodeUniqueIds.Count == 0)
            {
                return string.Empty;
            }
            List<string> sortedIds = new List<string>(nodeUniqueIds);
            sortedIds.Sort(System.StringComparer.Ordinal);
            return string.Join("|", sortedIds);
        }

        /// <summary>
        /// Creates a polygon directly from the given node ids, without topology extraction,
        /// provided every id exists in the intersection graph. A single missing id, or no
        /// intersection graph, returns null. The helper gets each found point's UniqueID in the
        /// caller's order, with no hull point list and an empty final string.
        /// </summary>
        public PolygonShape TryForceGeneratePolygonShape(List<string> nodeUniqueIds)
        {
            if (SurfaceData != null && SurfaceData.SurfaceConstraintGraph != null && SurfaceData.SurfaceConstraintGraph.IntersectionGraph != null)
            {
                List<SketchPlanePoint> availabeSketchPoints = new List<SketchPlanePoint>();
                bool                   validList            = true;
                foreach (var nodeUniqueId in nodeUniqueIds)
                {
                    if (SurfaceData.SurfaceConstraintGraph.IntersectionGraph.ContainsKey(nodeUniqueId))
                    {
                        availabeSketchPoints.Add(SurfaceData.SurfaceConstraintGraph.IntersectionGraph[nodeUniqueId]);
                    }
                    else
                    {
                        validList = false;
                        break;
                    }
                }
                if (validList)
                {
                    var requestForceSortIdList = availabeSketchPoints.Select(x => x.UniqueID).ToList();
                    return AdvanceModuleHelper.CreateClosedSketchPolygon2D(SurfaceData.UniqueId, transform.up, requestForceSortIdList, string.Empty);
                }
            }
            return null;
        }
        #endregion
        #region Interactive Logics
        /// <summary>
        /// Switches the highlight on the surface's own HighlightEffect.
        /// </summary>
        public void ToggleSurfaceHighlight(bool to)
        {
            _localSurfaceHighlight.SetHighlighted(to);
        }
        /// <summary>
        /// Returns the graph's NodePoints as stored, or null when there is no SurfaceData or
        /// constraint graph.
        /// </summary>
        public Dictionary<string, SketchPlanePoint> GetAllVisibleNodesOnSurface()
        {
            if ((SurfaceData == null))
            {
                return null;
            }
            if ((SurfaceData.SurfaceConstraintGraph == null))
            {
                return null;
            }
            return SurfaceData.SurfaceConstraintGraph.NodePoints;
        }

        /// <summary>
        /// Acts on whatever DrawingManager reports as the current surface; RebuildSplinesOnSurface
        /// ignores a null surface.
        /// </summary>
        public static void RebuildSplinesOnCurrentSurface()
        {
            RebuildSplinesOnSurface(DrawingManager.CurrentSketchSurface);
        }

        /// <summary>
        /// Only edges are rebuilt here; RepaintEdges draws nothing unless RepaintNodes has already
        /// filled PaintedCPoints.
        /// </summary>
        public static void RebuildSplinesOnSurface(SketchOnSurface targetSurface)
        {
            if (targetSurface == null)
            {
                return;
            }
            if ((targetSurface.SurfaceData == null))
            {
                return;
            }
            targetSurface.RepaintEdges();
        }

        public static void RebuildPolyMeshOnCurrentSurface()
        {
            RebuildPolyMeshOnSurface(DrawingManager.CurrentSketchSurface);
        }

        /// <summary>
        /// Incremental rebuild: it keeps polygons whose node set is unchanged and untouched by
        /// dirty nodes, rebuilds touched ones, creates new ones and destroys those no longer
        /// present. forceRebuildAll first invalidates the graph cache, then destroys every polygon
        /// so all are created afresh.
        /// </summary>
        public static void RebuildPolyMeshOnSurface(SketchOnSurface targetSurface, bool forceRebuildAll = false)
        {
            if (targetSurface == null)
            {
                return;
            }
            if ((targetSurface.SurfaceData == null) || (targetSurface.SurfaceData.SurfaceConstraintGraph == null))
            {
                return;
            }
            var constraintGraph = targetSurface.SurfaceData.SurfaceConstraintGraph;
            if (forceRebuildAll)
            {
                constraintGraph.InvalidateCache();
            }

            // Dirty ids are gathered from the graph's moved-node, dirty-edge and removed-edge
            // records before the intersection graph is recomputed.
            HashSet<string> dirtyNodeIds = targetSurface.CollectDirtyPolygonNodeIds(constraintGraph);
            // When any node moved, existing polygons that contain intersection ids are rebuilt
            // too, even if none of their ids is in the dirty set.
            bool hasMovedNodeDirtyHint = constraintGraph.MovedNodeIds != null && constraintGraph.MovedNodeIds.Count > 0;
            var intersectionResult = RebuildAndUpdateIntersectionGraph(targetSurface);
            Dictionary<string, SketchPlanePoint> intersectionGraph = intersectionResult.Item1;
            Dictionary<string, Dictionary<string, SketchPlanePoint>> intersectionSplitMaps = intersectionResult.Item2;
            // Missing data or fewer than three nodes yields null maps; no polygon can then be
            // built, so every generated one is removed.
            if (intersectionGraph == null || intersectionSplitMaps == null)
            {
                targetSurface.ClearGeneratedClosedPolygons();
                return;
            }

            // From here on the maps are read back from the constraint graph, which
            // RebuildAndUpdateIntersectionGraph has just updated with the same result.
            intersectionGraph = targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionGraph;
            intersectionSplitMaps = targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionSplitMaps;
            Dictionary<string, VirtualLineSegment> intersectionEdgeSegments = targetSurface.SurfaceData.SurfaceConstraintGraph.IntersectionEdgeSegments;

            // First pass: map each face cycle, by signature, to the key of the split map it came
            // from, so each topology polygon below can be tagged with a BelongToMapKey. Cycles of
            // two or fewer nodes are ignored, and when a cycle appears in several split maps the
            // first map seen keeps it.
            Dictionary<string, string> splitMapHashByCycleSignature = new Dictionary<string, string>(System.StringComparer.Ordinal);
            foreach (var splitMapEntry in intersectionSplitMaps)
            {
                List<(List<string> polygonNodeIds, List<Vector3> hullPoints)> polygons = GraphNodeHelper.ExtractPolygonsFromFace(splitMapEntry.Value, intersectionGraph,targetSurface.transform.localToWorldMatrix);
                if (polygons != null)
                {
                    foreach (var polygon in polygons)
                    {
                        if (polygon.polygonNodeIds == null || polygon.polygonNodeIds.Count <= 2)
                        {
                            continue;
                        }
                        string signature = targetSurface.GetPolygonControlPointSignature(polygon.polygonNodeIds);
                        if (!string.IsNullOrEmpty(signature) && !splitMapHashByCycleSignature.ContainsKey(signature))
                        {
                            splitMapHashByCycleSignature.Add(signature, splitMapEntry.Key);
                        }
                    }
                }
            }

            // Second pass: the polygon set comes from topology extraction over the whole
            // intersection graph and its edge segments, deduplicated by signature. Results with
            // fewer than three node ids or hull points are dropped. A polygon whose signature had
            // no face match gets an empty map key.
            Dictionary<string, (string belongToMapKey, List<string> nodeIds, List<Vector3> hullPoints)> polygonsSourcePoints = new Dictionary<string, (string, List<string>, List<Vector3> hullPoints)>(System.StringComparer.Ordinal);
            int totalCycleNodeCount = 0;
            int maxCycleNodeCount = 0;
            List<(List<string> polygonNodeIds, List<Vector3> hullPoints)> topologyPolygons = GraphNodeHelper.ExtractPolygonsFromTopologyWithExactBoundary(intersectionGraph, intersectionEdgeSegments,targetSurface.transform.localToWorldMatrix, 12);
            if (topologyPolygons != null)
            {
                foreach (var polygon in topologyPolygons)
                {
                    if (polygon.polygonNodeIds == null || polygon.polygonNodeIds.Count <= 2 || polygon.hullPoints == null || polygon.hullPoints.Count <= 2)
                    {
                        continue;
                    }
                    string signature = targetSurface.GetPolygonControlPointSignature(polygon.polygonNodeIds);
                    if (!string.IsNullOrEmpty(signature) && !polygonsSourcePoints.ContainsKey(signature))
                    {
                        // These counters only feed the optional log line at the end.
                        totalCycleNodeCount += polygon.polygonNodeIds.Count;
                        maxCycleNodeCount = Mathf.Max(maxCycleNodeCount, polygon.polygonNodeIds.Count);
                        string belongToMapKey = splitMapHashByCycleSignature.TryGetValue(signature, out string belongToMapSignature) ? belongToMapSignature : string.Empty;
                        polygonsSourcePoints.Add(signature, (belongToMapKey, polygon.polygonNodeIds, polygon.hullPoints));
                    }
                }
            }

            // Stale polygons are destroyed before the existing set is read, so
            // existingPolygonSignatures holds only polygons that are also targets. After a forced
            // full clear that set is empty, and every target is created.
            HashSet<string> targetPolygonSignatures = new HashSet<string>(polygonsSourcePoints.Keys, System.StringComparer.Ordinal);
            if (forceRebuildAll)
            {
                targetSurface.ClearGeneratedClosedPolygons();
            }
            else
            {
                targetSurface.ClearGeneratedClosedPolygonsNotInSignatures(targetPolygonSignatures);
            }
            HashSet<string> existingPolygonSignatures = targetSurface.GetGeneratedPolygonSignatures();
            int createdPolygonCount = 0;
            int rebuiltPolygonCount = 0;
            int keptPolygonCount = 0;
            // Each target polygon is created if it does not exist yet. An existing one is rebuilt
            // when one of its ids is dirty, or when it holds intersection ids while any node
            // moved; otherwise it is kept. Example: with dirty {"n1"}, an existing
            // ["n1","n2","n3"] is rebuilt, while ["n4","n5","n6"] with no moved nodes is kept.
            foreach (var polygonSource in polygonsSourcePoints)
            {
                bool existedBefore = existingPolygonSignatures.Contains(polygonSource.Key);
                bool shouldRebuildExisting = existedBefore && (targetSurface.ShouldRebuildExistingPolygon(polygonSource.Value.nodeIds, dirtyNodeIds) || (hasMovedNodeDirtyHint && targetSurface.ContainsIntersectionNodeIds(polygonSource.Value.nodeIds)));
                if (existedBefore && !shouldRebuildExisting)
                {
                    keptPolygonCount++;
                    continue;
                }
                // Creating and rebuilding use the same helper call; the counters only record which
                // case applied when it returns a shape.
                var rebuiltPoly = AdvanceModuleHelper.CreateClosedSketchPolygon2D(targetSurface.SurfaceData.UniqueId, targetSurface.transform.up, polygonSource.Value.nodeIds, polygonSource.Value.hullPoints, polygonSource.Value.belongToMapKey);
                if (rebuiltPoly != null)
                {
                    if (existedBefore)
                    {
                        rebuiltPolygonCount++;
                    }
                    else
                    {
                        createdPolygonCount++;
                    }
                }
            }

            // Third pass: each extruded canvas shape that belongs to this surface, but whose
            // created-by node set has no generated polygon, gets one forced from those ids.
            var shapeCanvas = DrawingManager.SketchDesignDataHandler.SketchShapeCanvas;
            if (shapeCanvas.ShapesDict != null && shapeCanvas.ShapesDict.Count > 0)
            {
                HashSet<string> generatedPolygonSignatures = new HashSet<string>(System.StringComparer.Ordinal);
                foreach (var polygonShape in targetSurface.GeneratedClosedPolygonShapes.Values)
                {
                    if (polygonShape == null || polygonShape.controlPoints == null || polygonShape.controlPoints.Count == 0)
                    {
                        continue;
                    }
                    generatedPolygonSignatures.Add(targetSurface.GetPolygonControlPointSignature(polygonShape.controlPoints));
                }
                foreach (var entry in shapeCanvas.ShapesDict)
                {
                    var sketchShape = entry.Value.GetComponent<SketchViewShape>();
                    // Ownership is decided by looking the shape's surface id up in
                    // DrawingManager.LoadedSurfaces and comparing the result with this surface by
                    // reference.
                    if (sketchShape.ParentSolidShape.IsExtrudedShape && DrawingManager.LoadedSurfaces[sketchShape.dataModelMesh.SerializableSurfaceData.UniqueId] == targetSurface)
                    {
                        string shapeSignature = targetSurface.GetPolygonControlPointSignature(sketchShape.dataModelShape.modelBase.createdByNodeIds);
                        if (!generatedPolygonSignatures.Contains(shapeSignature))
                        {
                            var forceGeneratedPolygon = targetSurface.TryForceGeneratePolygonShape(sketchShape.dataModelShape.modelBase.createdByNodeIds);
                            if (forceGeneratedPolygon != null && !string.IsNullOrEmpty(shapeSignature))
                            {
                                // Recording the signature stops a second shape with the same node
                                // set from forcing another polygon.
                                generatedPolygonSignatures.Add(shapeSignature);
                            }
                        }
                    }
                }
            }

            // Logged only when the helper's flag is set; the counts describe this call alone.
            if (AdvanceModuleHelper.LogPolygonMeshBuildStats)
            {
                Debug.Log($"RebuildPolyMeshOnSurface polygons current={polygonsSourcePoints.Count}, created={createdPolygonCount}, rebuilt={rebuiltPolygonCount}, kept={keptPolygonCount}, totalCycleNodes={totalCycleNodeCount}, maxCycleNodes={maxCycleNodeCount}");
            }
        }

        /// <summary>
        /// Recomputes intersections from the node points and stores them on the graph. With null
        /// node points, or fewer than three, the graph's intersection data is set to null and nulls
        /// are returned, which the caller treats as no polygons.
        /// </summary>
        private static (Dictionary<string, SketchPlanePoint>, Dictionary<string, Dictionary<string, SketchPlanePoint>>) RebuildAndUpdateIntersectionGraph(SketchOnSurface targetSurface)
        {
            if (targetSurface == null)
            {
                return (null, null);
            }
            if ((targetSurface.SurfaceData == null))
            {
                return (null, null);
            }
            if (targetSurface.SurfaceData.SurfaceConstraintGraph == null)
            {
                return (null, null);
            }
            if (targetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints == null)
            {
                targetSurface.SurfaceData.SurfaceConstraintGraph.UpdateIntersectionGraph(null, null);
                return (null, null);
            }

            if (targetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.Count < 3)
            {
                targetSurface.SurfaceData.SurfaceConstraintGraph.UpdateIntersectionGraph(null, null);
                return (null, null);
            }
            var currentGraph = targetSurface.SurfaceData.SurfaceConstraintGraph;
            var result = GraphNodeHelper.GetIntersectionGraphFrom(currentGraph.NodePoints, currentGraph);
            currentGraph.UpdateIntersectionGraph(result.Item1, result.Item2);
            return result;
        }

        /// <summary>
        /// Union of the node ids touched by recorded changes: each moved node id directly, plus
        /// both endpoints of each dirty or removed edge key. Null or empty ids are skipped, and a
        /// null graph gives an empty set.
        /// </summary>
        private HashSet<string> CollectDirtyPolygonNodeIds(PlaneConstraintGraph constraintGraph)
        {
            HashSet<string> dirtyNodeIds = new HashSet<string>(System.StringComparer.Ordinal);
            if (constraintGraph == null)
            {
                return dirtyNodeIds;
            }
            if (constraintGraph.MovedNodeIds != null)
            {
                foreach (var nodeId in constraintGraph.MovedNodeIds)
                {
                    if (!string.IsNullOrEmpty(nodeId))
                    {
                        dirtyNodeIds.Add(nodeId);
                    }
                }
            }
            if (constraintGraph.DirtyEdgeKeys != null)
            {
                foreach (var edgeKey in constraintGraph.DirtyEdgeKeys)
                {
                    AddEdgeKeyNodes(edgeKey, dirtyNodeIds);
                }
            }
            if (constraintGraph.RemovedEdgeKeys != null)
            {
                foreach (var edgeKey in constraintGraph.RemovedEdgeKeys)
                {
                    AddEdgeKeyNodes(edgeKey, dirtyNodeIds);
                }
            }
            return dirtyNodeIds;
        }

        /// <summary>
        /// Splits an edge key at its first underscore into two node ids. Example: "A_B" adds "A"
        /// and "B", while "A_B_C" adds "A" and "B_C". Keys with no underscore, or with one at the
        /// very start or end such as "_B" or "A_", add nothing.
        /// </summary>
        private void AddEdgeKeyNodes(string edgeKey, HashSet<string> nodeIds)
        {
            if (string.IsNullOrEmpty(edgeKey) || nodeIds == null)
            {
                return;
            }
            int separatorIndex = edgeKey.IndexOf('_');
            if (separatorIndex <= 0 || separatorIndex >= edgeKey.Length - 1)
            {
                return;
            }
            nodeIds.Add(edgeKey.Substring(0, separatorIndex));
            nodeIds.Add(edgeKey.Substring(separatorIndex + 1));
        }

        /// <summary>
        /// Returns true when any polygon node id equals a dirty id or contains one as an ordinal
        /// substring, so a longer id that embeds a dirty id also counts. Example: dirty {"n1"}
        /// matches "n1", "x-n1-y" and also "n12". A null or empty list or set returns false.
        /// </summary>
        private bool ShouldRebuildExistingPolygon(List<string> polygonNodeIds, HashSet<string> dirtyNodeIds)
        {
            if (polygonNodeIds == null || polygonNodeIds.Count == 0)
            {
                return false;
            }
            if (dirtyNodeIds == null || dirtyNodeIds.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < polygonNodeIds.Count; i++)
            {
                string polygonNodeId = polygonNodeIds[i];
                if (string.IsNullOrEmpty(polygonNodeId))
                {
                    continue;
                }
                if (dirtyNodeIds.Contains(polygonNodeId))
                {
                    return true;
                }
                foreach (var dirtyNodeId in dirtyNodeIds)
                {
                    if (polygonNodeId.IndexOf(dirtyNodeId, System.StringComparison.Ordinal) >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recognises intersection node ids purely by prefix. Both prefixes are checked because
        /// "Intersection-" does not start with "Int-"; for example "Intersection-7" matches only
        /// the second test.
        /// </summary>
        private bool ContainsIntersectionNodeIds(List<string> polygonNodeIds)
        {
            if (polygonNodeIds == null || polygonNodeIds.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < polygonNodeIds.Count; i++)
            {
                string nodeId = polygonNodeIds[i];
                if (string.IsNullOrEmpty(nodeId))
                {
                    continue;
                }
                if (nodeId.StartsWith("Int-", System.StringComparison.Ordinal) || nodeId.StartsWith("Intersection-", System.StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Listeners
        /// <summary>
        /// Turning the surface on shows both roots. Turning it off hides only the constraint root,
        /// leaving the sketch root and its cached objects as they were.
        /// </summary>
        private void OnActiveStatusChangedListener(bool to)
        {
            // Due to High Performance Requirements , we don't set whole surface to false
            // Because each surface is responsible to cache their own PolyMesh and Profile
            if (to)
                _sketchRoot.gameObject.SetActive(to);
            
            _staticConstraintSpawnRoot.gameObject.SetActive(to);
        }

        /// <summary>
        /// Every subscribed surface receives this static event; the one whose id equals
        /// exceptSurfaceId keeps its state while the rest follow status. It reads
        /// SurfaceData.UniqueId, so SurfaceData must already be set.
        /// </summary>
        private void OnSketchVisualStatusChangedListener(string exceptSurfaceId, bool status)
        {
            if (exceptSurfaceId != SurfaceData.UniqueId)
                _sketchRoot.gameObject.SetActive(status);
        }
        #endregion
        #region Debug Function
        /// <summary>
        /// Rebuilds the CPoints from scratch: existing ones are destroyed first, then one is
        /// spawned per GraphSketchNode. Nodes of any other type are logged and get no CPoint.
        /// </summary>
        [ContextMenu("Test - RepaintNodes")]
        public void RepaintNodes()
        {
            ClearVisibleNodes();
            if ((SurfaceData == null))
            {
                return;
            }
            if ((SurfaceData.SurfaceConstraintGraph == null))
            {
                return;
            }
            if ((SurfaceData.SurfaceConstraintGraph.NodePoints == null))
            {
                return;
            }
            if (SurfaceData.SurfaceConstraintGraph.NodePoints.Count == 0)
            {
                return;
            }
            foreach (var pair in SurfaceData.SurfaceConstraintGraph.NodePoints)
            {
                var spawnedPoint = pair.Value as GraphSketchNode;
                if (spawnedPoint != null)
                {
                    // Node coordinates are 2D on the surface: X becomes local x and Y local z,
                    // with local y fixed at 0, before the point is transformed to world space.
                    // Example: X=2, Y=3 gives local (2, 0, 3).
                    Vector3    worldPos = transform.TransformPoint(new Vector3(spawnedPoint.X, 0, spawnedPoint.Y));
                    GameObject cPointObject      = Instantiate(SketchDrawingResourceManager.SceneCPointPrefab, worldPos, transform.rotation);
                    CPoint     cPointInstance  = cPointObject.GetComponent<CPoint>();
                    cPointObject.transform.parent         = CPointRoot;
                    // Links node and scene point both ways, and PaintedCPoints indexes the point
                    // by node id for later edge building and updates.
                    cPointInstance.RefNodeData   = spawnedPoint;
                    spawnedPoint.GeneratedCPoint = cPointInstance;
                    PaintedCPoints[spawnedPoint.UniqueID] = cPointInstance;
                }
                else
                {
                    Debug.LogError("Node is not GraphSketchNode");
                }
            }
        }
        /// <summary>
        /// Spawns one scene edge per unique graph edge after clearing the old ones; without painted
        /// CPoints it stops right after the clear.
        /// </summary>
        [ContextMenu("RepaintEdges")]
        public void RepaintEdges()
        {
            ClearVisibleEdges();
            
            if ((SurfaceData == null))
            {
                return;
            }
            if ((SurfaceData.SurfaceConstraintGraph == null))
            {
                return;
            }
            if ((PaintedCPoints == null))
            {
                return;
            }
            if (PaintedCPoints.Count == 0)
            {
                return;
            }
            var edgeInfos = GetEdgeInfoFromNodeGraph(SurfaceData.SurfaceConstraintGraph.NodePoints);
            foreach (var edgeInfo in edgeInfos)
            {
                GameObject        edgeObject             = Instantiate(SketchDrawingResourceManager.EdgePrefab, Vector3.zero, Quaternion.identity);
                SketchSceneEdge sceneEdgeInstance = edgeObject.GetComponent<SketchSceneEdge>();
                edgeObject.transform.parent = EdgeRoot;
                // Endpoint nodes are looked up by the ids stored in the edge info, which
                // GetEdgeInfoFromNodeGraph only produces for neighbours present in the graph.
                GraphSketchNode startNode = SurfaceData.SurfaceConstraintGraph.NodePoints[edgeInfo.Value.StartNodeId] as GraphSketchNode;
                GraphSketchNode endNode   = SurfaceData.SurfaceConstraintGraph.NodePoints[edgeInfo.Value.EndNodeId] as GraphSketchNode;
                sceneEdgeInstance.BuildEdge(this, edgeInfo.Value, startNode, endNode);
                PaintedEdges.Add(edgeInfo.Key, sceneEdgeInstance);
            }
            
        }

        /// <summary>
        /// Refreshes only the painted edges attached to the given nodes, passing each edge its two
        /// endpoint CPoints. An edge with either endpoint missing from PaintedCPoints is left
        /// alone.
        /// </summary>
        public void UpdateVisibleEdges(List<string> nodeIds)
        {
            // first thing is to find out the id list for visual spline
            List<string> edgeIdsFromNodes = GetEdgeIdsFromNodes(nodeIds);
            foreach (var pair in PaintedEdges)
            {
                if (edgeIdsFromNodes.Contains(pair.Key))
                {
                    string startNodeId = pair.Value.StartNodeId;
                    string endNodeId   = pair.Value.EndNodeId;

                    CPoint startRefNodePoint;
                    CPoint endRefNodePoint;
                    bool   startNodePointFound = PaintedCPoints.TryGetValue(startNodeId, out startRefNodePoint);
                    bool   endNodePointFound   = PaintedCPoints.TryGetValue(endNodeId, out endRefNodePoint);
                    if (startNodePointFound && endNodePointFound)
                    {
                        pair.Value.UpdateEdgeWithNodes(startRefNodePoint, endRefNodePoint);
                    }
                }
            }
        }
        /// <summary>
        /// Entries whose CPoint was already destroyed compare equal to null under Unity's object
        /// equality and are skipped; the whole dictionary is emptied afterwards.
        /// </summary>
        private void ClearVisibleNodes()
        {
            if ((PaintedCPoints == null))
            {
                return;
            }
            if (PaintedCPoints.Count == 0)
            {
                return;
            }
            foreach (var cPoint in PaintedCPoints)
            {
                if (cPoint.Value == null)
                {
                    continue;
                }
                if (cPoint.Value.gameObject == null)
                {
                    continue;
                }
                // Carefully clean up and then destroy
                cPoint.Value.CleanUp();
                Destroy(cPoint.Value.gameObject);
            }
            PaintedCPoints.Clear();
        }

        /// <summary>
        /// After the tracked edges are destroyed, every remaining child of EdgeRoot is destroyed
        /// too, so edge objects missing from PaintedEdges are removed as well.
        /// </summary>
        private void ClearVisibleEdges()
        {
            if ((PaintedEdges != null))
            {
                foreach (var edge in PaintedEdges)
                {
                    if (edge.Value == null)
                    {
                        continue;
                    }
                    if (edge.Value.gameObject == null)
                    {
                        continue;
                    }
                    // Carefully clean up and then destroy
                    edge.Value.CleanUp();
                    Destroy(edge.Value.gameObject);
                }
                PaintedEdges.Clear();
            }
            for (int i = EdgeRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(EdgeRoot.GetChild(i).gameObject);
            }
        }
        /// <summary>
        /// Collects the primary id of every edge between a given node and each of its neighbours.
        /// Ids not in the graph are skipped, and the set drops repeated edge ids. SurfaceData and
        /// its constraint graph must be set.
        /// </summary>
        private List<string> GetEdgeIdsFromNodes(List<string> nodeIds)
        {
            HashSet<string>                      allIds       = new HashSet<string>();
            IReadOnlyDictionary<string, SketchPlanePoint> currentGraph = SurfaceData.SurfaceConstraintGraph.NodePoints;
            foreach (var nodeId in nodeIds)
            {
                if (currentGraph.ContainsKey(nodeId))
                {
                    foreach (var connectedNodeId in currentGraph[nodeId].ConnectedNeighbors)
                    {
                        var edgeId = GraphHashHelper.GenerateGraphEdgeId(nodeId, connectedNodeId);
                        allIds.Add(edgeId.PrimaryEdgeId);
                    }
                }
            }
            return allIds.ToList();
        }

        /// <summary>
        /// Walks every node's neighbour list and builds one container per primary edge id, the
        /// first time that id is met. Neighbours missing from the graph or not GraphSketchNode are
        /// skipped, and nodes that are not GraphSketchNode are logged.
        /// </summary>
        private static Dictionary<string, DataModel.GraphEdgeInfoContainer> GetEdgeInfoFromNodeGraph(IReadOnlyDictionary<string, SketchPlanePoint> graphNodePoints)
        {
            Dictionary<string, DataModel.GraphEdgeInfoContainer> edgeInfos = new Dictionary<string, DataModel.GraphEdgeInfoContainer>();
            foreach (var pair in graphNodePoints)
            {
                var currentNode = pair.Value as GraphSketchNode;
                if (currentNode != null)
                {
                    foreach (var connectedNodeId in currentNode.ConnectedNeighbors)
                    {
                        SketchPlanePoint connectedNode;
                        if (graphNodePoints.TryGetValue(connectedNodeId, out connectedNode))
                        {
                            var connectedSweepBarNode = connectedNode as GraphSketchNode;
                            if (connectedSweepBarNode != null)
                            {
                                var targetEdgeId = GraphHashHelper.GenerateGraphEdgeId(currentNode.UniqueID, connectedSweepBarNode.UniqueID);
                                if (!edgeInfos.ContainsKey(targetEdgeId.PrimaryEdgeId))
                                {
                                    // SB_Node1 - SB_Node2
                                    // If in our requests, we want to find the tangent (SB_Node1's in value point) that bend the SB_Node1 - SB_Node2 edge ,
                                    // we need to first start with a PB id (SB_Node2 , SB_Node1) and retrive the spline value from SB_Node2's dic
                                    DataModel.SerializableVector3 startNodeTangent = Vector3.zero.ToSerializeVec3();
                                    // Both tangents default to zero, so a side with no stored
                                    // tangent is built with a zero offset.
                                    DataModel.SerializableVector3 endNodeTangent   = Vector3.zero.ToSerializeVec3();

                                    SketchPlanePoint refStartNodePoint;
                                    if (graphNodePoints.TryGetValue(targetEdgeId.StartNodeId, out refStartNodePoint))
                                    {
                                        GraphSketchNode startNode = refStartNodePoint as GraphSketchNode;
                                        if (startNode != null)
                                        {
                                            EdgeTangentInfo edgeTangent;
                                            if (startNode.EdgeTangentInValues.TryGetValue(targetEdgeId.EndNodeId, out edgeTangent))
                                            {
                                                startNodeTangent = edgeTangent.TangentInValue;
                                            }
                                        }
                                    }
                                    // Exact same thing here, but vise versus
                                    SketchPlanePoint refEndNodePoint;
                                    if (graphNodePoints.TryGetValue(targetEdgeId.EndNodeId, out refEndNodePoint))
                                    {
                                        GraphSketchNode endNode = refEndNodePoint as GraphSketchNode;
                                        if (endNode != null)
                                        {
                                            EdgeTangentInfo edgeTangent;
                                            if (endNode.EdgeTangentInValues.TryGetValue(targetEdgeId.StartNodeId, out edgeTangent))
                                            {
                                                endNodeTangent = edgeTangent.TangentInValue;
                                            }
                                        }
                                    }
                                    // The container takes its start and end ids from the generated
                                    // edge id, not from the loop's current node, so both tangent
                                    // lookups above use the same orientation.
                                    var finalEdgeValue = new DataModel.GraphEdgeInfoContainer()
                                    {
                                        RefEdgeId    = targetEdgeId.PrimaryEdgeId,
                                        StartNodeId  = targetEdgeId.StartNodeId,
                                        EndNodeId    = targetEdgeId.EndNodeId,
                                        StartTangent = startNodeTangent,
                                        EndTangent   = endNodeTangent
                                    };
                                    edgeInfos.Add(targetEdgeId.PrimaryEdgeId, finalEdgeValue);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("Node is not GraphSketchNode");
                }
            }
            return edgeInfos;
        }

        /// <summary>
        /// Places the two tangent handles at each endpoint's ToVec3_XZ position plus that end's
        /// stored tangent, written as local positions. Example: a position of (1, 0, 2) with
        /// tangent (0.5, 0, 0) puts the handle at (1.5, 0, 2). Nothing moves when either endpoint
        /// has no painted CPoint.
        /// </summary>
        public void RefreshEdgeTangentPointStatus(SketchSceneEdge targetEdge)
        {
            if (targetEdge == null)
            {
                return;
            }
            CPoint startNodePoint;
            if (!PaintedCPoints.TryGetValue(targetEdge.StartNodeId, out startNodePoint))
            {
                return;
            }
            CPoint endNodePoint;
            if (!PaintedCPoints.TryGetValue(targetEdge.EndNodeId, out endNodePoint))
            {
                return;
            }
            Vector3 startNodeWorldPos = startNodePoint.RefNodeData.ToVec3_XZ;
            Vector3 endNodeWorldPos   = endNodePoint.RefNodeData.ToVec3_XZ;
            tangentStartPoint.transform.localPosition = startNodeWorldPos + targetEdge.EdgeInfo.StartTangent.ToVec3();
            tangentEndPoint.transform.localPosition   = endNodeWorldPos   + targetEdge.EdgeInfo.EndTangent.ToVec3();
        }

        /// <summary>
        /// Shows or hides both handles together; RefreshEdgeTangentPointStatus sets their positions
        /// separately.
        /// </summary>
        public void ToggleEdgeTangentPoints(bool to)
        {
            tangentStartPoint.gameObject.SetActive(to);
            tangentEndPoint.gameObject.SetActive(to);
        }
        #endregion
    }
}
