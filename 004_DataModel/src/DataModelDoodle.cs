/*
 * Serializable doodle: a scene name string paired with an array of curves.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelDoodle
    {
        [ProtoBuf.ProtoMember(1)]
        public string scene;
        [ProtoBuf.ProtoMember(2)]
        public DataModelCurve3[] curves;
    }
}
