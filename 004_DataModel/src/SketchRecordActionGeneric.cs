/*
 * Base protobuf contract for recorded sketch actions, with four subtypes registered through
 * ProtoInclude.
 */
namespace DataModel
{
    /// <summary>
    /// ProtoInclude numbers 3 to 6 share the base message's number space with members 1 and 2, so a
    /// new subtype needs a number that neither uses.
    /// </summary>
    [ProtoBuf.ProtoContract()]
    [ProtoBuf.ProtoInclude(3, typeof(SketchRecordNodesMoveAction))]
    [ProtoBuf.ProtoInclude(4, typeof(SketchRecordNodesAction))]
    [ProtoBuf.ProtoInclude(5, typeof(SketchRecordPointConstraintAction))]
    [ProtoBuf.ProtoInclude(6, typeof(SketchRecordGraphNodesAction))]
    public class SketchRecordActionGeneric
    {
        [ProtoBuf.ProtoMember(1)]
        public int UniqueActionId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public SketchRecordType RecordType { get; set; }

        public SketchRecordActionGeneric()
        {

        }

        public SketchRecordActionGeneric(int uniqueActionId)
        {
            this.UniqueActionId = uniqueActionId;
        }

        /// <summary>
        /// Joins the id and the enum text with an underscore. For example, id 7 gives "7_" followed
        /// by the RecordType name, or by its number if the value has no name.
        /// </summary>
        public virtual string GetSerializeData()
        {
            return UniqueActionId.ToString() + "_" + RecordType.ToString();
        }
    }
}
