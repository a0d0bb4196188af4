/*
 * Deserializers for the module's network types, built on FishNet's Reader. At load, InitializeOnce
 * registers a read delegate per type with GenericReader<T>. Most of these delegates call the
 * static Read methods below. Each method reads fields in a fixed order, and the writer must emit
 * them in the same order and with the same primitive types. Class-like types start with a boolean
 * null flag, while the vectors, the quaternion, the animator parameter and GameRoomPlayerInfo are
 * read without one.
 */
using CyneRa.FishNetModule.Common;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FishNet.Serializing.Generated
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public static class GeneratedReaders___Internal
	{
		/// <summary>
		/// Unity calls this once at runtime load. The read delegates must be registered before any
		/// of these types is deserialized. The vector, quaternion and player-info delegates repeat
		/// the field order inline rather than calling their Read methods, so a layout change has to
		/// be made in both places.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void InitializeOnce()
		{
			GenericReader<FN_ClientNetworkAnimatorParameter>.SetRead((Reader r) => { return ReadClientNetworkAnimatorParameter(r); });
			GenericReader<NetworkAnimatorParameterType>.SetRead((Reader r) => { return (NetworkAnimatorParameterType)r.ReadInt32(); });
			GenericReader<List<FN_ClientNetworkAnimatorParameter>>.SetRead((Reader r) => { return r.ReadList<FN_ClientNetworkAnimatorParameter>(); });
			GenericReader<FN_ClientNetworkObjectData>.SetRead((Reader r) => { return ReadClientNetworkObjectData(r); });
			GenericReader<SerializableVector3>.SetRead((Reader r) => { return new SerializableVector3() { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle() }; });
			GenericReader<SerializableQuaternion>.SetRead((Reader r) => { return new SerializableQuaternion() { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle() }; });
			GenericReader<RPCTargetType>.SetRead((Reader r) => { return (RPCTargetType)r.ReadInt32(); });
			GenericReader<CustomDataContainer>.SetRead((Reader r) => { return ReadCustomDataContainer(r); });
			GenericReader<Dictionary<string, CustomDataContainer>>.SetRead((Reader r) => { return r.ReadDictionary<string, CustomDataContainer>(); });
			GenericReader<GameRoomPlayerInfo>.SetRead((Reader r) => { return new GameRoomPlayerInfo() { clientId = r.ReadInt32(), playerInfo = r.ReadStringAllocated() }; });
			GenericReader<FN_SharedDataBucket>.SetRead((Reader r) => { return ReadSharedDataBucket(r); });
			GenericReader<List<string>>.SetRead((Reader r) => { return r.ReadList<string>(); });
			GenericReader<List<CustomDataContainer>>.SetRead((Reader r) => { return r.ReadList<CustomDataContainer>(); });
			GenericReader<JoinOrCreateRoomRequest>.SetRead((Reader r) => { return ReadJoinOrCreateRoomRequest(r); });
			GenericReader<Dictionary<string, string>>.SetRead((Reader r) => { return r.ReadDictionary<string, string>(); });
		}

		public static FN_ClientNetworkAnimatorParameter ReadClientNetworkAnimatorParameter(Reader reader)
		{
			// Object initializer assignments run from left to right, so this line fixes the wire
			// order: type, hash, bool, string, int, float, damp, delta. Every slot is read
			// whatever the type is, so a FloatType parameter still consumes the bool, string and
			// int values before its float.
			return new FN_ClientNetworkAnimatorParameter() { type = ReadNetworkAnimatorParameterType(reader), parameterHashKey = reader.ReadInt32(), parameterBoolValue = reader.ReadBoolean(), parameterStringValue = reader.ReadStringAllocated(), parameterIntValue = reader.ReadInt32(), parameterFloatValue = reader.ReadSingle(), parameterDampValue = reader.ReadSingle(), parameterDeltaValue = reader.ReadSingle() };
		}

		/// <summary>
		/// Enums travel as Int32 and are cast with no range check. For example, 2 becomes IntType,
		/// and a value such as 9 yields an undefined enum value instead of an error.
		/// </summary>
		public static NetworkAnimatorParameterType ReadNetworkAnimatorParameterType(Reader reader)
		{
			return (NetworkAnimatorParameterType)reader.ReadInt32();
		}

		public static List<FN_ClientNetworkAnimatorParameter> ReadClientNetworkAnimatorParameterList(Reader reader)
		{
			return reader.ReadList<FN_ClientNetworkAnimatorParameter>();
		}

		public static FN_ClientNetworkObjectData ReadClientNetworkObjectData(Reader reader)
		{
			// A true flag means null, and nothing more is read for this object, so the next value
			// starts right after the flag.
			bool isNull = reader.ReadBoolean();
			if (isNull) return null;
			// Order after the flag: uniqueId, hasInitialized, objectId, position (x, y, z),
			// rotation (x, y, z, w), scale (x, y, z), syncTransform, syncAnimator, customJson.
			return new FN_ClientNetworkObjectData() { uniqueId = reader.ReadStringAllocated(), hasInitialized = reader.ReadBoolean(), objectId = reader.ReadStringAllocated(), position = ReadSerializableVector3(reader), rotation = ReadSerializableQuaternion(reader), scale = ReadSerializableVector3(reader), syncTransform = reader.ReadBoolean(), syncAnimator = reader.ReadBoolean(), customJson = reader.ReadStringAllocated() };
		}

		public static SerializableVector3 ReadSerializableVector3(Reader reader)
		{
			return new SerializableVector3() { x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle() };
		}

		public static SerializableQuaternion ReadSerializableQuaternion(Reader reader)
		{
			// The components are read as x, y, z, w, which matches the field order of the inline
			// delegate in InitializeOnce.
			return new SerializableQuaternion() { x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle(), w = reader.ReadSingle() };
		}

		public static RPCTargetType ReadRPCTargetType(Reader reader)
		{
			return (RPCTargetType)reader.ReadInt32();
		}

		public static CustomDataContainer ReadCustomDataContainer(Reader reader)
		{
			bool isNull = reader.ReadBoolean();
			if (isNull) return null;
			// After the null flag: int, bool, float, JSON string, then a DateTime for createdAt.
			return new CustomDataContainer() { intData = reader.ReadInt32(), boolData = reader.ReadBoolean(), floatData = reader.ReadSingle(), jsonData = reader.ReadStringAllocated(), createdAt = reader.ReadDateTime() };
		}

		public static Dictionary<string, CustomDataContainer> ReadCustomDataContainerDictionary(Reader reader)
		{
			return reader.ReadDictionary<string, CustomDataContainer>();
		}

		public static GameRoomPlayerInfo ReadGameRoomPlayerInfo(Reader reader)
		{
			// Read without a null flag, so the writer must not emit one for this type.
			return new GameRoomPlayerInfo() { clientId = reader.ReadInt32(), playerInfo = reader.ReadStringAllocated() };
		}

		public static FN_SharedDataBucket ReadSharedDataBucket(Reader reader)
		{
			bool isNull = reader.ReadBoolean();
			if (isNull) return null;
			// Keys and values are read as two separate lists, keys first. Nothing here ties their
			// lengths together, so pairing them up depends on how they were written.
			return new FN_SharedDataBucket() { keys = ReadStringList(reader), values = ReadCustomDataContainerList(reader) };
		}

		public static List<string> ReadStringList(Reader reader)
		{
			return reader.ReadList<string>();
		}

		public static List<CustomDataContainer> ReadCustomDataContainerList(Reader reader)
		{
			return reader.ReadList<CustomDataContainer>();
		}

		public static JoinOrCreateRoomRequest ReadJoinOrCreateRoomRequest(Reader reader)
		{
			bool isNull = reader.ReadBoolean();
			if (isNull) return null;
			// customProperties comes last, as a string-to-string dictionary after roomName,
			// visibility and playerLimit.
			return new JoinOrCreateRoomRequest() { roomName = reader.ReadStringAllocated(), visibility = reader.ReadBoolean(), playerLimit = reader.ReadInt32(), customProperties = ReadStringDictionary(reader) };
		}

		public static Dictionary<string, string> ReadStringDictionary(Reader reader)
		{
			return reader.ReadDictionary<string, string>();
		}
	}
}
