/*
 * Serializable video entry: a name, a unique id, an owner id, public and drawer flags, a use
 * count, video and thumbnail URLs, and a string array of tags.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelVideoMetadata
    {
        [ProtoBuf.ProtoMember(1)]
        public string videoName;
        [ProtoBuf.ProtoMember(2)]
        public string uniqueID;
        [ProtoBuf.ProtoMember(3)]
        public int ownerID;
        [ProtoBuf.ProtoMember(4)]
        public bool isPublic;
        [ProtoBuf.ProtoMember(5)]
        public bool isInDrawer;
        [ProtoBuf.ProtoMember(6)]
        public int useCount;
        [ProtoBuf.ProtoMember(7)]
        public string videoUrl;
        [ProtoBuf.ProtoMember(8)]
        public string thumbnailUrl;
        [ProtoBuf.ProtoMember(9)]
        public string[] tags;
    }
}
