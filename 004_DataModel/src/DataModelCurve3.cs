/*
 * Serializable curve description holding a sample count, a loop flag and tension alongside
 * separate arrays of points, sizes and normals.
 */
using ProtoBuf;

namespace DataModel
{
    [ProtoContract]
    public class DataModelCurve3
    {
        [ProtoMember(1)]
        public int lengthSamples;

        [ProtoMember(2)]
        public bool isLoop;

        [ProtoMember(3)]
        public float tension;

        [ProtoMember(4)]
        public SerializableVector3[] points;
        [ProtoMember(5)]
        public float[] sizes;
        [ProtoMember(6)]
        public SerializableVector3[] normals;
    }
}
