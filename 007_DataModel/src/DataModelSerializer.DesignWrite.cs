/*
 * Serializes a DataModelDesign into protobuf wire format through protobuf-net's ProtoWriter,
 * emitting each member as a numbered field in ascending field-number order. Strings, numbers and
 * flags go straight to the writer. Nested objects and list elements are wrapped in
 * StartSubItem/EndSubItem around a call to the Write overload for their own type. Most members are
 * skipped when they hold their default (null, 0, false or 0f), so a reader finds those fields
 * absent. The three DateTime members are the exception and are always written. The only shared
 * state is the ProtoWriter passed in, whose position advances with every call, so the order of the
 * blocks below is the order of the bytes.
 */
using System;

public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel
{
	/// <summary>
	/// Writes only field headers and values, never an enclosing header or length for the design
	/// itself. Any framing around the design comes from the caller, in the same way this method
	/// frames its own nested objects.
	/// </summary>
	private static void Write(global::DataModel.DataModelDesign instance, global::ProtoBuf.ProtoWriter dest)
	{
		// The check compares exact runtime types, so a subclass of DataModelDesign is rejected
		// here even though it could be passed as the parameter. A null instance fails earlier,
		// with a NullReferenceException from GetType, before any byte is written.
		if (instance.GetType() != typeof(global::DataModel.DataModelDesign))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelDesign), instance.GetType());
		}
		// Only null skips a string field. An empty string is not null, so it is still written, as
		// a header followed by a zero length.
		string globalUID = instance.globalUID;
		if (globalUID != null)
		{
			// A String header for field 1 is (1 << 3) | 2 = 0x0A, one byte. For "abc" the emitted
			// bytes are 0x0A 0x03 'a' 'b' 'c'.
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(globalUID, dest);
		}
		global::DataModel.DataModelShapeBaseList data = instance.data;
		if (data != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
			// The header must come before StartSubItem, and EndSubItem must receive the token from
			// its matching StartSubItem. The writer uses that pair to place the length of
			// everything the nested Write emits, so nested frames have to close in reverse order
			// of opening.
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(data, dest);
			Write(data, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		string title = instance.title;
		if (title != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(title, dest);
		}
		string description = instance.description;
		if (description != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(description, dest);
		}
		// Zero counts as unset and produces no bytes, so an explicit 0 and a missing field read
		// back the same. No field 5 is emitted between fields 4 and 6.
		int authorID = instance.authorID;
		if (authorID != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Variant, dest);
			// For authorID = 150 the bytes are 0x30 for the header ((6 << 3) | 0) and then 0x96
			// 0x01 for the varint. Under the protobuf varint rules for int32, a negative value
			// takes ten bytes.
			global::ProtoBuf.ProtoWriter.WriteInt32(authorID, dest);
		}
		string authorName = instance.authorName;
		if (authorName != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(authorName, dest);
		}
		// Unlike the other members, no default check guards this field, so even default(DateTime)
		// is written. The String (length-delimited) header matches the nested layout that
		// protobuf-net's BclHelpers uses for DateTime values.
		DateTime value = instance.creationDate;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.String, dest);
		global::ProtoBuf.BclHelpers.WriteDateTime(value, dest);
		DateTime value2 = instance.modificationDate;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.String, dest);
		global::ProtoBuf.BclHelpers.WriteDateTime(value2, dest);
		string[] tags = instance.tags;
		if (tags != null)
		{
			// Each non-null element becomes its own field-10 entry, and null elements are silently
			// dropped. For example, { "a", null, "b" } produces two entries, so the array reads
			// back with two elements and the later indices shift down.
			foreach (string text in tags)
			{
				if (text != null)
				{
					global::ProtoBuf.ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.String, dest);
					global::ProtoBuf.ProtoWriter.WriteString(text, dest);
				}
			}
		}
		// An empty array is not null, so it is still written, with a zero length.
		byte[] snapshotTexture = instance.snapshotTexture;
		if (snapshotTexture != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(11, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteBytes(snapshotTexture, dest);
		}
		// A true flag is written as the single varint byte 1. A false flag writes nothing at all.
		bool isDeleted = instance.isDeleted;
		if (isDeleted)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(12, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(isDeleted, dest);
		}
		// Fields 13 to 18 are not emitted. From field 16 upward the header no longer fits in one
		// byte: for field 19 with the String wire type, (19 << 3) | 2 = 154 encodes as 0x9A 0x01.
		global::DataModel.SerializableColor colorWheels = instance.colorWheels;
		if (colorWheels != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(19, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(colorWheels, dest);
			Write(colorWheels, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.SerializableColor colorBearings = instance.colorBearings;
		if (colorBearings != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(20, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(colorBearings, dest);
			Write(colorBearings, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.SerializableColor colorTrucks = instance.colorTrucks;
		if (colorTrucks != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(21, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(colorTrucks, dest);
			Write(colorTrucks, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.SerializableColor colorBushings = instance.colorBushings;
		if (colorBushings != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(22, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(colorBushings, dest);
			Write(colorBushings, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.SerializableColor colorBase = instance.colorBase;
		if (colorBase != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(23, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(colorBase, dest);
			Write(colorBase, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		// As with the other ints, 0 is omitted and any other value, negative included, is written
		// as a varint.
		int designType = instance.designType;
		if (designType != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(24, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(designType, dest);
		}
		bool isShared = instance.isShared;
		if (isShared)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(25, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(isShared, dest);
		}
		bool isCustomisable = instance.isCustomisable;
		if (isCustomisable)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(26, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(isCustomisable, dest);
		}
		string otherData = instance.otherData;
		if (otherData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(27, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(otherData, dest);
		}
		// A null nested object writes nothing, not even its header, so the nested Write overload
		// is only reached with a non-null value.
		global::DataModel.DataModelDoodle doodleData = instance.doodleData;
		if (doodleData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(28, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(doodleData, dest);
			Write(doodleData, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		// This field and cameraData (field 36) have the same type and go through the same Write
		// overload. Only the field number tells them apart on the wire.
		global::DataModel.DataModelCamera oldCameraData = instance.oldCameraData;
		if (oldCameraData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(29, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(oldCameraData, dest);
			Write(oldCameraData, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.SerializableVector3 location = instance.location;
		if (location != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(30, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(location, dest);
			Write(location, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		string parentUID = instance.parentUID;
		if (parentUID != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(31, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(parentUID, dest);
		}
		string appVersion = instance.appVersion;
		if (appVersion != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(32, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(appVersion, dest);
		}
		global::DataModel.DataModelCharacter characterData = instance.characterData;
		if (characterData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(33, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(characterData, dest);
			Write(characterData, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		string languageCode = instance.languageCode;
		if (languageCode != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(34, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(languageCode, dest);
		}
		// The list is written as unpacked repeated field 35: one header and one length-framed
		// sub-item per element. A null list and an empty list both emit nothing. Adding or
		// removing items in the list while this loop runs makes the List enumerator throw
		// InvalidOperationException. The using statement disposes the enumerator on both normal
		// exit and exception.
		global::System.Collections.Generic.List<global::DataModel.DataModelTag> tagDatas = instance.tagDatas;
		if (tagDatas != null)
		{
			using global::System.Collections.Generic.List<global::DataModel.DataModelTag>.Enumerator enumerator = tagDatas.GetEnumerator();
			while (enumerator.MoveNext())
			{
				global::DataModel.DataModelTag current = enumerator.Current;
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(35, global::ProtoBuf.WireType.String, dest);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(current, dest);
				Write(current, dest);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
			}
		}
		// Although this member is declared after oldCameraData, it is written at field 36, between
		// tagDatas and authorPictureUrl.
		global::DataModel.DataModelCamera cameraData = instance.cameraData;
		if (cameraData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(36, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(cameraData, dest);
			Write(cameraData, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		string authorPictureUrl = instance.authorPictureUrl;
		if (authorPictureUrl != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(37, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(authorPictureUrl, dest);
		}
		bool isSyncedWithServer = instance.isSyncedWithServer;
		if (isSyncedWithServer)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(38, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(isSyncedWithServer, dest);
		}
		// Like creationDate and modificationDate, this DateTime is always written, even when it
		// holds its default value.
		DateTime hotScore = instance.hotScore;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(39, global::ProtoBuf.WireType.String, dest);
		global::ProtoBuf.BclHelpers.WriteDateTime(hotScore, dest);
		int cost = instance.cost;
		if (cost != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(40, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(cost, dest);
		}
		global::DataModel.DataModelHero heroData = instance.heroData;
		if (heroData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(41, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(heroData, dest);
			Write(heroData, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		string bgColor = instance.bgColor;
		if (bgColor != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(42, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(bgColor, dest);
		}
		int linkedId = instance.linkedId;
		if (linkedId != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(43, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(linkedId, dest);
		}
		string linkedTitle = instance.linkedTitle;
		if (linkedTitle != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(44, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(linkedTitle, dest);
		}
		// Fields 45 and 46 are not emitted, so this block follows linkedTitle (44) directly with
		// field 47.
		bool locked = instance.locked;
		if (locked)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(47, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(locked, dest);
		}
		string parentAuthorName = instance.parentAuthorName;
		if (parentAuthorName != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(48, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(parentAuthorName, dest);
		}
		string parentTitle = instance.parentTitle;
		if (parentTitle != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(49, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(parentTitle, dest);
		}
		bool hasReplayData = instance.hasReplayData;
		if (hasReplayData)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(50, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(hasReplayData, dest);
		}
		int challengeType = instance.challengeType;
		if (challengeType != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(51, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(challengeType, dest);
		}
		// No field 52 is emitted between challengeType (51) and this nested object (53).
		global::DataModel.DataModelGameData gameData = instance.gameData;
		if (gameData != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(53, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(gameData, dest);
			Write(gameData, dest);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
		}
		string linkedStatus = instance.linkedStatus;
		if (linkedStatus != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(54, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(linkedStatus, dest);
		}
		int editCount = instance.editCount;
		if (editCount != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(55, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(editCount, dest);
		}
		int editSeconds = instance.editSeconds;
		if (editSeconds != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(56, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(editSeconds, dest);
		}
		bool hasImportedData = instance.hasImportedData;
		if (hasImportedData)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(57, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(hasImportedData, dest);
		}
		string meshUid = instance.meshUid;
		if (meshUid != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(58, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(meshUid, dest);
		}
		int originalCost = instance.originalCost;
		if (originalCost != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(59, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(originalCost, dest);
		}
		bool readOnly = instance.readOnly;
		if (readOnly)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(60, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(readOnly, dest);
		}
		// Each element becomes a separate field-61 entry. Unlike the tags loop above, this loop
		// has no per-element null check before WriteString.
		global::System.Collections.Generic.List<string> subDesignUIDs = instance.subDesignUIDs;
		if (subDesignUIDs != null)
		{
			using global::System.Collections.Generic.List<string>.Enumerator enumerator2 = subDesignUIDs.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				string current2 = enumerator2.Current;
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(61, global::ProtoBuf.WireType.String, dest);
				global::ProtoBuf.ProtoWriter.WriteString(current2, dest);
			}
		}
		int matcap = instance.matcap;
		if (matcap != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(62, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(matcap, dest);
		}
		int parentAuthorId = instance.parentAuthorId;
		if (parentAuthorId != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(63, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(parentAuthorId, dest);
		}
		string baseParentUID = instance.baseParentUID;
		if (baseParentUID != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(64, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(baseParentUID, dest);
		}
		int baseParentAuthorId = instance.baseParentAuthorId;
		if (baseParentAuthorId != 0)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(65, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteInt32(baseParentAuthorId, dest);
		}
		string baseParentAuthorName = instance.baseParentAuthorName;
		if (baseParentAuthorName != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(66, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(baseParentAuthorName, dest);
		}
		// Animations and presentation items below use the same one-frame-per-element pattern as
		// tagDatas. The order of the list is kept on the wire.
		global::System.Collections.Generic.List<global::DataModel.DataModelAnimation> animations = instance.animations;
		if (animations != null)
		{
			using global::System.Collections.Generic.List<global::DataModel.DataModelAnimation>.Enumerator enumerator3 = animations.GetEnumerator();
			while (enumerator3.MoveNext())
			{
				global::DataModel.DataModelAnimation current3 = enumerator3.Current;
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(67, global::ProtoBuf.WireType.String, dest);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(current3, dest);
				Write(current3, dest);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
			}
		}
		global::System.Collections.Generic.List<global::DataModel.DataModelPresentationItem> presentationItems = instance.presentationItems;
		if (presentationItems != null)
		{
			using global::System.Collections.Generic.List<global::DataModel.DataModelPresentationItem>.Enumerator enumerator4 = presentationItems.GetEnumerator();
			while (enumerator4.MoveNext())
			{
				global::DataModel.DataModelPresentationItem current4 = enumerator4.Current;
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(68, global::ProtoBuf.WireType.String, dest);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(current4, dest);
				Write(current4, dest);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
			}
		}
		string lightColor = instance.lightColor;
		if (lightColor != null)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(69, global::ProtoBuf.WireType.String, dest);
			global::ProtoBuf.ProtoWriter.WriteString(lightColor, dest);
		}
		// The test uses float equality, so both 0f and -0f are skipped, while NaN compares unequal
		// to zero and is written. With a Fixed32 header, field 70 encodes as (70 << 3) | 5 = 565,
		// that is 0xB5 0x04. A value of 1.0f then follows as the four little-endian bytes 00 00 80
		// 3F.
		float lightAngle = instance.lightAngle;
		if (lightAngle != 0f)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(70, global::ProtoBuf.WireType.Fixed32, dest);
			global::ProtoBuf.ProtoWriter.WriteSingle(lightAngle, dest);
		}
		// Each import entry is framed the same way as the other list items. A null or empty list
		// emits no field-71 bytes.
		global::System.Collections.Generic.List<global::DataModel.DesignImportData> designImportData = instance.designImportData;
		if (designImportData != null)
		{
			using global::System.Collections.Generic.List<global::DataModel.DesignImportData>.Enumerator enumerator5 = designImportData.GetEnumerator();
			while (enumerator5.MoveNext())
			{
				global::DataModel.DesignImportData current5 = enumerator5.Current;
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(71, global::ProtoBuf.WireType.String, dest);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(current5, dest);
				Write(current5, dest);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
			}
		}
		// These two flags are the highest-numbered fields written, so they are the last bytes this
		// method emits for a design.
		bool isInPrintQueue = instance.isInPrintQueue;
		if (isInPrintQueue)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(72, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(isInPrintQueue, dest);
		}
		bool isAnnotated = instance.isAnnotated;
		if (isAnnotated)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(73, global::ProtoBuf.WireType.Variant, dest);
			global::ProtoBuf.ProtoWriter.WriteBoolean(isAnnotated, dest);
		}
	}
}
