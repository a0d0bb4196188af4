/*
 * Serializable camera state: a position and rotation vector plus a field-of-view value.
 */
using ProtoBuf;

namespace DataModel
{
    [ProtoContract]
    public class DataModelCamera
    {
        [ProtoMember(1)]
        public SerializableVector3 position;
        [ProtoMember(2)]
        public SerializableVector3 rotation;
        [ProtoMember(3)]
        public float fov;
    }
}
