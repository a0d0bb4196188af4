/*
 * Serializable task definition: an id, a title, points, objective text, one integer and one string
 * value, onboarding and cumulative flags, a parent id and an icon type name.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelTask
    {
        [ProtoBuf.ProtoMember(1)]
        public int id;

        [ProtoBuf.ProtoMember(2)]
        public string title;

        [ProtoBuf.ProtoMember(3)]
        public int points;

        [ProtoBuf.ProtoMember(4)]
        public string objective;

        [ProtoBuf.ProtoMember(5)]
        public int iValue;

        [ProtoBuf.ProtoMember(6)]
        public string sValue;

        [ProtoBuf.ProtoMember(7)]
        public bool onboarding;

        [ProtoBuf.ProtoMember(8)]
        public int parentId;

        [ProtoBuf.ProtoMember(9)]
        public bool cumulative;

        [ProtoBuf.ProtoMember(10)]
        public string iconType;
    }
}
