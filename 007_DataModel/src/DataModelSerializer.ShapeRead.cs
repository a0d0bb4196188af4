public sealed partial class DataModelSerializer : ProtoBuf.Meta.TypeModel
{
	/// <summary>
	/// Fills a DataModelShapeBase from the current protobuf message and returns it. If obj is
	/// non-null, fields present in the stream overwrite its values, and repeated fields are
	/// appended to its existing lists. If obj is null, a new instance is created once the first
	/// field arrives, or at the end if the message has no fields. The method therefore never
	/// returns null. Field numbers 1 to 55 map to fixed members. Any other field number is skipped,
	/// so its data is lost rather than rejected.
	/// </summary>
	private static DataModel.DataModelShapeBase Read(DataModel.DataModelShapeBase obj, ProtoBuf.ProtoReader reader)
	{
		// These three locals hold the most recently decoded enum value for their type. They are
		// declared outside the loop so each enum case can reuse them. They start at the enum's
		// zero value.
		DataModel.GradientType gradientType = default(DataModel.GradientType);
		DataModel.GradientOrientation gradientOrientation = default(DataModel.GradientOrientation);
		DataModel.ModifierType modifierType = default(DataModel.ModifierType);
		int fieldNumber;
		// ReadFieldHeader returns 0 at the end of the message or sub-message, which ends the loop.
		// Each pass handles one field header, or a run of same-numbered headers for repeated
		// fields.
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			// Each case is keyed by wire field number, not by member order. Changing a number here
			// changes which stored data lands in which member.
			switch (fieldNumber)
			{
			case 1:
			{
				// Every case repeats this lazy-creation block, so the first field seen decides
				// when the instance is made. Later fields reuse it.
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					// NoteObject registers the new instance with the reader before any child data
					// is read, so reference tracking in the reader can resolve the object while
					// its own fields are still being filled.
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// The list reference is kept twice so the code can later tell whether a new list
				// had to be created.
				System.Collections.Generic.List<DataModel.DataKeyframe> keyframes = obj.keyframes;
				System.Collections.Generic.List<DataModel.DataKeyframe> originalKeyframes = keyframes;
				// A null list is replaced by an empty one. An existing list is kept and appended
				// to, so reading into a shape that already has 2 keyframes, from a stream with 3,
				// leaves 5.
				if (keyframes == null)
				{
					keyframes = new System.Collections.Generic.List<DataModel.DataKeyframe>();
				}
				// The field number is captured so the do-while below keeps consuming consecutive
				// headers with this same number. Each repetition is one keyframe.
				int keyframeField = reader.FieldNumber;
				do
				{
					// Each keyframe is a length-delimited sub-message. StartSubItem limits reading
					// to its bytes, and the matching EndSubItem must follow before the next header
					// is read.
					ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
					// Passing default asks the DataKeyframe overload of Read to build a fresh
					// keyframe instead of filling an existing one.
					DataModel.DataKeyframe keyframe = Read(default(DataModel.DataKeyframe), reader);
					ProtoBuf.ProtoReader.EndSubItem(token, reader);
					// Keyframes are appended in stream order. A later run of field 1, separated by
					// other fields, comes back to this case and appends to the same list.
					keyframes.Add(keyframe);
				}
				while (reader.TryReadFieldHeader(keyframeField));
				// The list is assigned back only when it was newly created. An existing list was
				// already filled in place and needs no assignment.
				System.Collections.Generic.List<DataModel.DataKeyframe> replacement = ((originalKeyframes == keyframes) ? null : keyframes);
				if (replacement != null)
				{
					obj.keyframes = replacement;
				}
				break;
			}
			case 2:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// A null result from ReadString leaves the current meshUID unchanged. The same
				// pattern is used for every single string field below.
				string text = reader.ReadString();
				if (text != null)
				{
					obj.meshUID = text;
				}
				break;
			}
			case 3:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				string text = reader.ReadString();
				if (text != null)
				{
					obj.textureUID = text;
				}
				break;
			}
			case 4:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Booleans are assigned directly, so a later occurrence of field 4 overwrites an
				// earlier one.
				obj.isText = reader.ReadBoolean();
				break;
			}
			case 5:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				string text = reader.ReadString();
				if (text != null)
				{
					obj.text = text;
				}
				break;
			}
			case 6:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				string text = reader.ReadString();
				if (text != null)
				{
					obj.fontName = text;
				}
				break;
			}
			case 7:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// The raw integer is range-checked before it is cast, because a cast alone would
				// accept any number as a GradientType.
				int value = reader.ReadInt32();
				switch (value)
				{
				// Only 0, 1 and 2 are accepted as GradientType values. For example, a stored 2 is
				// cast to GradientType 2, while a stored 3 goes to the default branch.
				case 0:
				case 1:
				case 2:
					gradientType = (DataModel.GradientType)value;
					break;
				default:
					// Out-of-range values are passed to the reader's ThrowEnumException together
					// with the enum type.
					reader.ThrowEnumException(typeof(DataModel.GradientType), value);
					break;
				}
				// The shared gradientType local is written to baseGradient. Field 8 decodes into
				// the same local for textureGradient.
				obj.baseGradient = gradientType;
				break;
			}
			case 8:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				int value = reader.ReadInt32();
				switch (value)
				{
				case 0:
				case 1:
				case 2:
					gradientType = (DataModel.GradientType)value;
					break;
				default:
					// Same range rule as field 7, applied to textureGradient.
					reader.ThrowEnumException(typeof(DataModel.GradientType), value);
					break;
				}
				obj.textureGradient = gradientType;
				break;
			}
			case 9:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isVideo = reader.ReadBoolean();
				break;
			}
			case 10:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				string text = reader.ReadString();
				if (text != null)
				{
					obj.groupUID = text;
				}
				break;
			}
			case 11:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Integer fields use ReadInt32 and take the value as decoded, with no range
				// checks.
				obj.groupCreatorID = reader.ReadInt32();
				break;
			}
			case 12:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// GradientOrientation accepts only 0 and 1. Any other value, such as 2, goes to
				// ThrowEnumException.
				int value = reader.ReadInt32();
				switch (value)
				{
				case 0:
				case 1:
					gradientOrientation = (DataModel.GradientOrientation)value;
					break;
				default:
					reader.ThrowEnumException(typeof(DataModel.GradientOrientation), value);
					break;
				}
				obj.baseGradientOrientation = gradientOrientation;
				break;
			}
			case 13:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				int value = reader.ReadInt32();
				switch (value)
				{
				case 0:
				case 1:
					gradientOrientation = (DataModel.GradientOrientation)value;
					break;
				default:
					reader.ThrowEnumException(typeof(DataModel.GradientOrientation), value);
					break;
				}
				// Field 13 shares the gradientOrientation local and the rule from field 12, but
				// writes textureGradientOrientation.
				obj.textureGradientOrientation = gradientOrientation;
				break;
			}
			case 14:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Modifiers follow the same append-to-existing-list rule as the keyframes in field
				// 1.
				System.Collections.Generic.List<DataModel.ModifierType> modifiers = obj.modifiers;
				System.Collections.Generic.List<DataModel.ModifierType> originalModifiers = modifiers;
				if (modifiers == null)
				{
					modifiers = new System.Collections.Generic.List<DataModel.ModifierType>();
				}
				// Repeated enums can arrive one value per header or packed into a single
				// length-delimited block. The wire type of this header tells the two forms apart.
				if (reader.WireType != ProtoBuf.WireType.String)
				{
					// Unpacked form: each header with this field number carries one varint, and
					// the loop consumes consecutive ones.
					int modifierField = reader.FieldNumber;
					do
					{
						int value = reader.ReadInt32();
						// ModifierType accepts values 0 through 13 inclusive. For example, 13 is
						// accepted and 14 goes to ThrowEnumException.
						if (value >= 0 && value <= 13)
						{
							modifierType = (DataModel.ModifierType)value;
						}
						else
						{
							reader.ThrowEnumException(typeof(DataModel.ModifierType), value);
						}
						// The value added is the shared modifierType local, which holds the value
						// just cast in the accepted branch.
						modifiers.Add(modifierType);
					}
					while (reader.TryReadFieldHeader(modifierField));
				}
				else
				{
					// Packed form: one length-delimited block holds several varints with no
					// headers between them. For example, a block of the bytes 01 04 0D yields
					// modifiers 1, 4 and 13.
					ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
					// HasSubValue keeps returning true while bytes remain inside the block. Each
					// remaining value is read as a varint.
					while (ProtoBuf.ProtoReader.HasSubValue(ProtoBuf.WireType.Variant, reader))
					{
						int value = reader.ReadInt32();
						if (value >= 0 && value <= 13)
						{
							modifierType = (DataModel.ModifierType)value;
						}
						else
						{
							reader.ThrowEnumException(typeof(DataModel.ModifierType), value);
						}
						modifiers.Add(modifierType);
					}
					// Closing the sub-item moves the reader past the packed block so the next
					// outer header can be read.
					ProtoBuf.ProtoReader.EndSubItem(token, reader);
				}
				// As with keyframes, the list is assigned back only if it was created here.
				System.Collections.Generic.List<DataModel.ModifierType> replacement = ((originalModifiers == modifiers) ? null : modifiers);
				if (replacement != null)
				{
					obj.modifiers = replacement;
				}
				break;
			}
			case 15:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isSnapping = reader.ReadBoolean();
				break;
			}
			case 16:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Each boolean below is read the same way, and the last occurrence in the stream
				// wins.
				obj.isIgnoringBoolean = reader.ReadBoolean();
				break;
			}
			case 17:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// shapeID and parentShapeID, read as plain integers, are what other shapes' fields
				// such as joinedGearID or createdByShapes can refer to by number.
				obj.shapeID = reader.ReadInt32();
				break;
			}
			case 18:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.parentShapeID = reader.ReadInt32();
				break;
			}
			case 19:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// visibilityFlags is always read unpacked, with one string per header, and is
				// appended to any existing list.
				System.Collections.Generic.List<string> flags = obj.visibilityFlags;
				System.Collections.Generic.List<string> originalFlags = flags;
				if (flags == null)
				{
					flags = new System.Collections.Generic.List<string>();
				}
				int flagField = reader.FieldNumber;
				do
				{
					// Each string is added as ReadString returns it. The null check used for
					// single string fields is not applied here.
					flags.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(flagField));
				System.Collections.Generic.List<string> replacement = ((originalFlags == flags) ? null : flags);
				if (replacement != null)
				{
					obj.visibilityFlags = replacement;
				}
				break;
			}
			case 20:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isFlipped = reader.ReadBoolean();
				break;
			}
			case 21:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Float fields use ReadSingle, giving 32-bit values. Fields 21 to 30, 52 and 53
				// follow this same form.
				obj.gearRadius = reader.ReadSingle();
				break;
			}
			case 22:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.gearThickness = reader.ReadSingle();
				break;
			}
			case 23:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// toothCount is an integer among otherwise float gear fields, so it is read with
				// ReadInt32.
				obj.toothCount = reader.ReadInt32();
				break;
			}
			case 24:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.toothLength = reader.ReadSingle();
				break;
			}
			case 25:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.toothWidth = reader.ReadSingle();
				break;
			}
			case 26:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.toothAngleOffset = reader.ReadSingle();
				break;
			}
			case 27:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.toothValleySize = reader.ReadSingle();
				break;
			}
			case 28:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.toothValleyAngleOffset = reader.ReadSingle();
				break;
			}
			case 29:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.toothSkew = reader.ReadSingle();
				break;
			}
			case 30:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.twistAngle = reader.ReadSingle();
				break;
			}
			case 31:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.hasPower = reader.ReadBoolean();
				break;
			}
			case 32:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isJoined = reader.ReadBoolean();
				break;
			}
			case 33:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// joinedGearID and joinedPinIndex are stored as plain integers. They are not
				// resolved to objects here.
				obj.joinedGearID = reader.ReadInt32();
				break;
			}
			case 34:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.joinedPinIndex = reader.ReadInt32();
				break;
			}
			case 35:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.groupID = reader.ReadInt32();
				break;
			}
			case 36:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isGroupKing = reader.ReadBoolean();
				break;
			}
			case 37:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isFlippedY = reader.ReadBoolean();
				break;
			}
			case 38:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isFlippedZ = reader.ReadBoolean();
				break;
			}
			case 39:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.wasMergedByBoolean = reader.ReadBoolean();
				break;
			}
			case 40:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// createdByShapes accepts both the packed and the unpacked integer form, like
				// field 14, but without an enum range check.
				System.Collections.Generic.List<int> shapeIds = obj.createdByShapes;
				System.Collections.Generic.List<int> originalShapeIds = shapeIds;
				if (shapeIds == null)
				{
					shapeIds = new System.Collections.Generic.List<int>();
				}
				if (reader.WireType != ProtoBuf.WireType.String)
				{
					// Unpacked: one integer per header, gathered from consecutive headers with the
					// same number.
					int shapeIdField = reader.FieldNumber;
					do
					{
						shapeIds.Add(reader.ReadInt32());
					}
					while (reader.TryReadFieldHeader(shapeIdField));
				}
				else
				{
					// Packed: all integers sit in one length-delimited block and are read until
					// HasSubValue reports the block is empty.
					ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
					while (ProtoBuf.ProtoReader.HasSubValue(ProtoBuf.WireType.Variant, reader))
					{
						shapeIds.Add(reader.ReadInt32());
					}
					ProtoBuf.ProtoReader.EndSubItem(token, reader);
				}
				// The list is reassigned only when it started out null.
				System.Collections.Generic.List<int> replacement = ((originalShapeIds == shapeIds) ? null : shapeIds);
				if (replacement != null)
				{
					obj.createdByShapes = replacement;
				}
				break;
			}
			case 41:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.booleanMaster = reader.ReadInt32();
				break;
			}
			case 42:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.booleanStyleMaster = reader.ReadInt32();
				break;
			}
			case 43:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isLocked = reader.ReadBoolean();
				break;
			}
			case 44:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isAnnotation = reader.ReadBoolean();
				break;
			}
			case 45:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.facesCamera = reader.ReadBoolean();
				break;
			}
			case 46:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// orderBy is stored as read, with no check on ordering or uniqueness against other
				// shapes.
				obj.orderBy = reader.ReadInt32();
				break;
			}
			case 47:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				string text = reader.ReadString();
				if (text != null)
				{
					obj.username = text;
				}
				break;
			}
			case 48:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// userID and the username from field 47 are set independently of each other, and
				// either may be absent.
				obj.userID = reader.ReadInt32();
				break;
			}
			case 49:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				string text = reader.ReadString();
				if (text != null)
				{
					obj.audioID = text;
				}
				break;
			}
			case 50:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.isAudioUploaded = reader.ReadBoolean();
				break;
			}
			case 51:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// createdByNodeIds uses the same unpacked string-list pattern as visibilityFlags,
				// including adding strings without a null check.
				System.Collections.Generic.List<string> nodeIds = obj.createdByNodeIds;
				System.Collections.Generic.List<string> originalNodeIds = nodeIds;
				if (nodeIds == null)
				{
					nodeIds = new System.Collections.Generic.List<string>();
				}
				int nodeIdField = reader.FieldNumber;
				do
				{
					nodeIds.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(nodeIdField));
				System.Collections.Generic.List<string> replacement = ((originalNodeIds == nodeIds) ? null : nodeIds);
				if (replacement != null)
				{
					obj.createdByNodeIds = replacement;
				}
				break;
			}
			case 52:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Field 52 is a float, read like the gear dimensions.
				obj.extrudedHeight = reader.ReadSingle();
				break;
			}
			case 53:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				obj.actionFloatValue = reader.ReadSingle();
				break;
			}
			case 54:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// actionIntValue and actionFloatValue in field 53 are separate members, and both
				// may be set from one message.
				obj.actionIntValue = reader.ReadInt32();
				break;
			}
			case 55:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// bevelEdgeHandles repeats the sub-message list pattern of field 1 using
				// StableEdgeHandleProto entries.
				System.Collections.Generic.List<DataModel.StableEdgeHandleProto> handles = obj.bevelEdgeHandles;
				System.Collections.Generic.List<DataModel.StableEdgeHandleProto> originalHandles = handles;
				if (handles == null)
				{
					handles = new System.Collections.Generic.List<DataModel.StableEdgeHandleProto>();
				}
				int handleField = reader.FieldNumber;
				do
				{
					ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(reader);
					// The StableEdgeHandleProto overload of Read parses each handle inside the
					// bounds opened by StartSubItem.
					DataModel.StableEdgeHandleProto handle = Read(default(DataModel.StableEdgeHandleProto), reader);
					ProtoBuf.ProtoReader.EndSubItem(token, reader);
					handles.Add(handle);
				}
				while (reader.TryReadFieldHeader(handleField));
				System.Collections.Generic.List<DataModel.StableEdgeHandleProto> replacement = ((originalHandles == handles) ? null : handles);
				if (replacement != null)
				{
					obj.bevelEdgeHandles = replacement;
				}
				break;
			}
			// Unknown field numbers still trigger creation of the instance, so a message holding
			// only unknown fields gives back an empty shape rather than null.
			default:
			{
				if (obj == null)
				{
					DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
					ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// SkipField reads past the field according to its wire type, so the following
				// headers stay aligned.
				reader.SkipField();
				break;
			}
			}
		}
		// Covers an empty message, where no case ran, so the caller still gets a registered
		// instance.
		if (obj == null)
		{
			DataModel.DataModelShapeBase created = new DataModel.DataModelShapeBase();
			ProtoBuf.ProtoReader.NoteObject(created, reader);
			obj = created;
		}
		// Returns the caller's object if one was given, otherwise the instance created above.
		return obj;
	}
}
