/*
 * Converts challenge, curriculum, task and presentation-item records to and from the protobuf wire
 * format, with one static Read or Write overload per type inside a TypeModel. Each class Read
 * loops over field headers until the reader reports the end of the current message. It creates the
 * target object lazily, registers it with the reader, and returns an empty instance when no fields
 * arrive. Class Writes reject subclasses, then mostly skip fields holding zero, false or null, so
 * a Read of that output leaves those members at whatever the target already held. Nested objects
 * are bracketed by StartSubItem and EndSubItem and handed to the overload for their type.
 */
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
public sealed partial class DataModelSerializer : TypeModel
{
	/// <summary>
	/// Maps the varint read from the stream onto PresentationItemType for wire values 0 through 6.
	/// Any other number, such as 7 or -1, goes to the reader's enum exception instead of producing
	/// an unnamed enum value. The if chain and the switch together form a one-to-one mapping.
	/// </summary>
	private static PresentationItemType Read(PresentationItemType a, ProtoReader b)
	{
		// Starts as Unknown only so the variable is definitely assigned; every accepted number
		// overwrites it, and the default branch throws.
		PresentationItemType result = PresentationItemType.Unknown;
		int num = b.ReadInt32();
		if (num == 0)
		{
			result = PresentationItemType.Unknown;
		}
		else if (num == 1)
		{
			result = PresentationItemType.Link;
		}
		else if (num == 2)
		{
			result = PresentationItemType.Document;
		}
		else if (num == 3)
		{
			result = PresentationItemType.Image;
		}
		else if (num == 4)
		{
			result = PresentationItemType.Video;
		}
		else
		{
			switch (num)
			{
			case 5:
				result = PresentationItemType.Audio;
				break;
			case 6:
				result = PresentationItemType.Gesture;
				break;
			default:
				b.ThrowEnumException(typeof(PresentationItemType), num);
				break;
			}
		}
		return result;
	}
	/// <summary>
	/// Merges fields from the current message into a, or into a new instance when a is null. Field
	/// numbers 1 to 13 map to the challenge's members, and any other number is skipped. Members
	/// whose field is absent from the stream keep the values a already had, so merging into an
	/// existing object is not a reset.
	/// </summary>
	private static DataModelUserChallenge Read(DataModelUserChallenge a, ProtoReader b)
	{
		int num;
		// ReadFieldHeader returns 0 at the end of the message or the end of the enclosing
		// sub-item, which ends the loop.
		while ((num = b.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				// The null check repeats in every case so that the instance is built only when a
				// header is actually read. NoteObject registers it with the reader before any
				// value is stored on it.
				if (a == null)
				{
					DataModelUserChallenge obj = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj, b);
					a = obj;
				}
				a.challengeId = b.ReadInt32();
				break;
			case 2:
				if (a == null)
				{
					DataModelUserChallenge obj2 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj2, b);
					a = obj2;
				}
				a.userId = b.ReadInt32();
				break;
			case 3:
				if (a == null)
				{
					DataModelUserChallenge obj3 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj3, b);
					a = obj3;
				}
				{
					DataModelUserChallenge dataModelUserChallenge = a;
					string text = b.ReadString();
					// A null result leaves designUID unchanged instead of clearing it; the same
					// rule applies to status and sessionUID.
					if (text != null)
					{
						dataModelUserChallenge.designUID = text;
					}
				}
				break;
			case 4:
				if (a == null)
				{
					DataModelUserChallenge obj4 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj4, b);
					a = obj4;
				}
				{
					DataModelUserChallenge dataModelUserChallenge2 = a;
					string text2 = b.ReadString();
					if (text2 != null)
					{
						dataModelUserChallenge2.status = text2;
					}
				}
				break;
			case 5:
				if (a == null)
				{
					DataModelUserChallenge obj5 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj5, b);
					a = obj5;
				}
				{
					DataModelUserChallenge dataModelUserChallenge3 = a;
					// The current assessment is passed in so that incoming fields merge into it
					// rather than replacing it outright.
					DataModelAssessment dataModelAssessment = a.assessment;
					// StartSubItem confines the nested Read to the length-prefixed bytes of field
					// 5. EndSubItem must follow it, or this loop would resume inside the child's
					// bytes.
					SubItemToken token = ProtoReader.StartSubItem(b);
					DataModelAssessment dataModelAssessment2 = Read(dataModelAssessment, b);
					ProtoReader.EndSubItem(token, b);
					// The assessment is assigned only when a result came back, so the previous
					// reference survives otherwise.
					if (dataModelAssessment2 != null)
					{
						dataModelUserChallenge3.assessment = dataModelAssessment2;
					}
				}
				break;
			case 6:
				if (a == null)
				{
					DataModelUserChallenge obj6 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj6, b);
					a = obj6;
				}
				a.isSynced = b.ReadBoolean();
				break;
			case 7:
				if (a == null)
				{
					DataModelUserChallenge obj7 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj7, b);
					a = obj7;
				}
				// BclHelpers decodes the DateTime in protobuf-net's own encoding, which must match
				// BclHelpers.WriteDateTime on the writing side; createdAt uses the same format.
				a.updatedAt = BclHelpers.ReadDateTime(b);
				break;
			case 8:
				if (a == null)
				{
					DataModelUserChallenge obj8 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj8, b);
					a = obj8;
				}
				a.createdAt = BclHelpers.ReadDateTime(b);
				break;
			case 9:
				if (a == null)
				{
					DataModelUserChallenge obj9 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj9, b);
					a = obj9;
				}
				// score, score2, score3 and bestScore are plain varints stored as given; nothing
				// here compares or validates them against each other.
				a.score = b.ReadInt32();
				break;
			case 10:
				if (a == null)
				{
					DataModelUserChallenge obj10 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj10, b);
					a = obj10;
				}
				a.score2 = b.ReadInt32();
				break;
			case 11:
				if (a == null)
				{
					DataModelUserChallenge obj11 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj11, b);
					a = obj11;
				}
				a.score3 = b.ReadInt32();
				break;
			case 12:
				if (a == null)
				{
					DataModelUserChallenge obj12 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj12, b);
					a = obj12;
				}
				a.bestScore = b.ReadInt32();
				break;
			case 13:
				if (a == null)
				{
					DataModelUserChallenge obj13 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj13, b);
					a = obj13;
				}
				{
					DataModelUserChallenge dataModelUserChallenge4 = a;
					string text3 = b.ReadString();
					if (text3 != null)
					{
						dataModelUserChallenge4.sessionUID = text3;
					}
				}
				break;
			default:
				// Unknown field numbers are consumed by SkipField, which keeps the loop aligned on
				// the next header. The instance is still created, so a message holding only
				// unknown fields yields an object.
				if (a == null)
				{
					DataModelUserChallenge obj14 = new DataModelUserChallenge();
					ProtoReader.NoteObject(obj14, b);
					a = obj14;
				}
				b.SkipField();
				break;
			}
		}
		// Reached when the message had no fields at all, such as a zero-length sub-item; the
		// caller then gets a fresh, registered instance, not null.
		if (a == null)
		{
			DataModelUserChallenge obj15 = new DataModelUserChallenge();
			ProtoReader.NoteObject(obj15, b);
			a = obj15;
		}
		return a;
	}
	/// <summary>
	/// Writes shortName as field 1, description as field 2 and parentCurriculumId as field 3. Null
	/// strings and a zero id are skipped. For example, shortName set with parentCurriculumId 0
	/// produces only the field-1 header and its string.
	/// </summary>
	private static void Write(ChallengeCurriculumInfo a, ProtoWriter b)
	{
		// An exact type match is required, so a subclass instance is rejected before any bytes are
		// written rather than being encoded as the base type.
		if (((object)a).GetType() != typeof(ChallengeCurriculumInfo))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(ChallengeCurriculumInfo), ((object)a).GetType());
		}
		ChallengeCurriculumInfo challengeCurriculumInfo = (ChallengeCurriculumInfo)a;
		string text = challengeCurriculumInfo.shortName;
		if (text != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, b);
			ProtoWriter.WriteString(text, b);
		}
		string text2 = challengeCurriculumInfo.description;
		if (text2 != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, b);
			ProtoWriter.WriteString(text2, b);
		}
		int num = challengeCurriculumInfo.parentCurriculumId;
		if (num != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
			ProtoWriter.WriteInt32(num, b);
		}
	}
	/// <summary>
	/// Mirrors the Write above field for field (1 shortName, 2 description, 3 parentCurriculumId).
	/// Because that Write omits a zero id, reading into an existing object with parentCurriculumId
	/// 7 leaves it at 7 when the source object held 0.
	/// </summary>
	private static ChallengeCurriculumInfo Read(ChallengeCurriculumInfo a, ProtoReader b)
	{
		int num;
		while ((num = b.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				if (a == null)
				{
					ChallengeCurriculumInfo obj = new ChallengeCurriculumInfo();
					ProtoReader.NoteObject(obj, b);
					a = obj;
				}
				{
					ChallengeCurriculumInfo challengeCurriculumInfo = a;
					string text = b.ReadString();
					if (text != null)
					{
						challengeCurriculumInfo.shortName = text;
					}
				}
				break;
			case 2:
				if (a == null)
				{
					ChallengeCurriculumInfo obj2 = new ChallengeCurriculumInfo();
					ProtoReader.NoteObject(obj2, b);
					a = obj2;
				}
				{
					ChallengeCurriculumInfo challengeCurriculumInfo2 = a;
					string text2 = b.ReadString();
					if (text2 != null)
					{
						challengeCurriculumInfo2.description = text2;
					}
				}
				break;
			case 3:
				if (a == null)
				{
					ChallengeCurriculumInfo obj3 = new ChallengeCurriculumInfo();
					ProtoReader.NoteObject(obj3, b);
					a = obj3;
				}
				a.parentCurriculumId = b.ReadInt32();
				break;
			default:
				if (a == null)
				{
					ChallengeCurriculumInfo obj4 = new ChallengeCurriculumInfo();
					ProtoReader.NoteObject(obj4, b);
					a = obj4;
				}
				b.SkipField();
				break;
			}
		}
		if (a == null)
		{
			ChallengeCurriculumInfo obj5 = new ChallengeCurriculumInfo();
			ProtoReader.NoteObject(obj5, b);
			a = obj5;
		}
		return a;
	}
	/// <summary>
	/// Writes the task's ten members as fields 1 to 10. Ints are written only when nonzero, bools
	/// only when true, and strings only when non-null. A task with id 3, points 0, onboarding false
	/// and cumulative true therefore produces field 1 with value 3 and field 9 with true, and
	/// nothing else.
	/// </summary>
	private static void Write(DataModelTask a, ProtoWriter b)
	{
		if (((object)a).GetType() != typeof(DataModelTask))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelTask), ((object)a).GetType());
		}
		DataModelTask dataModelTask = (DataModelTask)a;
		int num = dataModelTask.id;
		if (num != 0)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
			ProtoWriter.WriteInt32(num, b);
		}
		string text = dataModelTask.title;
		if (text != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, b);
			ProtoWriter.WriteString(text, b);
		}
		int num2 = dataModelTask.points;
		if (num2 != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
			ProtoWriter.WriteInt32(num2, b);
		}
		string text2 = dataModelTask.objective;
		if (text2 != null)
		{
			ProtoWriter.WriteFieldHeader(4, WireType.String, b);
			ProtoWriter.WriteString(text2, b);
		}
		int num3 = dataModelTask.iValue;
		if (num3 != 0)
		{
			ProtoWriter.WriteFieldHeader(5, WireType.Variant, b);
			ProtoWriter.WriteInt32(num3, b);
		}
		string text3 = dataModelTask.sValue;
		if (text3 != null)
		{
			ProtoWriter.WriteFieldHeader(6, WireType.String, b);
			ProtoWriter.WriteString(text3, b);
		}
		bool flag = dataModelTask.onboarding;
		if (flag)
		{
			ProtoWriter.WriteFieldHeader(7, WireType.Variant, b);
			ProtoWriter.WriteBoolean(flag, b);
		}
		int num4 = dataModelTask.parentId;
		if (num4 != 0)
		{
			ProtoWriter.WriteFieldHeader(8, WireType.Variant, b);
			ProtoWriter.WriteInt32(num4, b);
		}
		bool flag2 = dataModelTask.cumulative;
		if (flag2)
		{
			ProtoWriter.WriteFieldHeader(9, WireType.Variant, b);
			ProtoWriter.WriteBoolean(flag2, b);
		}
		string text4 = dataModelTask.iconType;
		if (text4 != null)
		{
			ProtoWriter.WriteFieldHeader(10, WireType.String, b);
			ProtoWriter.WriteString(text4, b);
		}
	}
	/// <summary>
	/// Uses the same field numbers as the Write above. Since that Write drops false booleans,
	/// reading into an existing task whose onboarding is true keeps it true even when the source
	/// task had false; only a fresh target gives an exact copy.
	/// </summary>
	private static DataModelTask Read(DataModelTask a, ProtoReader b)
	{
		int num;
		while ((num = b.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				if (a == null)
				{
					DataModelTask obj = new DataModelTask();
					ProtoReader.NoteObject(obj, b);
					a = obj;
				}
				a.id = b.ReadInt32();
				break;
			case 2:
				if (a == null)
				{
					DataModelTask obj2 = new DataModelTask();
					ProtoReader.NoteObject(obj2, b);
					a = obj2;
				}
				{
					DataModelTask dataModelTask = a;
					string text = b.ReadString();
					if (text != null)
					{
						dataModelTask.title = text;
					}
				}
				break;
			case 3:
				if (a == null)
				{
					DataModelTask obj3 = new DataModelTask();
					ProtoReader.NoteObject(obj3, b);
					a = obj3;
				}
				a.points = b.ReadInt32();
				break;
			case 4:
				if (a == null)
				{
					DataModelTask obj4 = new DataModelTask();
					ProtoReader.NoteObject(obj4, b);
					a = obj4;
				}
				{
					DataModelTask dataModelTask2 = a;
					string text2 = b.ReadString();
					if (text2 != null)
					{
						dataModelTask2.objective = text2;
					}
				}
				break;
			case 5:
				if (a == null)
				{
					DataModelTask obj5 = new DataModelTask();
					ProtoReader.NoteObject(obj5, b);
					a = obj5;
				}
				a.iValue = b.ReadInt32();
				break;
			case 6:
				if (a == null)
				{
					DataModelTask obj6 = new DataModelTask();
					ProtoReader.NoteObject(obj6, b);
					a = obj6;
				}
				{
					DataModelTask dataModelTask3 = a;
					string text3 = b.ReadString();
					if (text3 != null)
					{
						dataModelTask3.sValue = text3;
					}
				}
				break;
			case 7:
				if (a == null)
				{
					DataModelTask obj7 = new DataModelTask();
					ProtoReader.NoteObject(obj7, b);
					a = obj7;
				}
				// ReadBoolean takes the varint written by WriteBoolean; cumulative in case 9 uses
				// the same encoding.
				a.onboarding = b.ReadBoolean();
				break;
			case 8:
				if (a == null)
				{
					DataModelTask obj8 = new DataModelTask();
					ProtoReader.NoteObject(obj8, b);
					a = obj8;
				}
				a.parentId = b.ReadInt32();
				break;
			case 9:
				if (a == null)
				{
					DataModelTask obj9 = new DataModelTask();
					ProtoReader.NoteObject(obj9, b);
					a = obj9;
				}
				a.cumulative = b.ReadBoolean();
				break;
			case 10:
				if (a == null)
				{
					DataModelTask obj10 = new DataModelTask();
					ProtoReader.NoteObject(obj10, b);
					a = obj10;
				}
				{
					DataModelTask dataModelTask4 = a;
					string text4 = b.ReadString();
					if (text4 != null)
					{
						dataModelTask4.iconType = text4;
					}
				}
				break;
			default:
				if (a == null)
				{
					DataModelTask obj11 = new DataModelTask();
					ProtoReader.NoteObject(obj11, b);
					a = obj11;
				}
				b.SkipField();
				break;
			}
		}
		if (a == null)
		{
			DataModelTask obj12 = new DataModelTask();
			ProtoReader.NoteObject(obj12, b);
			a = obj12;
		}
		return a;
	}
	/// <summary>
	/// Writes taskId, userId and progress as fields 1 to 3 when nonzero, done and isSynced as
	/// fields 4 and 5 when true, and updatedAt as field 6.
	/// </summary>
	private static void Write(DataModelUserTask a, ProtoWriter b)
	{
		if (((object)a).GetType() != typeof(DataModelUserTask))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelUserTask), ((object)a).GetType());
		}
		DataModelUserTask dataModelUserTask = (DataModelUserTask)a;
		int num = dataModelUserTask.taskId;
		if (num != 0)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
			ProtoWriter.WriteInt32(num, b);
		}
		int num2 = dataModelUserTask.userId;
		if (num2 != 0)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.Variant, b);
			ProtoWriter.WriteInt32(num2, b);
		}
		int num3 = dataModelUserTask.progress;
		if (num3 != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
			ProtoWriter.WriteInt32(num3, b);
		}
		bool flag = dataModelUserTask.done;
		if (flag)
		{
			ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
			ProtoWriter.WriteBoolean(flag, b);
		}
		bool flag2 = dataModelUserTask.isSynced;
		if (flag2)
		{
			ProtoWriter.WriteFieldHeader(5, WireType.Variant, b);
			ProtoWriter.WriteBoolean(flag2, b);
		}
		// updatedAt has no default check, so field 6 is emitted for every task, including one
		// holding DateTime.MinValue. The String wire type is used because BclHelpers writes the
		// DateTime as a nested length-delimited value.
		DateTime dateTime = dataModelUserTask.updatedAt;
		ProtoWriter.WriteFieldHeader(6, WireType.String, b);
		BclHelpers.WriteDateTime(dateTime, b);
	}
	/// <summary>
	/// Reads the fields written by the Write above, with updatedAt decoded by BclHelpers. A stream
	/// without field 6 leaves updatedAt as the target held it.
	/// </summary>
	private static DataModelUserTask Read(DataModelUserTask a, ProtoReader b)
	{
		int num;
		while ((num = b.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				if (a == null)
				{
					DataModelUserTask obj = new DataModelUserTask();
					ProtoReader.NoteObject(obj, b);
					a = obj;
				}
				a.taskId = b.ReadInt32();
				break;
			case 2:
				if (a == null)
				{
					DataModelUserTask obj2 = new DataModelUserTask();
					ProtoReader.NoteObject(obj2, b);
					a = obj2;
				}
				a.userId = b.ReadInt32();
				break;
			case 3:
				if (a == null)
				{
					DataModelUserTask obj3 = new DataModelUserTask();
					ProtoReader.NoteObject(obj3, b);
					a = obj3;
				}
				a.progress = b.ReadInt32();
				break;
			case 4:
				if (a == null)
				{
					DataModelUserTask obj4 = new DataModelUserTask();
					ProtoReader.NoteObject(obj4, b);
					a = obj4;
				}
				a.done = b.ReadBoolean();
				break;
			case 5:
				if (a == null)
				{
					DataModelUserTask obj5 = new DataModelUserTask();
					ProtoReader.NoteObject(obj5, b);
					a = obj5;
				}
				a.isSynced = b.ReadBoolean();
				break;
			case 6:
				if (a == null)
				{
					DataModelUserTask obj6 = new DataModelUserTask();
					ProtoReader.NoteObject(obj6, b);
					a = obj6;
				}
				a.updatedAt = BclHelpers.ReadDateTime(b);
				break;
			default:
				if (a == null)
				{
					DataModelUserTask obj7 = new DataModelUserTask();
					ProtoReader.NoteObject(obj7, b);
					a = obj7;
				}
				b.SkipField();
				break;
			}
		}
		if (a == null)
		{
			DataModelUserTask obj8 = new DataModelUserTask();
			ProtoReader.NoteObject(obj8, b);
			a = obj8;
		}
		return a;
	}
	/// <summary>
	/// Writes the enum as field 1, a varint holding its wire number; an unnamed value goes to
	/// ThrowEnumException.
	/// </summary>
	private static void Write(PresentationItemType a, ProtoWriter b)
	{
		ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
		if (a == PresentationItemType.Unknown)
		{
			ProtoWriter.WriteInt32(0, b);
		}
		else if (a == PresentationItemType.Link)
		{
			ProtoWriter.WriteInt32(1, b);
		}
		else if (a == PresentationItemType.Document)
		{
			ProtoWriter.WriteInt32(2, b);
		}
		else if (a == PresentationItemType.Image)
		{
			ProtoWriter.WriteInt32(3, b);
		}
		else if (a == PresentationItemType.Video)
		{
			ProtoWriter.WriteInt32(4, b);
		}
		else if (a == PresentationItemType.Audio)
		{
			ProtoWriter.WriteInt32(5, b);
		}
		else if (a == PresentationItemType.Gesture)
		{
			ProtoWriter.WriteInt32(5, b);
		}
		else
		{
			// Reached only for a cast integer that names no member, for example
			// (PresentationItemType)9; the exception goes through the writer.
			ProtoWriter.ThrowEnumException(b, a);
		}
	}
	/// <summary>
	/// Writes itemType, name, shapeID and userID as fields 1 to 4, rootAtom as field 5, each atom
	/// as field 6, each camera state as field 7 and username as field 8. Scalar and string members
	/// are skipped when they hold 0 or null.
	/// </summary>
	private static void Write(DataModelPresentationItem a, ProtoWriter b)
	{
		if (((object)a).GetType() != typeof(DataModelPresentationItem))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelPresentationItem), ((object)a).GetType());
		}
		DataModelPresentationItem dataModelPresentationItem = (DataModelPresentationItem)a;
		PresentationItemType presentationItemType = dataModelPresentationItem.itemType;
		// Unknown has the underlying value 0 and counts as the default, so a reader sees no field
		// 1 for it.
		if (presentationItemType != 0)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
			// The member-by-member chain turns each named member into its wire number instead of
			// casting the enum to int.
			PresentationItemType presentationItemType2 = presentationItemType;
			if (presentationItemType2 == PresentationItemType.Unknown)
			{
				ProtoWriter.WriteInt32(0, b);
			}
			else if (presentationItemType2 == PresentationItemType.Link)
			{
				ProtoWriter.WriteInt32(1, b);
			}
			else if (presentationItemType2 == PresentationItemType.Document)
			{
				ProtoWriter.WriteInt32(2, b);
			}
			else if (presentationItemType2 == PresentationItemType.Image)
			{
				ProtoWriter.WriteInt32(3, b);
			}
			else if (presentationItemType2 == PresentationItemType.Video)
			{
				ProtoWriter.WriteInt32(4, b);
			}
			else if (presentationItemType2 == PresentationItemType.Audio)
			{
				ProtoWriter.WriteInt32(5, b);
			}
			else if (presentationItemType2 == PresentationItemType.Gesture)
			{
				ProtoWriter.WriteInt32(5, b);
			}
			else
			{
				ProtoWriter.ThrowEnumException(b, presentationItemType2);
			}
		}
		string text = dataModelPresentationItem.name;
		if (text != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, b);
			ProtoWriter.WriteString(text, b);
		}
		int num = dataModelPresentationItem.shapeID;
		if (num != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
			ProtoWriter.WriteInt32(num, b);
		}
		int num2 = dataModelPresentationItem.userID;
		if (num2 != 0)
		{
			ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
			ProtoWriter.WriteInt32(num2, b);
		}
		// rootAtom is written only when present. The nested Write fills the length-prefixed region
		// that StartSubItem opens, and EndSubItem closes it and completes the length.
		DataModelGameKitAtom dataModelGameKitAtom = dataModelPresentationItem.rootAtom;
		if (dataModelGameKitAtom != null)
		{
			ProtoWriter.WriteFieldHeader(5, WireType.String, b);
			SubItemToken token = ProtoWriter.StartSubItem(dataModelGameKitAtom, b);
			Write(dataModelGameKitAtom, b);
			ProtoWriter.EndSubItem(token, b);
		}
		// Each list element becomes its own field-6 entry, written in list order with no count
		// prefix. A null list and an empty list produce identical output, so a reader cannot tell
		// them apart.
		List<DataModelGameKitAtom> list = dataModelPresentationItem.atoms;
		if (list != null)
		{
			List<DataModelGameKitAtom> list2 = list;
			using (List<DataModelGameKitAtom>.Enumerator enumerator = list2.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DataModelGameKitAtom current = enumerator.Current;
					ProtoWriter.WriteFieldHeader(6, WireType.String, b);
					SubItemToken token2 = ProtoWriter.StartSubItem(current, b);
					Write(current, b);
					ProtoWriter.EndSubItem(token2, b);
				}
			}
		}
		// Camera states follow the same repeated pattern as the atoms, one length-prefixed field-7
		// entry per element in list order.
		List<DataModelCamera> list3 = dataModelPresentationItem.cameraStates;
		if (list3 != null)
		{
			List<DataModelCamera> list4 = list3;
			using (List<DataModelCamera>.Enumerator enumerator2 = list4.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					DataModelCamera current2 = enumerator2.Current;
					ProtoWriter.WriteFieldHeader(7, WireType.String, b);
					SubItemToken token3 = ProtoWriter.StartSubItem(current2, b);
					Write(current2, b);
					ProtoWriter.EndSubItem(token3, b);
				}
			}
		}
		// username is written last; a null value is skipped like the other strings.
		string text2 = dataModelPresentationItem.username;
		if (text2 != null)
		{
			ProtoWriter.WriteFieldHeader(8, WireType.String, b);
			ProtoWriter.WriteString(text2, b);
		}
	}
}
