/*
 * Defines the sketch point data model. A base point carries an ID, local X/Y, a set of neighbour
 * IDs and a two-step staged move. A plane point adds mapping between sketch-local X/Y and a
 * surface transform's XZ plane. There is also an obsolete Bezier control point, and a graph node
 * that keeps a tangent entry per neighbour. Moves are staged with TryPrepareMove and applied with
 * ConfirmPreparedMove, with PrepareX/PrepareY set to NaN when nothing is staged. Removing or
 * resetting a graph node's neighbours also drops the matching tangent entries.
 */
using System;
using System.Collections.Generic;
using DataModel;
using Newtonsoft.Json;
using Sketch.Tool;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

namespace Sketch.Core
{
    [Serializable]
    public class SketchPointGeneric
    {
        public string UniqueID { get; set; }
        /// <summary>
        /// Local-spaced position x in the sketch.
        /// </summary>
        public float X { get; set; }
        /// <summary>
        /// Local-spaced position y in the sketch.
        /// </summary>
        public float Y { get; set; }
        /// <summary>
        /// Keeps reference to the parent generic point to determine which shape data to update in the core layer
        /// after a modification is performed on the game object of the clone.
        /// </summary>
        public string CloneParentUniqueId { get; set; }

        /// <summary>
        /// NaN means no move is staged on that axis; here only TryPrepareMove sets them and
        /// ConfirmPreparedMove resets them.
        /// </summary>
        public float PrepareX { get; protected set; } = float.NaN;
        public float PrepareY { get; protected set; } = float.NaN;

        /// <summary>
        /// Unordered, with no duplicate IDs.
        /// </summary>
        public HashSet<string> ConnectedNeighbors { get; private set; } = new HashSet<string>();

        public bool AddNeighbor(string newNeighborId)
        {
            if (ConnectedNeighbors.Contains(newNeighborId))
                return false;

            ConnectedNeighbors.Add(newNeighborId);
            return true;
        }

        public virtual void ResetNeighbors()
        {
            ConnectedNeighbors.Clear();
        }

        public virtual bool RemoveNeighbor(string neighborIdToBeRemoved)
        {
            if (!ConnectedNeighbors.Contains(neighborIdToBeRemoved))
                return false;

            ConnectedNeighbors.Remove(neighborIdToBeRemoved);
            return true;
        }

        public virtual bool SetNeighbors(HashSet<string> newNeighborIds)
        {
            // A null set is rejected and leaves the current neighbours. Otherwise the passed set
            // is stored as-is, not copied, so later changes the caller makes to it show up here.
            if (newNeighborIds == null)
                return false;

            ConnectedNeighbors = newNeighborIds;
            return true;
        }
    }

    [Serializable]
    public class SketchPlanePoint : SketchPointGeneric
    {
        [JsonIgnore]
        public Vector2 ToVec2 => new Vector2(X, Y);

        [JsonIgnore]
        public Vector3 ToVec3_XZ => new Vector3(X, 0, Y);

        [JsonIgnore]
        public SerializableVector2 ToSerializableVec2 => new SerializableVector2(X, Y);

        [JsonIgnore]
        public SerializableVector3 ToSerializableVec3_XZ => new SerializableVector3(X, 0, Y);

        /// <summary>
        /// Keyed by string and excluded from JSON.
        /// </summary>
        [JsonIgnore] public Dictionary<string, ConstraintGeneric> LocalConstraints { get; set; } =
            new Dictionary<string, ConstraintGeneric>();

