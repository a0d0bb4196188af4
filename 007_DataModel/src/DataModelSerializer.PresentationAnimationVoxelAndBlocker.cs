/*
 * Serializes and deserializes presentation items, animations, integer vectors and boxes, voxels
 * and blocker edit and undo data with protobuf-net's low-level ProtoReader and ProtoWriter calls.
 * Each Write first checks that the object is exactly the expected type. It then emits each field
 * under a fixed field number, leaving out zero scalars and null references, and wraps nested
 * objects in length-prefixed sub-items. Each Read loops over field headers, creates its object on
 * the first field it meets and registers it with NoteObject, and merges values into an instance
 * that was passed in. Nested reads and writes call each other down the chain from box to AABB to
 * vector, voxel and colour, so field numbers must match on both sides.
 */
using System;
using System.Collections.Generic;
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : TypeModel
{
	/// <summary>
	/// Merges a presentation item from the current message into instance, or creates one, and
	/// always returns a non-null object unless the enum check throws. Scalars overwrite earlier
	/// values, the root atom is merged into the existing one, and repeated atoms and cameras are
	/// added to the existing lists.
	/// </summary>
	private static DataModelPresentationItem Read(DataModelPresentationItem instance, ProtoReader source)
	{
		// Declared outside the loop, so a repeated field 1 simply overwrites it, and the last
		// occurrence in the stream wins.
		PresentationItemType value = default(PresentationItemType);
		int num;
		// ReadFieldHeader returns 0 at the end of the message or sub-item, which ends the loop.
		while ((num = source.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
			{
				// The object is only created once a field actually arrives, so a caller-supplied
				// instance is merged into rather than replaced.
				if (instance == null)
				{
					DataModelPresentationItem obj = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj, source);
					instance = obj;
				}
				DataModelPresentationItem obj2 = instance;
				// The enum travels as a plain int32 and is mapped member by member below, so the
				// wire numbers are set by this switch and not by the enum's own values.
				int num2 = source.ReadInt32();
				// For example, wire 3 gives StaticShape and wire 2 gives MovableShape; any number
				// with no case goes to ThrowEnumException, which throws, and the item type is then
				// not assigned.
				switch (num2)
				{
				case 0:
					value = PresentationItemType.None;
					break;
				case 1:
					value = PresentationItemType.Scene;
					break;
				case 3:
					value = PresentationItemType.StaticShape;
					break;
				case 4:
					value = PresentationItemType.Terrain;
					break;
				case 2:
					value = PresentationItemType.MovableShape;
					break;
				case 5:
					value = PresentationItemType.GameKitAtom;
					break;
				case 6:
					value = PresentationItemType.GameKitAtom;
					break;
				default:
					source.ThrowEnumException(typeof(PresentationItemType), num2);
					break;
				}
				obj2.itemType = value;
				break;
			}
			case 2:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj3 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj3, source);
					instance = obj3;
				}
				DataModelPresentationItem obj4 = instance;
				string text = source.ReadString();
				// A null result leaves any name already on the instance unchanged.
				if (text != null)
				{
					obj4.name = text;
				}
				break;
			}
			case 3:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj5 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj5, source);
					instance = obj5;
				}
				instance.shapeID = source.ReadInt32();
				break;
			}
			case 4:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj6 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj6, source);
					instance = obj6;
				}
				instance.userID = source.ReadInt32();
				break;
			}
			case 5:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj7 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj7, source);
					instance = obj7;
				}
				DataModelPresentationItem obj8 = instance;
				// The existing root atom is passed in so that the nested read merges into it; if
				// it is null, the nested Read creates a fresh atom.
				DataModelGameKitAtom rootAtom = instance.rootAtom;
				// StartSubItem and EndSubItem limit the nested read to the length prefix, so the
				// nested field loop stops at the end of the atom and not at the end of the outer
				// message.
				SubItemToken token = ProtoReader.StartSubItem(source);
				DataModelGameKitAtom instance2 = Read(rootAtom, source);
				ProtoReader.EndSubItem(token, source);
				if (instance2 != null)
				{
					obj8.rootAtom = instance2;
				}
				break;
			}
			case 6:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj9 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj9, source);
					instance = obj9;
				}
				DataModelPresentationItem obj10 = instance;
				// The original reference is kept in obj11 so that, after reading, the list is
				// assigned back only if a new one had to be created here.
				List<DataModelGameKitAtom> atoms = obj10.atoms;
				object obj11 = atoms;
				if (atoms == null)
				{
					atoms = new List<DataModelGameKitAtom>();
				}
				int fieldNumber = source.FieldNumber;
				// A repeated field arrives as consecutive entries with the same field number;
				// TryReadFieldHeader consumes the next header only if it matches, so the whole run
				// is read in one pass.
				do
				{
					List<DataModelGameKitAtom> obj12 = atoms;
					SubItemToken token = ProtoReader.StartSubItem(source);
					// Each element is read from null, so every entry becomes a new atom added to
					// the list rather than merged into an existing element.
					DataModelGameKitAtom item = Read((DataModelGameKitAtom)null, source);
					ProtoReader.EndSubItem(token, source);
					obj12.Add(item);
				}
				while (source.TryReadFieldHeader(fieldNumber));
				// Example: with atoms null and two entries on the wire, a new two-element list is
				// assigned; with an existing one-element list, the two atoms are appended to it in
				// place, giving three, and no assignment is needed.
				List<DataModelGameKitAtom> atoms2 = ((obj11 != atoms) ? atoms : null);
				if (atoms2 != null)
				{
					obj10.atoms = atoms2;
				}
				break;
			}
			case 7:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj13 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj13, source);
					instance = obj13;
				}
				DataModelPresentationItem obj14 = instance;
				// Cameras follow the same append-or-create pattern as atoms, each entry read as a
				// new camera sub-item.
				List<DataModelCamera> cameraStates = obj14.cameraStates;
				object obj15 = cameraStates;
				if (cameraStates == null)
				{
					cameraStates = new List<DataModelCamera>();
				}
				int fieldNumber2 = source.FieldNumber;
				do
				{
					List<DataModelCamera> obj16 = cameraStates;
					SubItemToken token = ProtoReader.StartSubItem(source);
					DataModelCamera item2 = Read((DataModelCamera)null, source);
					ProtoReader.EndSubItem(token, source);
					obj16.Add(item2);
				}
				while (source.TryReadFieldHeader(fieldNumber2));
				List<DataModelCamera> cameraStates2 = ((obj15 != cameraStates) ? cameraStates : null);
				if (cameraStates2 != null)
				{
					obj14.cameraStates = cameraStates2;
				}
				break;
			}
			case 8:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj17 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj17, source);
					instance = obj17;
				}
				DataModelPresentationItem obj18 = instance;
				string text2 = source.ReadString();
				if (text2 != null)
				{
					obj18.username = text2;
				}
				break;
			}
			default:
			{
				if (instance == null)
				{
					DataModelPresentationItem obj19 = new DataModelPresentationItem();
					ProtoReader.NoteObject(obj19, source);
					instance = obj19;
				}
				source.SkipField();
				break;
			}
			}
		}
		// An empty message never enters the loop, so a default object is created here, making the
		// return value non-null.
		if (instance == null)
		{
			DataModelPresentationItem obj20 = new DataModelPresentationItem();
			ProtoReader.NoteObject(obj20, source);
			instance = obj20;
		}
		return instance;
	}

	/// <summary>
	/// Writes an animation's name, keyframe range and shape IDs as fields 1 to 4; an object of any
	/// derived type is rejected by ThrowUnexpectedSubtype before anything is written.
	/// </summary>
	private static void Write(DataModelAnimation instance, ProtoWriter dest)
	{
		if ((object)((object)instance).GetType() != typeof(DataModelAnimation))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelAnimation), ((object)instance).GetType());
		}
		string text = instance.name;
		if (text != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			ProtoWriter.WriteString(text, dest);
		}
		int num = instance.keyframeStartIndex;
		// Zero is not written, so a reader merging into an existing animation keeps that
		// animation's previous index when the stored value was 0.
		if (num != 0)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
			ProtoWriter.WriteInt32(num, dest);
		}
		int num2 = instance.keyframeEndIndex;
		if (num2 != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteInt32(num2, dest);
		}
		List<int> list = instance.shapeIDs;
		// shapeIDs is the last field, so returning early on null skips nothing else.
		if (list == null)
		{
			return;
		}
		List<int>.Enumerator enumerator = list.GetEnumerator();
		try
		{
			// Each ID gets its own field-4 header and varint rather than one packed block; a list
			// of three IDs writes three headers.
			while (enumerator.MoveNext())
			{
				int current = enumerator.Current;
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
				ProtoWriter.WriteInt32(current, dest);
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
	}

	/// <summary>
	/// Reads an animation into instance or a new object; shape IDs are appended to the existing
	/// list, and absent scalar fields keep their current values.
	/// </summary>
	private static DataModelAnimation Read(DataModelAnimation instance, ProtoReader source)
	{
		int num;
		while ((num = source.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
			{
				if (instance == null)
				{
					DataModelAnimation obj = new DataModelAnimation();
					ProtoReader.NoteObject(obj, source);
					instance = obj;
				}
				DataModelAnimation obj2 = instance;
				string text = source.ReadString();
				if (text != null)
				{
					obj2.name = text;
				}
				break;
			}
			case 2:
			{
				if (instance == null)
				{
					DataModelAnimation obj3 = new DataModelAnimation();
					ProtoReader.NoteObject(obj3, source);
					instance = obj3;
				}
				instance.keyframeStartIndex = source.ReadInt32();
				break;
			}
			case 3:
			{
				if (instance == null)
				{
					DataModelAnimation obj4 = new DataModelAnimation();
					ProtoReader.NoteObject(obj4, source);
					instance = obj4;
				}
				instance.keyframeEndIndex = source.ReadInt32();
				break;
			}
			case 4:
			{
				if (instance == null)
				{
					DataModelAnimation obj5 = new DataModelAnimation();
					ProtoReader.NoteObject(obj5, source);
					instance = obj5;
				}
				DataModelAnimation obj6 = instance;
				List<int> shapeIDs = obj6.shapeIDs;
				object obj7 = shapeIDs;
				if (shapeIDs == null)
				{
					shapeIDs = new List<int>();
				}
				// Both encodings of the repeated int field are accepted: separate varint entries,
				// each with its own header, or one length-delimited packed block.
				if (source.WireType != WireType.String)
				{
					int fieldNumber = source.FieldNumber;
					do
					{
						shapeIDs.Add(source.ReadInt32());
					}
					while (source.TryReadFieldHeader(fieldNumber));
				}
				else
				{
					SubItemToken token = ProtoReader.StartSubItem(source);
					// HasSubValue returns false at the end of the packed block, so every varint
					// inside it is added before EndSubItem.
					while (ProtoReader.HasSubValue(WireType.Variant, source))
					{
						shapeIDs.Add(source.ReadInt32());
					}
					ProtoReader.EndSubItem(token, source);
				}
				// Assigned back only when a new list was created; otherwise the IDs were added to
				// the instance's own list in place.
				List<int> shapeIDs2 = ((obj7 != shapeIDs) ? shapeIDs : null);
				if (shapeIDs2 != null)
				{
					obj6.shapeIDs = shapeIDs2;
				}
				break;
			}
			default:
			{
				if (instance == null)
				{
					DataModelAnimation obj8 = new DataModelAnimation();
					ProtoReader.NoteObject(obj8, source);
					instance = obj8;
				}
				source.SkipField();
				break;
			}
			}
		}
		if (instance == null)
		{
			DataModelAnimation obj9 = new DataModelAnimation();
			ProtoReader.NoteObject(obj9, source);
			instance = obj9;
		}
		return instance;
	}

	/// <summary>
	/// Writes x, y and z as fields 1 to 3, leaving out zero components; (5, 0, -2) writes only
	/// fields 1 and 3, and (0, 0, 0) writes nothing, leaving an empty sub-message when nested.
	/// </summary>
	private static void Write(DataModelIntVector3 instance, ProtoWriter dest)
	{
		if ((object)((object)instance).GetType() != typeof(DataModelIntVector3))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelIntVector3), ((object)instance).GetType());
		}
		int num = instance.x;
		if (num != 0)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			// Written as a standard protobuf int32 varint, so a negative component such as -2
			// takes ten bytes.
			ProtoWriter.WriteInt32(num, dest);
		}
		int num2 = instance.y;
		if (num2 != 0)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
			ProtoWriter.WriteInt32(num2, dest);
		}
		int num3 = instance.z;
		if (num3 != 0)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteInt32(num3, dest);
		}
	}

	/// <summary>
	/// Reads a vector; a component missing from the stream keeps its existing value when merging,
	/// or stays 0 on a new object.
	/// </summary>
	private static DataModelIntVector3 Read(DataModelIntVector3 instance, ProtoReader source)
	{
		int num;
		while ((num = source.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				if (instance == null)
				{
					DataModelIntVector3 obj = new DataModelIntVector3();
					ProtoReader.NoteObject(obj, source);
					instance = obj;
				}
				instance.x = source.ReadInt32();
				break;
			case 2:
				if (instance == null)
				{
					DataModelIntVector3 obj2 = new DataModelIntVector3();
					ProtoReader.NoteObject(obj2, source);
					instance = obj2;
				}
				instance.y = source.ReadInt32();
				break;
			case 3:
				if (instance == null)
				{
					DataModelIntVector3 obj3 = new DataModelIntVector3();
					ProtoReader.NoteObject(obj3, source);
					instance = obj3;
				}
				instance.z = source.ReadInt32();
				break;
			default:
			{
				if (instance == null)
				{
					DataModelIntVector3 obj4 = new DataModelIntVector3();
					ProtoReader.NoteObject(obj4, source);
					instance = obj4;
				}
				source.SkipField();
				break;
			}
			}
		}
		if (instance == null)
		{
			DataModelIntVector3 obj5 = new DataModelIntVector3();
			ProtoReader.NoteObject(obj5, source);
			instance = obj5;
		}
		return instance;
	}

	/// <summary>
	/// Writes the two corners a and b as nested sub-messages in fields 1 and 2; a null corner is
	/// left out entirely.
	/// </summary>
	private static void Write(DataModelIntAABB instance, ProtoWriter dest)
	{
		if ((object)((object)instance).GetType() != typeof(DataModelIntAABB))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelIntAABB), ((object)instance).GetType());
		}
		DataModelIntVector3 dataModelIntVector = instance.a;
		if (dataModelIntVector != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			// StartSubItem reserves the length prefix that EndSubItem fills in after the nested
			// Write has run.
			SubItemToken token = ProtoWriter.StartSubItem(dataModelIntVector, dest);
			Write(dataModelIntVector, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		DataModelIntVector3 dataModelIntVector2 = instance.b;
		if (dataModelIntVector2 != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
			SubItemToken token2 = ProtoWriter.StartSubItem(dataModelIntVector2, dest);
			Write(dataModelIntVector2, dest);
			ProtoWriter.EndSubItem(token2, dest);
		}
	}

	/// <summary>
	/// Reads the two corners, merging each into the existing corner object, so a corner field sent
	/// twice merges the second into the first.
	/// </summary>
	private static DataModelIntAABB Read(DataModelIntAABB instance, ProtoReader source)
	{
		int num;
		while ((num = source.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
			{
				if (instance == null)
				{
					DataModelIntAABB obj = new DataModelIntAABB();
					ProtoReader.NoteObject(obj, source);
					instance = obj;
				}
				DataModelIntAABB obj2 = instance;
				DataModelIntVector3 a = instance.a;
				SubItemToken token = ProtoReader.StartSubItem(source);
				DataModelIntVector3 dataModelIntVector = Read(a, source);
				ProtoReader.EndSubItem(token, source);
				if (dataModelIntVector != null)
				{
					obj2.a = dataModelIntVector;
				}
				break;
			}
			case 2:
			{
				if (instance == null)
				{
					DataModelIntAABB obj3 = new DataModelIntAABB();
					ProtoReader.NoteObject(obj3, source);
					instance = obj3;
				}
				DataModelIntAABB obj4 = instance;
				DataModelIntVector3 b = instance.b;
				SubItemToken token2 = ProtoReader.StartSubItem(source);
				DataModelIntVector3 dataModelIntVector2 = Read(b, source);
				ProtoReader.EndSubItem(token2, source);
				if (dataModelIntVector2 != null)
				{
					obj4.b = dataModelIntVector2;
				}
				break;
			}
			default:
			{
				if (instance == null)
				{
					DataModelIntAABB obj5 = new DataModelIntAABB();
					ProtoReader.NoteObject(obj5, source);
					instance = obj5;
				}
				source.SkipField();
				break;
			}
			}
		}
		if (instance == null)
		{
			DataModelIntAABB obj6 = new DataModelIntAABB();
			ProtoReader.NoteObject(obj6, source);
			instance = obj6;
		}
		return instance;
	}

	/// <summary>
	/// Writes the voxel's single data byte as field 1 only when nonzero, so a zero voxel becomes an
	/// empty sub-message.
	/// </summary>
	private static void Write(DataModelVoxel instance, ProtoWriter dest)
	{
		if ((object)((object)instance).GetType() != typeof(DataModelVoxel))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelVoxel), ((object)instance).GetType());
		}
		byte b = instance.data;
		if (b != 0)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteByte(b, dest);
		}
	}

	/// <summary>
	/// Reads one voxel; with no fields present the result is a new voxel left at its default data.
	/// </summary>
	private static DataModelVoxel Read(DataModelVoxel instance, ProtoReader source)
	{
		int num;
		while ((num = source.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				if (instance == null)
				{
					DataModelVoxel obj = new DataModelVoxel();
					ProtoReader.NoteObject(obj, source);
					instance = obj;
				}
				instance.data = source.ReadByte();
				break;
			default:
			{
				if (instance == null)
				{
					DataModelVoxel obj2 = new DataModelVoxel();
					ProtoReader.NoteObject(obj2, source);
					instance = obj2;
				}
				source.SkipField();
				break;
			}
			}
		}
		if (instance == null)
		{
			DataModelVoxel obj3 = new DataModelVoxel();
			ProtoReader.NoteObject(obj3, source);
			instance = obj3;
		}
		return instance;
	}

	/// <summary>
	/// Writes a blocker edit box as fields 1 to 7: two AABBs, three object arrays written one
	/// element at a time, and two raw byte blobs.
	/// </summary>
	private static void Write(DataModelBlockerEditedBox instance, ProtoWriter dest)
	{
		if ((object)((object)instance).GetType() != typeof(DataModelBlockerEditedBox))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelBlockerEditedBox), ((object)instance).GetType());
		}
		DataModelIntAABB dataModelIntAABB = instance.source;
		if (dataModelIntAABB != null)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(dataModelIntAABB, dest);
			Write(dataModelIntAABB, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		DataModelIntAABB dataModelIntAABB2 = instance.selection;
		if (dataModelIntAABB2 != null)
		{
			ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
			SubItemToken token2 = ProtoWriter.StartSubItem(dataModelIntAABB2, dest);
			Write(dataModelIntAABB2, dest);
			ProtoWriter.EndSubItem(token2, dest);
		}
		DataModelVoxel[] array = instance.voxelData;
		if (array != null)
		{
			DataModelVoxel[] array2 = array;
			// Null elements are skipped, so reading back gives a shorter array with later items
			// shifted; [v0, null, v2] comes back as two voxels. A non-null voxel holding 0 still
			// writes a header and an empty sub-item, so it keeps its slot.
			foreach (DataModelVoxel dataModelVoxel in array2)
			{
				if (dataModelVoxel != null)
				{
					ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
					SubItemToken token3 = ProtoWriter.StartSubItem(dataModelVoxel, dest);
					Write(dataModelVoxel, dest);
					ProtoWriter.EndSubItem(token3, dest);
				}
			}
		}
		DataModelIntVector3[] array3 = instance.selectedPoints;
		if (array3 != null)
		{
			DataModelIntVector3[] array4 = array3;
			foreach (DataModelIntVector3 dataModelIntVector in array4)
			{
				if (dataModelIntVector != null)
				{
					ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
					SubItemToken token4 = ProtoWriter.StartSubItem(dataModelIntVector, dest);
					Write(dataModelIntVector, dest);
					ProtoWriter.EndSubItem(token4, dest);
				}
			}
		}
		SerializableColor[] array5 = instance.paletteColours;
		if (array5 != null)
		{
			SerializableColor[] array6 = array5;
			foreach (SerializableColor serializableColor in array6)
			{
				if (serializableColor != null)
				{
					ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
					SubItemToken token5 = ProtoWriter.StartSubItem(serializableColor, dest);
					Write(serializableColor, dest);
					ProtoWriter.EndSubItem(token5, dest);
				}
			}
		}
		byte[] array7 = instance.paletteMetallic;
		// A byte array is written as one length-delimited blob; an empty but non-null array still
		// writes its header with length 0.
		if (array7 != null)
		{
			ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
			ProtoWriter.WriteBytes(array7, dest);
		}
		byte[] array8 = instance.paletteSmoothness;
		if (array8 != null)
		{
			ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
			ProtoWriter.WriteBytes(array8, dest);
		}
	}

	/// <summary>
	/// Reads an edit box, merging the AABBs into the existing ones, appending to the arrays and
	/// appending the byte blobs.
	/// </summary>
	private static DataModelBlockerEditedBox Read(DataModelBlockerEditedBox instance, ProtoReader source)
	{
		int num;
		while ((num = source.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj, source);
					instance = obj;
				}
				DataModelBlockerEditedBox obj2 = instance;
				// The existing source box is passed in so that its corners are merged rather than
				// replaced.
				DataModelIntAABB dataModelIntAABB = instance.source;
				SubItemToken token = ProtoReader.StartSubItem(source);
				DataModelIntAABB dataModelIntAABB2 = Read(dataModelIntAABB, source);
				ProtoReader.EndSubItem(token, source);
				if (dataModelIntAABB2 != null)
				{
					obj2.source = dataModelIntAABB2;
				}
				break;
			}
			case 2:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj3 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj3, source);
					instance = obj3;
				}
				DataModelBlockerEditedBox obj4 = instance;
				DataModelIntAABB dataModelIntAABB3 = instance.selection;
				SubItemToken token2 = ProtoReader.StartSubItem(source);
				DataModelIntAABB dataModelIntAABB4 = Read(dataModelIntAABB3, source);
				ProtoReader.EndSubItem(token2, source);
				if (dataModelIntAABB4 != null)
				{
					obj4.selection = dataModelIntAABB4;
				}
				break;
			}
			case 3:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj5 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj5, source);
					instance = obj5;
				}
				DataModelBlockerEditedBox obj6 = instance;
				DataModelVoxel[] voxelData = obj6.voxelData;
				// The run of field-3 entries is collected in a list first, because arrays cannot
				// grow; the array is rebuilt once after the run.
				List<DataModelVoxel> list = new List<DataModelVoxel>();
				int fieldNumber = source.FieldNumber;
				do
				{
					List<DataModelVoxel> obj7 = list;
					SubItemToken token3 = ProtoReader.StartSubItem(source);
					DataModelVoxel item = Read((DataModelVoxel)null, source);
					ProtoReader.EndSubItem(token3, source);
					obj7.Add(item);
				}
				while (source.TryReadFieldHeader(fieldNumber));
				DataModelVoxel[] value = voxelData;
				int num2;
				// A null existing array counts as length 0, so the result holds only the newly
				// read voxels.
				if (voxelData == null)
				{
					num2 = 0;
				}
				else
				{
					DataModelVoxel[] array = value;
					num2 = array.Length;
				}
				// fieldNumber is reused here to hold the old array length, which becomes the
				// offset for the new items.
				fieldNumber = num2;
				// Example: with 2 existing voxels and 3 read, a 5-element array is made; the old
				// ones fill slots 0 and 1 and the new ones slots 2 to 4.
				DataModelVoxel[] array2 = new DataModelVoxel[num2 + list.Count];
				if (fieldNumber != 0)
				{
					voxelData.CopyTo(array2, 0);
				}
				list.CopyTo(array2, fieldNumber);
				DataModelVoxel[] value2 = array2;
				if (array2 != null)
				{
					obj6.voxelData = value2;
				}
				break;
			}
			case 4:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj8 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj8, source);
					instance = obj8;
				}
				DataModelBlockerEditedBox obj9 = instance;
				DataModelIntVector3[] selectedPoints = obj9.selectedPoints;
				// Selected points use the same collect-then-concatenate steps as voxels, appending
				// to any existing array.
				List<DataModelIntVector3> list2 = new List<DataModelIntVector3>();
				int fieldNumber2 = source.FieldNumber;
				do
				{
					List<DataModelIntVector3> obj10 = list2;
					SubItemToken token4 = ProtoReader.StartSubItem(source);
					DataModelIntVector3 item2 = Read((DataModelIntVector3)null, source);
					ProtoReader.EndSubItem(token4, source);
					obj10.Add(item2);
				}
				while (source.TryReadFieldHeader(fieldNumber2));
				DataModelIntVector3[] value4 = selectedPoints;
				int num3;
				if (selectedPoints == null)
				{
					num3 = 0;
				}
				else
				{
					DataModelIntVector3[] array3 = value4;
					num3 = array3.Length;
				}
				fieldNumber2 = num3;
				// The new array is sized as the old length plus the count just read; with no old
				// array only the new points are kept.
				DataModelIntVector3[] array4 = new DataModelIntVector3[num3 + list2.Count];
				if (fieldNumber2 != 0)
				{
					selectedPoints.CopyTo(array4, 0);
				}
				list2.CopyTo(array4, fieldNumber2);
				DataModelIntVector3[] value5 = array4;
				if (array4 != null)
				{
					obj9.selectedPoints = value5;
				}
				break;
			}
			case 5:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj11 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj11, source);
					instance = obj11;
				}
				DataModelBlockerEditedBox obj12 = instance;
				SerializableColor[] paletteColours = obj12.paletteColours;
				// Palette colours are appended the same way, each element read as a fresh
				// SerializableColor sub-item.
				List<SerializableColor> list3 = new List<SerializableColor>();
				int fieldNumber3 = source.FieldNumber;
				do
				{
					List<SerializableColor> obj13 = list3;
					SubItemToken token5 = ProtoReader.StartSubItem(source);
					SerializableColor item3 = Read((SerializableColor)null, source);
					ProtoReader.EndSubItem(token5, source);
					obj13.Add(item3);
				}
				while (source.TryReadFieldHeader(fieldNumber3));
				SerializableColor[] value7 = paletteColours;
				int num4;
				if (paletteColours == null)
				{
					num4 = 0;
				}
				else
				{
					SerializableColor[] array5 = value7;
					num4 = array5.Length;
				}
				fieldNumber3 = num4;
				// As above, old colours come first and newly read ones follow from the old length
				// onward.
				SerializableColor[] array6 = new SerializableColor[num4 + list3.Count];
				if (fieldNumber3 != 0)
				{
					paletteColours.CopyTo(array6, 0);
				}
				list3.CopyTo(array6, fieldNumber3);
				SerializableColor[] value8 = array6;
				if (array6 != null)
				{
					obj12.paletteColours = value8;
				}
				break;
			}
			case 6:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj14 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj14, source);
					instance = obj14;
				}
				DataModelBlockerEditedBox obj15 = instance;
				// AppendBytes adds the blob to any existing paletteMetallic bytes, so a field sent
				// twice gives the two blobs joined together.
				byte[] array7 = ProtoReader.AppendBytes(instance.paletteMetallic, source);
				if (array7 != null)
				{
					obj15.paletteMetallic = array7;
				}
				break;
			}
			case 7:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj16 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj16, source);
					instance = obj16;
				}
				DataModelBlockerEditedBox obj17 = instance;
				// Smoothness bytes are appended to the existing array just as the metallic bytes
				// are.
				byte[] array8 = ProtoReader.AppendBytes(instance.paletteSmoothness, source);
				if (array8 != null)
				{
					obj17.paletteSmoothness = array8;
				}
				break;
			}
			default:
			{
				if (instance == null)
				{
					DataModelBlockerEditedBox obj18 = new DataModelBlockerEditedBox();
					ProtoReader.NoteObject(obj18, source);
					instance = obj18;
				}
				source.SkipField();
				break;
			}
			}
		}
		if (instance == null)
		{
			DataModelBlockerEditedBox obj19 = new DataModelBlockerEditedBox();
			ProtoReader.NoteObject(obj19, source);
			instance = obj19;
		}
		return instance;
	}

	/// <summary>
	/// Writes the undo history as repeated field 1, one edit-box sub-item per step in list order; a
	/// null list writes nothing.
	/// </summary>
	private static void Write(DataModelBlockerUndoData instance, ProtoWriter dest)
	{
		if ((object)((object)instance).GetType() != typeof(DataModelBlockerUndoData))
		{
			TypeModel.ThrowUnexpectedSubtype(typeof(DataModelBlockerUndoData), ((object)instance).GetType());
		}
		List<DataModelBlockerEditedBox> list = instance.steps;
		if (list == null)
		{
			return;
		}
		List<DataModelBlockerEditedBox>.Enumerator enumerator = list.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				DataModelBlockerEditedBox current = enumerator.Current;
				// Each step is written in full through the edit-box Write, so its nested AABBs,
				// arrays and byte blobs are all included.
				ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
				SubItemToken token = ProtoWriter.StartSubItem(current, dest);
				Write(current, dest);
				ProtoWriter.EndSubItem(token, dest);
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
	}
}
