/*
 * Hand-written protobuf-net serialization of a DataModelMeshMetadata, emitting each member as a
 * tagged field through the static ProtoWriter API in ascending tag order. Most scalar members are
 * omitted when they hold their default (null, false, zero or MeshType.Undefined), so a reader that
 * finds a field absent falls back to that same default. The two DateTime members are written
 * unconditionally. Repeated members get one header per element, and nested message lists are
 * framed with StartSubItem/EndSubItem around calls to other Write overloads of this partial class.
 */
using System;
using System.Reflection.Emit;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : ProtoBuf.Meta.TypeModel {
	
	/// <summary>
	/// Writes only the field contents, with no outer header or length prefix of its own. When it is
	/// nested, a caller wraps it in StartSubItem/EndSubItem, the same way this method wraps the
	/// tagDatas elements below.
	/// </summary>
	static void Write(DataModel.DataModelMeshMetadata obj, ProtoBuf.ProtoWriter writer) {
		 // An exact type comparison rather than `is`, so an instance of a derived type throws
		 // instead of losing its extra members. A null obj fails here with a
		 // NullReferenceException from GetType.
		 if (obj.GetType() != typeof(DataModel.DataModelMeshMetadata)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelMeshMetadata), obj.GetType());
		 // Only null skips the field. An empty string is non-null and is still written as a
		 // zero-length field 1.
		 if (obj.meshName != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.meshName, writer);
		}
		 if (obj.uniqueID != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.uniqueID, writer);
		}
		 // default(int) is 0, so an ownerID of 0 is never written and reads back as 0 anyway.
		 if (obj.ownerID != (int)(default(int))) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteInt32(obj.ownerID, writer);
		}
		 // Booleans go out as varints and only when true, so a false value costs no bytes.
		 if (obj.isPublic) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isPublic, writer);
		}
		 if (obj.isInDrawer) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isInDrawer, writer);
		}
		 if (obj.useCount != (int)(default(int))) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteInt32(obj.useCount, writer);
		}
		 if (obj.isTemplate) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isTemplate, writer);
		}
		 {
			 // Unlike the other scalars, this has no default check: even default(DateTime) is
			 // written. The header uses WireType.String because BclHelpers.WriteDateTime emits a
			 // length-delimited sub-message, not a plain varint.
			 System.DateTime value = obj.modificationDate; 
			ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.String, writer);
			ProtoBuf.BclHelpers.WriteDateTime(value, writer);
		}
		// Each element is written as a separate field 9 (unpacked repeated), and null elements are
		// silently dropped. For example, {"a", null, "b"} produces two entries, so a reader sees
		// an array of length 2 and the later indexes shift down.
		if (obj.tags != null) {
			 // Write each string in the array
			 var array = obj.tags;
			 for (var i = 0; i < array.Length; i++) {
				 if (array[i] != null) {
					 ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.String, writer);
					 ProtoBuf.ProtoWriter.WriteString(array[i], writer);
				 }
			 }
		}
		 // The field 10 header is written before the switch runs. An unmapped value therefore
		 // throws after the header is already in the stream.
		 if ((int)(obj.meshType) != (int)DataModel.MeshType.Undefined) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.Variant, writer);
	// Each named member maps to an explicit wire number rather than a cast of its underlying
	// value. Any value without a case, for example an integer cast to MeshType, reaches default
	// and ThrowEnumException.
	switch (obj.meshType) {
		default:
			 ProtoBuf.ProtoWriter.ThrowEnumException(writer, obj.meshType);
			 break;
	case DataModel.MeshType.Undefined:
			 ProtoBuf.ProtoWriter.WriteInt32((int)0, writer);
			 break;
	case DataModel.MeshType.BuiltIn:
			 ProtoBuf.ProtoWriter.WriteInt32((int)1, writer);
			 break;
	case DataModel.MeshType.Custom:
			 ProtoBuf.ProtoWriter.WriteInt32((int)2, writer);
			 break;
	case DataModel.MeshType.Clone:
			 ProtoBuf.ProtoWriter.WriteInt32((int)3, writer);
			 break;
	case DataModel.MeshType.Duplicate:
			 ProtoBuf.ProtoWriter.WriteInt32((int)4, writer);
			 break;
	case DataModel.MeshType.HeroHair:
			 // The wire numbers jump from 4 to 100 here, so HeroHair is written as varint 100 and
			 // the members after it continue consecutively up to EighthSphere at 117.
			 ProtoBuf.ProtoWriter.WriteInt32((int)100, writer);
			 break;
	case DataModel.MeshType.HeroEye:
			 ProtoBuf.ProtoWriter.WriteInt32((int)101, writer);
			 break;
	case DataModel.MeshType.HeroNose:
			 ProtoBuf.ProtoWriter.WriteInt32((int)102, writer);
			 break;
	case DataModel.MeshType.HeroMouth:
			 ProtoBuf.ProtoWriter.WriteInt32((int)103, writer);
			 break;
	case DataModel.MeshType.HeroEar:
			 ProtoBuf.ProtoWriter.WriteInt32((int)104, writer);
			 break;
	case DataModel.MeshType.HeroBeard:
			 ProtoBuf.ProtoWriter.WriteInt32((int)105, writer);
			 break;
	case DataModel.MeshType.HeroHead:
			 ProtoBuf.ProtoWriter.WriteInt32((int)106, writer);
			 break;
	case DataModel.MeshType.HeroCostume:
			 ProtoBuf.ProtoWriter.WriteInt32((int)107, writer);
			 break;
	case DataModel.MeshType.HeroBack:
			 ProtoBuf.ProtoWriter.WriteInt32((int)108, writer);
			 break;
	case DataModel.MeshType.HeroRightHand:
			 ProtoBuf.ProtoWriter.WriteInt32((int)109, writer);
			 break;
	case DataModel.MeshType.HeroBase:
			 ProtoBuf.ProtoWriter.WriteInt32((int)110, writer);
			 break;
	case DataModel.MeshType.HeroAura:
			 ProtoBuf.ProtoWriter.WriteInt32((int)111, writer);
			 break;
	case DataModel.MeshType.HeroPose:
			 ProtoBuf.ProtoWriter.WriteInt32((int)112, writer);
			 break;
	case DataModel.MeshType.HeroSkin:
			 ProtoBuf.ProtoWriter.WriteInt32((int)113, writer);
			 break;
	case DataModel.MeshType.HeroLeftHand:
			 ProtoBuf.ProtoWriter.WriteInt32((int)114, writer);
			 break;
	case DataModel.MeshType.HeroLook:
			 ProtoBuf.ProtoWriter.WriteInt32((int)115, writer);
			 break;
	case DataModel.MeshType.HeroSound:
			 ProtoBuf.ProtoWriter.WriteInt32((int)116, writer);
			 break;
	case DataModel.MeshType.EighthSphere:
			 ProtoBuf.ProtoWriter.WriteInt32((int)117, writer);
			 break;
}

		}
		 if (obj.pictureUrl != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.pictureUrl, writer);
		}
		 if (obj.isInToyDesignerDrawer) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isInToyDesignerDrawer, writer);
		}
		 if (obj.largePictureUrl != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.largePictureUrl, writer);
		}
		 if (obj.languageCode != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.languageCode, writer);
		}
		// Any collection type works here, since only GetEnumerator is used and `using` disposes
		// the enumerator even if a nested write throws.
		if (obj.tagDatas != null) {
			using (var enumerator = obj.tagDatas.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;
					ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.String, writer);
					// StartSubItem returns a token that EndSubItem needs in order to close this
					// element's length-delimited frame. Each token must be ended in the same order
					// it was started. Here the element itself is passed, whereas fields 38 and 39
					// pass null.
					var token = ProtoBuf.ProtoWriter.StartSubItem(item, writer);
					// Resolves to the Write overload for the tagDatas element type, not to this
					// method, because overloads are chosen by the static element type.
					Write(item, writer);
					ProtoBuf.ProtoWriter.EndSubItem(token, writer);
				}
			}
		}
		 if (obj.source_link != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(16, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.source_link, writer);
		}
		 if (obj.unlocked) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(17, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.unlocked, writer);
		}
		 if (obj.localisedDescription != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(18, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.localisedDescription, writer);
		}
		 // A negative cost still goes out as a plain int32 varint, which per the protobuf encoding
		 // sign-extends to ten bytes.
		 if (obj.cost != (int)(default(int))) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(19, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteInt32(obj.cost, writer);
		}
		 if (obj.ownerName != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(20, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.ownerName, writer);
		}
		 if (obj.isOnServer) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(21, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isOnServer, writer);
		}
		 if (obj.isModifiedLocally) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(22, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isModifiedLocally, writer);
		}
		 if (obj.isInVoxelDrawer) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(23, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isInVoxelDrawer, writer);
		}
		 if (obj.category != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(24, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.category, writer);
		}
		 if (obj.localisedName != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(25, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.localisedName, writer);
		}
		 if (obj.assetVersion != (int)(default(int))) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(26, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteInt32(obj.assetVersion, writer);
		}
		 if (obj.drawerID != (int)(default(int))) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(27, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteInt32(obj.drawerID, writer);
		}
		 {
			 // Like modificationDate, unlockedOn is written even when it holds default(DateTime).
			 System.DateTime value = obj.unlockedOn; 
			ProtoBuf.ProtoWriter.WriteFieldHeader(28, ProtoBuf.WireType.String, writer);
			ProtoBuf.BclHelpers.WriteDateTime(value, writer);
		}
		 if (obj.extraTextureUrl != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(29, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.extraTextureUrl, writer);
		}
		 // Tag numbering skips 30, going from extraTextureUrl at 29 straight to designUid at 31.
		 if (obj.designUid != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(31, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.designUid, writer);
		}
		 if (obj.isInHeroDrawer) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(32, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isInHeroDrawer, writer);
		}
		 if (obj.wasDeleted) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(33, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.wasDeleted, writer);
		}
		 if (obj.isGenerated) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(34, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.isGenerated, writer);
		}
		 if (obj.originalCost != (int)(default(int))) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(35, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteInt32(obj.originalCost, writer);
		}
		 if (obj.parentUID != null) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(36, ProtoBuf.WireType.String, writer);
			  ProtoBuf.ProtoWriter.WriteString(obj.parentUID, writer);
		}
		 if (obj.readOnly) {
			  ProtoBuf.ProtoWriter.WriteFieldHeader(37, ProtoBuf.WireType.Variant, writer);
			  ProtoBuf.ProtoWriter.WriteBoolean(obj.readOnly, writer);
		}
		// Each element becomes its own field 38 sub-message, serialized by the Write overload that
		// matches the element type.
		if (obj.localisationsName != null) {
			using (var enumerator = obj.localisationsName.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;
					ProtoBuf.ProtoWriter.WriteFieldHeader(38, ProtoBuf.WireType.String, writer);
					// This passes null instead of the element, unlike the tagDatas loop. The
					// framing is otherwise identical.
					var token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
					Write(item, writer);
					ProtoBuf.ProtoWriter.EndSubItem(token, writer);
				}
			}
		}
		// Same framing as field 38, but under tag 39. This is the last field written, so it ends
		// the message body that the caller is framing.
		if (obj.localisationsDescription != null) {
			using (var enumerator = obj.localisationsDescription.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;
					ProtoBuf.ProtoWriter.WriteFieldHeader(39, ProtoBuf.WireType.String, writer);
					var token = ProtoBuf.ProtoWriter.StartSubItem(null, writer);
					Write(item, writer);
					ProtoBuf.ProtoWriter.EndSubItem(token, writer);
				}
			}
		}
	}

}
