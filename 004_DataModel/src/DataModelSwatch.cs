/*
 * Serializable swatch appearance: an id, a texture uid with a video flag, five colours, and float
 * settings for outline, bounds, gradient style and orientation. Texture scale and offset are
 * stored as two-component vectors.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelSwatch
    {
        [ProtoBuf.ProtoMember(1)]
        public int uniqueID;

        /// <summary>
        /// Starts as an empty string rather than null, so a new swatch can have string methods
        /// called on its textureUID.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public string textureUID = "";

        [ProtoBuf.ProtoMember(3)]
        public bool isVideo;

        [ProtoBuf.ProtoMember(4)]
        public SerializableColor color;
        [ProtoBuf.ProtoMember(5)]
        public SerializableColor color2;
        [ProtoBuf.ProtoMember(6)]
        public SerializableColor gradient;
        [ProtoBuf.ProtoMember(7)]
        public SerializableColor texGradient;
        [ProtoBuf.ProtoMember(8)]
        public SerializableColor outlineColor;
        [ProtoBuf.ProtoMember(9)]
        public float outline;
        [ProtoBuf.ProtoMember(10)]
        public float bound;
        [ProtoBuf.ProtoMember(11)]
        public float textureBound;
        [ProtoBuf.ProtoMember(12)]
        public float gradientStyle;
        [ProtoBuf.ProtoMember(13)]
        public float textureGradientStyle;

        /// <summary>
        /// Texture scale and offset use two-component vectors, while the colour fields above use
        /// SerializableColor.
        /// </summary>
        [ProtoBuf.ProtoMember(14)]
        public SerializableVector2 textureScale;
        [ProtoBuf.ProtoMember(15)]
        public SerializableVector2 textureOffset;
        [ProtoBuf.ProtoMember(16)]
        public float gradientOrientation;
        [ProtoBuf.ProtoMember(17)]
        public float textureGradientOrientation;
    }
}
