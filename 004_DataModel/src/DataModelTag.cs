/*
 * Serializable tag entry: tag text with a user id and a language code.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelTag
    {
        [ProtoBuf.ProtoMember(1)]
        public string text;

        [ProtoBuf.ProtoMember(2)]
        public int userID;

        [ProtoBuf.ProtoMember(3)]
        public string languageCode;

    }
}
