/*
 * Writes nine values in a row with the module's FishNet writers, then reads them back in the same
 * order from one Reader over the written bytes. Each reader must consume exactly what its writer
 * produced; otherwise every later read would be misaligned, and the final Remaining of zero shows
 * that no bytes are left over. Values are compared through their Newtonsoft JSON text, so separate
 * instances with equal public state count as the same. A null object, a null dictionary value and
 * a request without custom properties cover the empty cases.
 */
using System;
using System.Collections.Generic;
using CyneRa.FishNetModule.Common;
using FishNet.Serializing;
using FishNet.Serializing.Generated;
using Newtonsoft.Json;
using Xunit;

namespace Tests.FishNet
{
    // J18: the module's writers and readers (GeneratedWriters/Readers___Internal) round-trip its data classes.
    public class SerializerTests
    {
        [Fact]
        public void WritersAndReadersRoundTripTheDataClasses()
        {
            // Every field gets a non-default value, so a field the pair drops would show up as a
            // mismatch.
            var objectData = new FN_ClientNetworkObjectData { uniqueId = "u-1", hasInitialized = true, objectId = "crate", position = new SerializableVector3(1, 2, 3), rotation = new SerializableQuaternion(0, 0.6f, 0, 0.8f), scale = new SerializableVector3(2, 2, 2), syncTransform = true, customJson = "{\"a\":1}" };
            var container = new CustomDataContainer { intData = 3, boolData = true, floatData = 1.5f, jsonData = "x", createdAt = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            var bucket = new FN_SharedDataBucket();
            bucket.UpdateEntry("k", container);
            var request = new JoinOrCreateRoomRequest { roomName = "room", visibility = true, playerLimit = 28, customProperties = new Dictionary<string, string> { { "Test01", "Value01" } } };
            var parameters = new List<FN_ClientNetworkAnimatorParameter> { new FN_ClientNetworkAnimatorParameter { type = NetworkAnimatorParameterType.FloatType, parameterHashKey = 9, parameterFloatValue = 2.5f, parameterDampValue = 0.1f, parameterDeltaValue = 0.02f, parameterStringValue = "s" } };
            // "b" maps to null to show that a null value inside the dictionary survives the round
            // trip.
            var customDatas = new Dictionary<string, CustomDataContainer> { { "a", container }, { "b", null } };

            var writer = new Writer();
            writer.Write_FN_ClientNetworkObjectData(objectData);
            // A null object is written so that its null marker must read back as null and not as
            // an empty instance.
            writer.Write_FN_ClientNetworkObjectData(null);
            writer.Write_FN_SharedDataBucket(bucket);
            writer.Write_JoinOrCreateRoomRequest(request);
            writer.Write_JoinOrCreateRoomRequest(new JoinOrCreateRoomRequest { roomName = "bare" });
            writer.Write_System_Collections_Generic_List_1_FN_ClientNetworkAnimatorParameter_(parameters);
            writer.Write_Dictionary_String_CustomDataContainer(customDatas);
            writer.Write_GameRoomPlayerInfo(new GameRoomPlayerInfo(4, "Dana"));
            writer.Write_RPCTargetType(RPCTargetType.TargetOnly_RunRemotely);

            // The reader gets no network manager, so only the data-class readers and writers are
            // exercised.
            var reader = new Reader(writer.GetArraySegment(), null);
            Same(objectData, GeneratedReaders___Internal.ReadClientNetworkObjectData(reader));
            Assert.Null(GeneratedReaders___Internal.ReadClientNetworkObjectData(reader));
            Same(bucket, GeneratedReaders___Internal.ReadSharedDataBucket(reader));
            Same(request, GeneratedReaders___Internal.ReadJoinOrCreateRoomRequest(reader));
            Assert.Null(GeneratedReaders___Internal.ReadJoinOrCreateRoomRequest(reader).customProperties);
            Same(parameters, GeneratedReaders___Internal.ReadClientNetworkAnimatorParameterList(reader));
            Same(customDatas, GeneratedReaders___Internal.ReadCustomDataContainerDictionary(reader));
            Same(new GameRoomPlayerInfo(4, "Dana"), GeneratedReaders___Internal.ReadGameRoomPlayerInfo(reader));
            Assert.Equal(RPCTargetType.TargetOnly_RunRemotely, GeneratedReaders___Internal.ReadRPCTargetType(reader));
            Assert.Equal(0, reader.Remaining);
        }

        /// <summary>
        /// Compares serialized JSON, so types without their own equality still compare by field
        /// values, including two GameRoomPlayerInfo values built separately.
        /// </summary>
        static void Same(object expected, object actual)
        {
            Assert.Equal(JsonConvert.SerializeObject(expected), JsonConvert.SerializeObject(actual));
        }
    }
}
