/*
 * Defines the protobuf contracts for sketch edit records and the containers they carry. Each
 * action derives from SketchRecordActionGeneric, names the surface it edits and sets RecordType in
 * its id-taking constructor. Move records map string keys to from/to positions, graph-node records
 * hold node positions and edges with tangents, and point-constraint records hold two point ids, a
 * type number and a value. The modify-constraint record extends the constraint record as a
 * protobuf subtype. Parameterless constructors serve deserialization; the id-taking ones are for
 * building a new record.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace DataModel
{
    #region Sketch record actions
    #region ‘MoveNodes’ action

    [ProtoContract]
    public class SketchRecordNodesMoveAction : SketchRecordActionGeneric
    {
        [ProtoMember(1)] public string RefParentSurfaceId { get; set; }
        [ProtoMember(2)] public Dictionary<string, PositionChangeContainer> NodesMoveDict { get; set; }

        public SketchRecordNodesMoveAction() { }
        /// <summary>
        /// Build records with this constructor: it tags the record MoveNodes and creates the empty
        /// dictionary, while the parameterless one leaves NodesMoveDict null.
        /// </summary>
        public SketchRecordNodesMoveAction(int uniqueActionId)
            : base(uniqueActionId)
        {
            this.UniqueActionId = uniqueActionId;
            RecordType = SketchRecordType.MoveNodes;
            NodesMoveDict = new Dictionary<string, PositionChangeContainer>();
        }
    }

    #endregion

    #region ‘AddNodes‘ action

    [ProtoContract]
    [Obsolete("This class is replaced by SketchRecordGraphNodesAction")]
    public class SketchRecordNodesAction : SketchRecordActionGeneric
    {
        [ProtoMember(1)] public string RefParentSurfaceId { get; set; }
        [ProtoMember(2)] public Dictionary<string, NodeInfoContainer> NodesInfoDict { get; set; }
        [ProtoMember(3)] public Dictionary<int, bool> SplineStatus { get; set; }

        public SketchRecordNodesAction() { }
        /// <summary>
        /// Sets AddNodes, the same record type the graph-node action sets, so only the class, not
        /// RecordType, tells the two apart.
        /// </summary>
        public SketchRecordNodesAction(int uniqueActionId)
            : base(uniqueActionId)
        {
            this.UniqueActionId = uniqueActionId;
            RecordType = SketchRecordType.AddNodes;
            NodesInfoDict = new Dictionary<string, NodeInfoContainer>();
            SplineStatus = new Dictionary<int, bool>();

        }
    }

    #endregion

    #region 'AddGraphNodes' action

    [ProtoContract]
    public class SketchRecordGraphNodesAction : SketchRecordActionGeneric
    {
        [ProtoMember(1)] public string RefParentSurfaceId { get; set; }
        [ProtoMember(2)] public Dictionary<string, GraphNodeInfoContainer> NodesInfoDict { get; set; }
        [ProtoMember(3)] public Dictionary<string, GraphEdgeInfoContainer> EdgeInfoDict { get; set; }

        /// <summary>
        /// Unlike the other actions, the parameterless constructor also creates both dictionaries,
        /// so a record read back with no entries still holds empty ones rather than null.
        /// </summary>
        public SketchRecordGraphNodesAction()
        {
            NodesInfoDict = new Dictionary<string, GraphNodeInfoContainer>();
            EdgeInfoDict = new Dictionary<string, GraphEdgeInfoContainer>();

        }
        /// <summary>
        /// There is no base(uniqueActionId) call here: the base's parameterless constructor runs
        /// and the id is assigned in the body instead.
        /// </summary>
        public SketchRecordGraphNodesAction(int uniqueActionId)
        {
            this.UniqueActionId = uniqueActionId;
            RecordType = SketchRecordType.AddNodes;
            NodesInfoDict = new Dictionary<string, GraphNodeInfoContainer>();
            EdgeInfoDict = new Dictionary<string, GraphEdgeInfoContainer>();

        }
    }

    #endregion


    #region Point constraint

    /// <summary>
    /// With ProtoInclude, the subtype's members travel nested under field 7 of this message, so 7
    /// must stay clear of members 1 to 6, and the subtype's own member 1 does not clash with
    /// RefParentSurfaceId.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(7, typeof(SketchRecordModifyPointConstraintAction))]
    public class SketchRecordPointConstraintAction : SketchRecordActionGeneric
    {
        [ProtoMember(1)] public string RefParentSurfaceId { get; set; }
        [ProtoMember(2)] public int RefVisualConstraintId { get; set; }
        [ProtoMember(3)] public string StartPointId { get; set; }
        [ProtoMember(4)] public string EndPointId { get; set; }
        [ProtoMember(5)] public int ConstraintType { get; set; }
        [ProtoMember(6)] public float ConstraintValue { get; set; }
        public SketchRecordPointConstraintAction() { }
        public SketchRecordPointConstraintAction(int uniqueActionId, string refSurfaceId, int visualConstraintId, string startPointId, string endPointId, int constraintType, float constraintValue)
            : base(uniqueActionId)
        {
            this.UniqueActionId = uniqueActionId;
            RecordType = SketchRecordType.AddPointConstraint;
            RefParentSurfaceId = refSurfaceId;
            RefVisualConstraintId = visualConstraintId;
            StartPointId = startPointId;
            EndPointId = endPointId;
            ConstraintType = constraintType;
            ConstraintValue = constraintValue;
        }
    }

    [ProtoContract]
    public class SketchRecordModifyPointConstraintAction : SketchRecordPointConstraintAction
    {
        [ProtoMember(1)] public float ModifiedValue { get; set; }
        public SketchRecordModifyPointConstraintAction() { }
        /// <summary>
        /// The base constructor runs first and tags the record AddPointConstraint; this body then
        /// overwrites RecordType with ModifyPointConstraint, and ConstraintValue and ModifiedValue
        /// are both kept.
        /// </summary>
        public SketchRecordModifyPointConstraintAction(int uniqueActionId, string refSurfaceId, int visualConstraintId, string startPointId, string endPointId, int constraintType, float constraintValue, float modifiedValue)
            : base(uniqueActionId, refSurfaceId, visualConstraintId, startPointId, endPointId, constraintType, constraintValue)
        {
            this.UniqueActionId = uniqueActionId;
            RecordType = SketchRecordType.ModifyPointConstraint;
            RefParentSurfaceId = refSurfaceId;
            RefVisualConstraintId = visualConstraintId;
            StartPointId = startPointId;
            EndPointId = endPointId;
            ConstraintType = constraintType;
            ConstraintValue = constraintValue;
            ModifiedValue = modifiedValue;
        }
    }
    #endregion

    #endregion

    #region Sketch record action data containers
    [ProtoContract]
    public class PositionChangeContainer
    {
        [ProtoMember(1)] public SerializableVector2 FromPos { get; set; }
        [ProtoMember(2)] public SerializableVector2 ToPos { get; set; }

        /// <summary>
        /// Both setters build a fresh SerializableVector2 from the two floats; FromPos and ToPos
        /// have no initializer, unlike the vectors in the graph containers.
        /// </summary>
        public void SetFromPos(float x, float y)
        {
            FromPos = new SerializableVector2(x, y);
        }
        public void SetToPos(float x, float y)
        {
            ToPos = new SerializableVector2(x, y);
        }
    }
    [ProtoContract]
    [Obsolete("This class is replaced by GraphNodeInfoContainer and GraphEdgeInfoContainer")]
    public class NodeInfoContainer
    {
        [ProtoMember(1)] public string RefNodeId { get; set; }
        [ProtoMember(2)] public int SplineIndex { get; set; }
        [ProtoMember(3)] public int KnotIndex { get; set; }
        [ProtoMember(4)] public SerializableVector3 WorldPos { get; set; }
        [ProtoMember(5)] public SerializableVector3 TangentInValue { get; set; }
        [ProtoMember(6)] public SerializableVector3 TangentOutValue { get; set; }


        [ProtoMember(7)] public bool IsClone { get; set; }
        [ProtoMember(8)] public int RefCPointId { get; set; }
        [ProtoMember(9)] public string ParentNodeId { get; set; }
    }
    [ProtoContract]
    public class GraphNodeInfoContainer
    {
        [ProtoMember(1)] public string RefNodeId { get; set; }
        /// <summary>
        /// The initializer gives WorldPos an object even when the caller never sets it or the field
        /// is absent from the data read back.
        /// </summary>
        [ProtoMember(2)] public SerializableVector3 WorldPos { get; set; } = new SerializableVector3();
    }
    [ProtoContract]
    public class GraphEdgeInfoContainer
    {
        [ProtoMember(1)] public string RefEdgeId { get; set; }
        [ProtoMember(2)] public string StartNodeId { get; set; }
        [ProtoMember(3)] public string EndNodeId { get; set; }
        /// <summary>
        /// As with the node position, both tangents start as objects, so an edge read back without
        /// them still has StartTangent and EndTangent set.
        /// </summary>
        [ProtoMember(4)] public SerializableVector3 StartTangent { get; set; } = new SerializableVector3();
        [ProtoMember(5)] public SerializableVector3 EndTangent { get; set; } = new SerializableVector3();
    }
    #endregion
}