        /// <summary>
        /// Stages X+dx and Y+dy for a later confirm, leaving an axis alone when its component is
        /// zero. If an axis is already staged, the new target must match it or the call fails.
        /// Example: X=1, nothing staged, dx=2 stages 3; a second dx=2 returns true, while dx=1
        /// targets 2 and returns false.
        /// </summary>
        public bool TryPrepareMove(Vector2 moveDelta)
        {
            // Checking a Y conflict first means a call rejected for Y leaves PrepareX untouched.
            if (moveDelta.y != 0f && !float.IsNaN(PrepareY) && !Mathf.Approximately(Y + moveDelta.y, PrepareY))
                return false;

            if (moveDelta.x != 0f)
            {
                if (!float.IsNaN(PrepareX))
                {
                    if (!Mathf.Approximately(X + moveDelta.x, PrepareX))
                        return false;
                }
                else
                {
                    PrepareX = X + moveDelta.x;
                }
            }

            if (moveDelta.y != 0f)
            {
                if (!float.IsNaN(PrepareY))
                {
                    if (!Mathf.Approximately(Y + moveDelta.y, PrepareY))
                        return false;
                }
                else
                {
                    PrepareY = Y + moveDelta.y;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies each staged axis, clears both, and outputs the resulting position; returns false
        /// with a zero output when nothing is staged. Example: X=1, Y=5, PrepareX=3, PrepareY NaN
        /// gives (3, 5).
        /// </summary>
        public bool ConfirmPreparedMove(out Vector2 toPos)
        {
            toPos = Vector2.zero;
            if (float.IsNaN(PrepareX) && float.IsNaN(PrepareY))
                return false;

            if (!float.IsNaN(PrepareX))
                X = PrepareX;

            if (!float.IsNaN(PrepareY))
                Y = PrepareY;

            PrepareX = float.NaN;
            PrepareY = float.NaN;
            toPos = new Vector2(X, Y);

            return true;
        }

        /// <summary>
        /// Converts a local position relative to a surface (shapes, canvas, 3d model's surface, etc.)
        /// to a world position relative to surface (shapes, canvas, 3d model's surface, etc.).
        /// </summary>
        /// <param name="targetSurfaceTransform">The transform relative which local positions take place in.</param>
        public Vector3 GetNodeWorldPositionFromSurface(Transform targetSurfaceTransform)
        {
            // Sketch Y maps to the surface's local Z with local height 0, so points lie on the
            // surface's XZ plane.
            var localPos = new UnityEngine.Vector3(X, 0f, Y);

            return targetSurfaceTransform.TransformPoint(localPos);
        }

        /// <summary>
        /// Converts a world position to a local position relative to a target transform of the surface it'll live on
        /// (shapes, canvas, 3d model's surface, etc.)
        /// </summary>
        /// <param name="targetSurfaceTransform">The local position converted relative to this transform.</param>
        /// <param name="fromWorldPos">World position to be converted to local position.</param>
        public static Vector2 GetNodeLocalPosFromSurface(Transform targetSurfaceTransform, Vector3 fromWorldPos)
        {
            var localPos = targetSurfaceTransform.InverseTransformPoint(fromWorldPos);

            // Discards local Y, the distance off the surface; for points on the plane this
            // reverses GetNodeWorldPositionFromSurface.
            return new Vector2(localPos.x, localPos.z);
        }
    }

    [Serializable]
    [Obsolete]
    public class ControlPoint : SketchPlanePoint
    {
        public SerializableVector3 TangentInValue { get; set; }
        public SerializableVector3 TangentOutValue { get; set; }
        [JsonIgnore] public BezierKnot BezierKnot { get; set; }
        public TangentMode TangentMode { get; set; } = TangentMode.Broken;

        [JsonIgnore] public System.Action<Vector3, Vector3> OnTangentValuesChanged;
        [JsonIgnore] public Components.CPoint GeneratedCPoint { get; set; }
        [JsonIgnore] public static System.Action<GameObject> OnDataDestroy;

        [System.Obsolete]
        public void SetKnotTangets(Vector3 tangentIn, Vector3 tangentOut)
        {
            // BezierKnot is a struct, so it is copied out, edited and assigned back; changing the
            // copy alone would not update the stored knot.
            var knot = BezierKnot;

            TangentInValue = tangentIn.ToSerializeVec3();
            TangentOutValue = tangentOut.ToSerializeVec3();
            knot.TangentIn = (float3)tangentIn;
            knot.TangentOut = (float3)tangentOut;
            BezierKnot = knot;

            OnTangentValuesChanged?.Invoke(tangentIn, tangentOut);
        }

        [System.Obsolete]
        public void SetAttachedCPointsKnotIndex(int knotIndex)
        {
            GeneratedCPoint.knotIndex = knotIndex;
        }

        [System.Obsolete]
        public void MoveSceneNodesTo(Vector3 toPos)
        {
            GeneratedCPoint.MoveTo(toPos);
        }

        [System.Obsolete]
        public void ClearGneratedCPointObjects()
        {
            if (GeneratedCPoint != null && GeneratedCPoint.gameObject != null)
            {
                // GeneratedCPoint is unlinked before OnDataDestroy is raised and the object
                // destroyed, so handlers already see this point detached.
                GeneratedCPoint.CleanUp();
                var tempCPointBehaviour = GeneratedCPoint;
                GeneratedCPoint = null;
                OnDataDestroy?.Invoke(tempCPointBehaviour.gameObject);
                UnityEngine.Object.Destroy(tempCPointBehaviour.gameObject);
            }
        }
    }

    [Serializable]
    public class EdgeTangentInfo
    {
        /// <summary>
        /// Matches the dictionary key it is stored under in GraphSketchNode.EdgeTangentInValues.
        /// </summary>
        public string FromNodeId { get; set; }
        public SerializableVector3 TangentInValue { get; set; }
    }

    [Serializable]
    public class GraphSketchNode : SketchPlanePoint
    {
        [JsonIgnore] public System.Action<Vector3, Vector3> OnTangentValuesChanged;
        [JsonIgnore] public Components.CPoint GeneratedCPoint { get; set; }
        [JsonIgnore] public static System.Action<string> OnSceneNodeDestroy;

        /// <summary>
        /// Keyed by neighbour node ID; an entry is removed when that neighbour is removed.
        /// </summary>
        public Dictionary<string, EdgeTangentInfo> EdgeTangentInValues { get; set; } =
            new Dictionary<string, EdgeTangentInfo>();

        public void ClearSpawnedCPointObjects()
        {
            // Returns quietly when nothing was spawned or its GameObject is already gone.
            // Otherwise it cleans up, unlinks, raises OnSceneNodeDestroy with this node's ID, then
            // destroys the object.
            if (GeneratedCPoint == null)
                return;
            
            if (GeneratedCPoint.gameObject == null)
                return;

            GeneratedCPoint.CleanUp();
            var tempCPointBehaviour = GeneratedCPoint;
            GeneratedCPoint = null;
            OnSceneNodeDestroy?.Invoke(UniqueID);
            UnityEngine.Object.Destroy(tempCPointBehaviour.gameObject);
        }

        public void AddOrUpdateEdgeInfo(string fromNodeId, SerializableVector3 tangentIn)
        {
            if (EdgeTangentInValues.ContainsKey(fromNodeId))
            {
                // An existing entry is edited in place rather than replaced, so any other holder
                // of that object sees the new tangent.
                var edgeInfo = EdgeTangentInValues[fromNodeId];
                edgeInfo.FromNodeId = fromNodeId;
                edgeInfo.TangentInValue = tangentIn;
                return;
            }

            var newInfo = new EdgeTangentInfo()
            {
                FromNodeId = fromNodeId,
                TangentInValue = tangentIn
            };

            EdgeTangentInValues.Add(fromNodeId, newInfo);
        }

        public void RemoveEdgeInfo(string fromNodeId)
        {
            if (!EdgeTangentInValues.ContainsKey(fromNodeId))
                return;

            EdgeTangentInValues.Remove(fromNodeId);
        }

        public void ResetAllEdgeInfo()
        {
            // Loops over a copy of the keys because RemoveEdgeInfo deletes from the dictionary
            // during the loop.
            foreach (var fromNodeId in new List<string>(EdgeTangentInValues.Keys))
            {
                RemoveEdgeInfo(fromNodeId);
            }

            EdgeTangentInValues.Clear();
        }

        public override bool RemoveNeighbor(string neighborIdToBeRemoved)
        {
            // The tangent entry is dropped even when the ID is not a neighbour; the return value
            // comes only from the base removal.
            RemoveEdgeInfo(neighborIdToBeRemoved);
            return base.RemoveNeighbor(neighborIdToBeRemoved);
        }

        public override void ResetNeighbors()
        {
            // Clears both the neighbour set and every tangent entry, keeping them consistent.
            base.ResetNeighbors();
            ResetAllEdgeInfo();
        }
    }
}
