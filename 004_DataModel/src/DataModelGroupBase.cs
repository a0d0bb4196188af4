/*
 * Serializable group record: a unique id, a shape data list, a name, user and creator ids, a
 * modification date, visibility and drawer flags, template and deleted flags, and a string array
 * of tags. Member numbers run 1 to 11 in declaration order.
 */
using System;

namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelGroupBase
    {
        [ProtoBuf.ProtoMember(1)]
        public string uniqueID;

        [ProtoBuf.ProtoMember(2)]
        public DataModelShapeBaseList data;

        [ProtoBuf.ProtoMember(3)]
        public string name;

        [ProtoBuf.ProtoMember(4)]
        public int userID;

        [ProtoBuf.ProtoMember(5)]
        public int creatorID;

        [ProtoBuf.ProtoMember(6)]
        public DateTime modificationDate;

        [ProtoBuf.ProtoMember(7)]
        public bool isPublic;

        [ProtoBuf.ProtoMember(8)]
        public bool isInDrawer;

        [ProtoBuf.ProtoMember(9)]
        public bool isTemplate;

        [ProtoBuf.ProtoMember(10)]
        public bool isDeleted;

        [ProtoBuf.ProtoMember(11)]
        public string[] tags;
    }
}
