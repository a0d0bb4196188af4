/*
 * An edge handle goes to its proto, through DataModelSerializer into a memory stream and back, and
 * the rebuilt handle is checked for both its stored fields and the values derived from its two
 * positions. A second test checks how a proto with schema version 0 is read, plus the implicit
 * colour and rotation conversions and the Vector2 value string.
 */
using System.IO;
using CyneRa.Common;
using DataModel;
using GardaZo.DataStructures;
using UnityEngine;
using Xunit;

namespace Tests.CyneRaScenes
{
    /// <summary>J81: the serializable converters: colours and rotations, and a bevel edge handle saved through the data model serializer and rebuilt.</summary>
    public class SerializableConverterTests
    {
        [Fact]
        public void AnEdgeHandleSavedAsItsProtoComesBackWithItsDerivedValuesRebuilt()
        {
            // With A at the origin and B at (0,3,4) the edge is 5 long, its midpoint is (0,1.5,2)
            // and its direction is (0,0.6,0.8).
            var handle = new StableEdgeHandle
            {
                PositionA = new Vector3(0, 0, 0),
                PositionB = new Vector3(0, 3, 4),
                FaceLeft = new FaceAnchor { Centroid = new Vector3(1, 2, 3), Normal = Vector3.up, VertexCount = 4, IsNull = false },
                FaceRight = FaceAnchor.Null,
                OriginalIndexA = 7,
                OriginalIndexB = 9,
                SchemaVersion = 1,
            };

            var proto = handle.ToProto();
            var serializer = new DataModelSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(stream, proto);
            // Serialize leaves the stream at its end, so it is rewound before reading.
            stream.Position = 0;
            var loaded = (StableEdgeHandleProto)serializer.Deserialize(stream, null, typeof(StableEdgeHandleProto));
            // Only the stored fields travel in the proto; ToHandle works length, midpoint and
            // direction out again.
            var back = loaded.ToHandle();

            Assert.Equal(new Vector3(0, 3, 4), back.PositionB);
            Assert.Equal(5f, back.Length, 4);
            Assert.Equal(new Vector3(0, 1.5f, 2f), back.Midpoint);
            Assert.Equal(0.8f, back.Direction.z, 4);
            Assert.Equal(new Vector3(1, 2, 3), back.FaceLeft.Centroid);
            Assert.Equal(4, back.FaceLeft.VertexCount);
            // The null anchor on the right face must still read as null after the round trip.
            Assert.True(back.FaceRight.IsNull);
            Assert.Equal(7, back.OriginalIndexA);
            Assert.Equal(9, back.OriginalIndexB);
        }

        [Fact]
        public void AProtoWithoutASchemaVersionReadsAsVersionOneAndColoursAndRotationsConvertBothWays()
        {
            var proto = new StableEdgeHandle { PositionA = Vector3.zero, PositionB = Vector3.zero, FaceLeft = FaceAnchor.Null, FaceRight = FaceAnchor.Null }.ToProto();
            // Version 0 is set by hand so that ToHandle has to handle a proto with no version.
            proto.schemaVersion = 0;
            var back = proto.ToHandle();
            Assert.Equal(1u, back.SchemaVersion);
            // Both positions are zero, so the edge has no length and its direction comes back as
            // the zero vector.
            Assert.Equal(Vector3.zero, back.Direction);

            // Colour and rotation go to their serializable forms through assignment and come back
            // through casts.
            CyneRa.Common.SerializableColor colour = new Color(0.1f, 0.2f, 0.3f, 0.4f);
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), (Color)colour);
            SerializableQuaternion rotation = Quaternion.Euler(0, 90, 0);
            Assert.Equal(Quaternion.Euler(0, 90, 0), (Quaternion)rotation);
            Assert.Equal("1,2", new Vector2(1, 2).ToSerializeVec2().ToValueString());
        }
    }
}
