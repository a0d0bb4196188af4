/*
 * Registers custom network writers with FishNet's GenericWriter at load time, so the module's data
 * types can be sent in RPCs and synced values. The comparer class's initializer is empty, while
 * the writer class's initializer maps each type to an extension method below. Each writer emits
 * fields in a fixed order. For the class types it first writes a null flag: true for null with
 * nothing after it, false followed by every field. Whatever reads this data must follow the same
 * flag and order. Enums go out as Int32, and lists and dictionaries are handed to FishNet's
 * WriteList and WriteDictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FishNet.Serializing;
using FishNet.Object.Synchronizing.Internal;
using CyneRa.FishNetModule.Common;
using FishNet.Connection;

namespace FishNet.Serializing.Generated
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public static class GeneratedComparers___Internal
	{
		/// <summary>
		/// Left empty, so no comparers are registered.
		/// </summary>
		[UnityEngine.RuntimeInitializeOnLoadMethod]
		private static void InitializeOnce()
		{
		}
	}
}

namespace FishNet.Serializing.Generated
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public static class GeneratedWriters___Internal
	{
		/// <summary>
		/// Unity calls this at runtime load, and the registration has to be in place before any of
		/// these types is written.
		/// </summary>
		[UnityEngine.RuntimeInitializeOnLoadMethod]
		private static void InitializeOnce()
		{
			GenericWriter<FN_ClientNetworkAnimatorParameter>.SetWrite(Write_FN_ClientNetworkAnimatorParameter);
			GenericWriter<NetworkAnimatorParameterType>.SetWrite(Write_NetworkAnimatorParameterType);
			GenericWriter<List<FN_ClientNetworkAnimatorParameter>>.SetWrite(Write_System_Collections_Generic_List_1_FN_ClientNetworkAnimatorParameter_);
			GenericWriter<FN_ClientNetworkObjectData>.SetWrite(Write_FN_ClientNetworkObjectData);
			GenericWriter<SerializableVector3>.SetWrite(Write_SerializableVector3);
			GenericWriter<SerializableQuaternion>.SetWrite(Write_SerializableQuaternion);
			GenericWriter<RPCTargetType>.SetWrite(Write_RPCTargetType);
			
			// Writers for the shared data bucket: the bucket itself, its key and value lists, and
			// the containers they hold.
			GenericWriter<CustomDataContainer>.SetWrite(Write_CustomDataContainer);
			GenericWriter<Dictionary<string,CustomDataContainer>>.SetWrite(Write_Dictionary_String_CustomDataContainer);
			GenericWriter<GameRoomPlayerInfo>.SetWrite(Write_GameRoomPlayerInfo);
			GenericWriter<FN_SharedDataBucket>.SetWrite(Write_FN_SharedDataBucket);
			GenericWriter<List<String>>.SetWrite(Write_List_String);
			GenericWriter<List<CustomDataContainer>>.SetWrite(Write_List_CustomDataContainer);

			// A room request needs both its own writer and the string dictionary writer used for
			// its custom properties.
			GenericWriter<JoinOrCreateRoomRequest>.SetWrite(Write_JoinOrCreateRoomRequest);
			GenericWriter<Dictionary<string,string>>.SetWrite(Write_System_Collections_Generic_Dictionary_2_string_string);
			
		}

		public static void Write_FN_ClientNetworkAnimatorParameter(this Writer writer, CyneRa.FishNetModule.Common.FN_ClientNetworkAnimatorParameter value)
		{
			// Field order here is the wire order: type, hash, bool, string, int, then the value,
			// damp and delta floats. Every field is written whatever the parameter type.
			writer.Write_NetworkAnimatorParameterType(value.type);
			writer.WriteInt32((int)value.parameterHashKey);
			writer.WriteBoolean((bool)value.parameterBoolValue);
			writer.WriteString((string)value.parameterStringValue);
			writer.WriteInt32((int)value.parameterIntValue);
			writer.WriteSingle((float)value.parameterFloatValue);
			writer.WriteSingle((float)value.parameterDampValue);
			writer.WriteSingle((float)value.parameterDeltaValue);
		}

		public static void Write_NetworkAnimatorParameterType(this Writer writer, CyneRa.FishNetModule.Common.NetworkAnimatorParameterType value)
		{
			// Written as the underlying Int32, so changing the enum's member values changes what
			// is sent.
			writer.WriteInt32((int)value);
		}

		public static void Write_System_Collections_Generic_List_1_FN_ClientNetworkAnimatorParameter_(this Writer writer, System.Collections.Generic.List<CyneRa.FishNetModule.Common.FN_ClientNetworkAnimatorParameter> value)
		{
			writer.WriteList<CyneRa.FishNetModule.Common.FN_ClientNetworkAnimatorParameter>((List<CyneRa.FishNetModule.Common.FN_ClientNetworkAnimatorParameter>)value);
		}
		
		// Let's customize our own serializer
		public static void Write_FN_ClientNetworkObjectData(this Writer writer, CyneRa.FishNetModule.Common.FN_ClientNetworkObjectData value)
		{
			// A leading true marks null and nothing follows; false is followed by every field
			// below.
			if (value == null)
			{
				writer.WriteBoolean(true);
				return;
			}
			else
			{
				writer.WriteBoolean(false);
			}
			
			writer.WriteString(value.uniqueId);
			writer.WriteBoolean(value.hasInitialized);
			writer.WriteString(value.objectId);
			// Position, rotation and scale use the component writers below, which write each
			// component with WriteSingle as a four-byte float: 12 bytes per vector and 16 per
			// rotation.
			writer.Write_SerializableVector3(value.position);
			writer.Write_SerializableQuaternion(value.rotation);
			writer.Write_SerializableVector3(value.scale);
			
			writer.WriteBoolean(value.syncTransform);
			writer.WriteBoolean(value.syncAnimator);
			writer.WriteString(value.customJson);
		}

		public static void Write_SerializableVector3(this Writer writer, CyneRa.FishNetModule.Common.SerializableVector3 value)
		{
			writer.WriteSingle((float)value.x);
			writer.WriteSingle((float)value.y);
			writer.WriteSingle((float)value.z);
		}

		public static void Write_SerializableQuaternion(this Writer writer, CyneRa.FishNetModule.Common.SerializableQuaternion value)
		{
			writer.WriteSingle((float)value.x);
			writer.WriteSingle((float)value.y);
			writer.WriteSingle((float)value.z);
			writer.WriteSingle((float)value.w);
		}
		
		public static void Write_RPCTargetType(this Writer writer, CyneRa.FishNetModule.Common.RPCTargetType value)
		{
			// Like the parameter type, this enum is sent as its Int32 value.
			writer.WriteInt32((int)value);
		}
		
		public static void Write_CustomDataContainer(this Writer writer, CyneRa.FishNetModule.Common.CustomDataContainer value)
		{
			// Same null flag layout as the object data writer above.
			if (value == null)
			{
				writer.WriteBoolean(true);
				return;
			}
			else
			{
				writer.WriteBoolean(false);
			}
			
			writer.WriteInt32((int)value.intData);
			writer.WriteBoolean((bool)value.boolData);
			writer.WriteSingle((float)value.floatData);
			writer.WriteString((string)value.jsonData);
			// createdAt is written with FishNet's WriteDateTime after the other four fields.
			writer.WriteDateTime(value.createdAt);
		}

		public static void Write_Dictionary_String_CustomDataContainer(this Writer writer, Dictionary<string,CustomDataContainer> value)
		{
			writer.WriteDictionary<System.String,CyneRa.FishNetModule.Common.CustomDataContainer>((Dictionary<System.String,CyneRa.FishNetModule.Common.CustomDataContainer>)value);
		}
		
		public static void Write_GameRoomPlayerInfo(this Writer writer, CyneRa.FishNetModule.Common.GameRoomPlayerInfo value)
		{
			writer.WriteInt32((int)value.clientId);
			writer.WriteString((string)value.playerInfo);
		}
		
		public static void Write_FN_SharedDataBucket(this Writer writer, FN_SharedDataBucket value)
		{
			// A null bucket writes only the flag and neither list.
			if (value == null)
			{
				writer.WriteBoolean(true);
				return;
			}
			else
			{
				writer.WriteBoolean(false);
			}
			
			// Keys and values travel as two separate lists. ToDictionary pairs them by index, so
			// the two lists must stay in matching order.
			writer.Write_List_String(value.keys);
			writer.Write_List_CustomDataContainer(value.values);
		}
		
		public static void Write_List_String(this Writer writer, List<String> value)
		{
			writer.WriteList<System.String>((List<System.String>)value);
		}
		
		public static void Write_List_CustomDataContainer(this Writer writer, List<CustomDataContainer> value)
		{
			writer.WriteList<CyneRa.FishNetModule.Common.CustomDataContainer>((List<CyneRa.FishNetModule.Common.CustomDataContainer>)value);
		}
		
		public static void Write_JoinOrCreateRoomRequest(this Writer writer, JoinOrCreateRoomRequest value)
		{
			if (value == null)
			{
				writer.WriteBoolean(true);
				return;
			}
			else
			{
				writer.WriteBoolean(false);
			}
			
			// After the null flag comes the name, visibility, player limit and then the custom
			// properties dictionary.
			writer.WriteString((string)value.roomName);
			writer.WriteBoolean((bool)value.visibility);
			writer.WriteInt32((int)value.playerLimit);
			// Custom properties go through the string dictionary writer below.
			writer.Write_System_Collections_Generic_Dictionary_2_string_string(value.customProperties);
		}

		public static void Write_System_Collections_Generic_Dictionary_2_string_string(this Writer writer, System.Collections.Generic.Dictionary<string,string> value)
		{
			writer.WriteDictionary<System.String,System.String>((System.Collections.Generic.Dictionary<System.String,System.String>)value);
		}
	}
}
