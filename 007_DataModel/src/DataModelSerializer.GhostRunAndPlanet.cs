/*
 * Reads and writes blocker undo steps, ghost replay frames and runs, and procedural planet
 * settings with their ocean, population and star parts in protocol buffer wire format, as part of
 * a protobuf-net TypeModel. Each Write emits its fields in ascending field number and leaves out
 * any value equal to 0, 0f, false or null, so on reading, a missing field leaves the receiving
 * object's value untouched. Each Read loops over field headers until its message or sub-item ends,
 * skips unknown numbers, and creates the target object lazily, registering it with NoteObject.
 * Nested messages are wrapped in matching StartSubItem/EndSubItem pairs, and repeated fields
 * append to any collection the object already holds.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

using DataModel;
public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel {
	/// <summary>
	/// Fills a DataModelBlockerUndoData from the current message, merging into instanceValue when
	/// it is not null; field 1 is the repeated list of DataModelBlockerEditedBox steps and every
	/// other field is skipped.
	/// </summary>
	private static global::DataModel.DataModelBlockerUndoData Read(global::DataModel.DataModelBlockerUndoData instanceValue, global::ProtoBuf.ProtoReader source) {
		int num;
		// ReadFieldHeader returns 0 at the end of the message or of the enclosing sub-item, which
		// ends the loop.
		while ((num = source.ReadFieldHeader()) > 0) {
			switch (num) {
			default:
				// The object is made only once a field arrives, and NoteObject registers it with
				// the reader before any child is read, so the reader's object tracking can find
				// it.
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelBlockerUndoData();
					ProtoReader.NoteObject(instanceValue, source);
				}
				// Unknown fields are consumed whole, keeping the reader aligned on the next
				// header.
				source.SkipField();
				break;
			case 1:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelBlockerUndoData();
					ProtoReader.NoteObject(instanceValue, source);
				}
				// list2 keeps the original reference so that, after reading, the code can tell
				// whether a new list had to be made; an existing list is appended to, never
				// replaced.
				List<global::DataModel.DataModelBlockerEditedBox> list = instanceValue.steps;
				List<global::DataModel.DataModelBlockerEditedBox> list2 = list;
				if (list == null) {
					list = new List<global::DataModel.DataModelBlockerEditedBox>();
				}
				// TryReadFieldHeader consumes the next header only if it carries this same number,
				// so one pass reads a run of adjacent steps; a later, separate run re-enters this
				// case and appends to the same list.
				int field = source.FieldNumber;
				do {
					List<global::DataModel.DataModelBlockerEditedBox> list3 = list;
					SubItemToken token = ProtoReader.StartSubItem(source);
					// Each element is read with a null instance, so every step becomes a fresh
					// object rather than a merge into an earlier one.
					global::DataModel.DataModelBlockerEditedBox item = Read((global::DataModel.DataModelBlockerEditedBox)null, source);
					ProtoReader.EndSubItem(token, source);
					list3.Add(item);
				}
				while (source.TryReadFieldHeader(field));
				// Only a list created here needs storing; if the object already had one, the items
				// were added to it in place.
				List<global::DataModel.DataModelBlockerEditedBox> obj = list2 != list ? list : null;
				if (obj != null) {
					instanceValue.steps = obj;
				}
				break;
			}
		}
		// A message with no fields still yields a new, registered object instead of null.
		if (instanceValue == null) {
			instanceValue = (new global::DataModel.DataModelBlockerUndoData());
			ProtoReader.NoteObject(instanceValue, source);
		}
		return instanceValue;
	}
	/// <summary>
	/// Writes a DataModelGhostFrame: points and directions as nested messages 1 and 2, time as a
	/// Fixed32 float in field 3 and jump as a varint in field 4.
	/// </summary>
	private static void Write(global::DataModel.DataModelGhostFrame instanceValue, ProtoWriter dest) {
		// Only the exact type is accepted; a derived instance throws instead of being written with
		// this type's layout.
		if (((object)instanceValue).GetType() != typeof(global::DataModel.DataModelGhostFrame)) {
			TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelGhostFrame), ((object)instanceValue).GetType());
		}
		global::DataModel.SerializableVector3 points = instanceValue.points;
		// A null vector is left out entirely, and the reader then keeps whatever the frame already
		// holds.
		if (points != null) {
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			// StartSubItem opens a length-prefixed block and EndSubItem with the same token closes
			// it, so the nested Write must run between the two.
			SubItemToken token = ProtoWriter.StartSubItem(points, dest);
			Write(points, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.SerializableVector3 directions = instanceValue.directions;
		if (directions != null) {
			ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(directions, dest);
			Write(directions, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		float time = instanceValue.time;
		// Because -0f == 0f, a negative zero time is omitted as well and reads back as the
		// receiving frame's current value.
		if (time != 0f) {
			ProtoWriter.WriteFieldHeader(3, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(time, dest);
		}
		// false is the default and is never written.
		if (instanceValue.jump) {
			bool val = instanceValue.jump;
			ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(val, dest);
		}
	}
	/// <summary>
	/// Merges the fields of one ghost frame into instanceValue, or into a new frame when it is
	/// null; numbers match the Write above, and a scalar field that appears twice keeps the last
	/// value read.
	/// </summary>
	private static global::DataModel.DataModelGhostFrame Read(global::DataModel.DataModelGhostFrame instanceValue, ProtoReader source) {
		int num;
		while ((num = source.ReadFieldHeader()) > 0) {
			switch (num) {
			default:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostFrame();
					ProtoReader.NoteObject(instanceValue, source);
				}
				source.SkipField();
				break;
			case 1:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostFrame();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.DataModelGhostFrame obj2 = instanceValue;
				// The frame's current points vector is handed to its Read, so a second field 1
				// merges into that vector rather than replacing it; the result is stored only when
				// non-null.
				global::DataModel.SerializableVector3 points = instanceValue.points;
				SubItemToken token = ProtoReader.StartSubItem(source);
				global::DataModel.SerializableVector3 val = Read(points, source);
				ProtoReader.EndSubItem(token, source);
				if (val != null) {
					obj2.points = val;
				}
				break;
			}
			case 2:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostFrame();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.DataModelGhostFrame obj = instanceValue;
				// Same merge rule as points: existing directions are passed in and updated in
				// place.
				global::DataModel.SerializableVector3 directions = instanceValue.directions;
				SubItemToken token = ProtoReader.StartSubItem(source);
				global::DataModel.SerializableVector3 val = Read(directions, source);
				ProtoReader.EndSubItem(token, source);
				if (val != null) {
					obj.directions = val;
				}
				break;
			}
			case 3:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostFrame();
					ProtoReader.NoteObject(instanceValue, source);
				}
				// A Fixed32 single; a later field 3 in the same message overwrites this one.
				instanceValue.time = source.ReadSingle();
				break;
			case 4:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostFrame();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.jump = source.ReadBoolean();
				break;
			}
		}
		if (instanceValue == null) {
			instanceValue = (new global::DataModel.DataModelGhostFrame());
			ProtoReader.NoteObject(instanceValue, source);
		}
		return instanceValue;
	}
	/// <summary>
	/// Writes challengeId as field 1 and then every ghost frame, in list order, as its own
	/// length-prefixed field 2 entry.
	/// </summary>
	private static void Write(global::DataModel.DataModelGhostRun instanceValue, ProtoWriter dest) {
		if (((object)instanceValue).GetType() != typeof(global::DataModel.DataModelGhostRun)) {
			TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelGhostRun), ((object)instanceValue).GetType());
		}
		int challengeId = instanceValue.challengeId;
		if (challengeId != 0) {
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt32(challengeId, dest);
		}
		List<global::DataModel.DataModelGhostFrame> ghostFrames = instanceValue.ghostFrames;
		// A null list writes nothing further; an empty list also writes no field 2, so both read
		// back alike.
		if (ghostFrames == null) {
			return;
		}
		List<global::DataModel.DataModelGhostFrame> list = ghostFrames;
		// The finally block disposes the enumerator even if a nested frame Write throws.
		List<global::DataModel.DataModelGhostFrame>.Enumerator enumerator = list.GetEnumerator();
		try {
			while (enumerator.MoveNext()) {
				global::DataModel.DataModelGhostFrame current = enumerator.Current;
				// The list is written unpacked: each frame gets its own field 2 header.
				ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
				SubItemToken token = ProtoWriter.StartSubItem(current, dest);
				Write(current, dest);
				ProtoWriter.EndSubItem(token, dest);
			}
		} finally {
			((IDisposable)enumerator).Dispose();
		}
	}
	/// <summary>
	/// Reads a ghost run, setting challengeId from field 1 and appending each field 2 frame to
	/// ghostFrames.
	/// </summary>
	private static global::DataModel.DataModelGhostRun Read(global::DataModel.DataModelGhostRun instanceValue, ProtoReader source) {
		int num;
		while ((num = source.ReadFieldHeader()) > 0) {
			switch (num) {
			default:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostRun();
					ProtoReader.NoteObject(instanceValue, source);
				}
				source.SkipField();
				break;
			case 1:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostRun();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.challengeId = source.ReadInt32();
				break;
			case 2:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.DataModelGhostRun();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.DataModelGhostRun obj = instanceValue;
				// list2 remembers the run's original list so only a newly created one is assigned
				// back.
				List<global::DataModel.DataModelGhostFrame> list = obj.ghostFrames;
				List<global::DataModel.DataModelGhostFrame> list2 = list;
				if (list == null) {
					list = new List<global::DataModel.DataModelGhostFrame>();
				}
				int field = source.FieldNumber;
				do {
					List<global::DataModel.DataModelGhostFrame> list3 = list;
					SubItemToken token = ProtoReader.StartSubItem(source);
					// Frames are read with a null instance, so each one is a new
					// DataModelGhostFrame.
					global::DataModel.DataModelGhostFrame item = Read((global::DataModel.DataModelGhostFrame)null, source);
					ProtoReader.EndSubItem(token, source);
					list3.Add(item);
				}
				while (source.TryReadFieldHeader(field));
				// Example: if ghostFrames already held 3 frames and 2 more arrive, list2 == list,
				// nothing is assigned and the same list now holds 5.
				List<global::DataModel.DataModelGhostFrame> obj2 = list2 != list ? list : null;
				if (obj2 != null) {
					obj.ghostFrames = obj2;
				}
				break;
			}
			}
		}
		if (instanceValue == null) {
			instanceValue = (new global::DataModel.DataModelGhostRun());
			ProtoReader.NoteObject(instanceValue, source);
		}
		return instanceValue;
	}
	/// <summary>
	/// Writes a planet's settings as fields 1 to 16: integers and invert as varints, floats as
	/// Fixed32, strings as length-prefixed text, and ocean, population and stars as nested messages
	/// 4 to 6.
	/// </summary>
	private static void Write(global::DataModel.MEPlanet instanceValue, ProtoWriter dest) {
		if (((object)instanceValue).GetType() != typeof(global::DataModel.MEPlanet)) {
			TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.MEPlanet), ((object)instanceValue).GetType());
		}
		int radius = instanceValue.radius;
		if (radius != 0) {
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt32(radius, dest);
		}
		int seed = instanceValue.seed;
		if (seed != 0) {
			ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
			ProtoWriter.WriteInt32(seed, dest);
		}
		string layerDataName = instanceValue.layerDataName;
		// Null strings are omitted; an empty string is not null and is written as a zero-length
		// field.
		if (layerDataName != null) {
			ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
			ProtoWriter.WriteString(layerDataName, dest);
		}
		global::DataModel.MEPlanetOcean ocean = instanceValue.ocean;
		// Each nested part is written only when present, inside its own sub-item.
		if (ocean != null) {
			ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(ocean, dest);
			Write(ocean, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.MEPlanetPopulation population = instanceValue.population;
		if (population != null) {
			ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(population, dest);
			Write(population, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		global::DataModel.MEPlanetStars stars = instanceValue.stars;
		if (stars != null) {
			ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(stars, dest);
			Write(stars, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		int octaves = instanceValue.octaves;
		if (octaves != 0) {
			ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
			ProtoWriter.WriteInt32(octaves, dest);
		}
		float persistance = instanceValue.persistance;
		// Zero float settings, including negative zero, are not written.
		if (persistance != 0f) {
			ProtoWriter.WriteFieldHeader(8, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(persistance, dest);
		}
		float lacunarity = instanceValue.lacunarity;
		if (lacunarity != 0f) {
			ProtoWriter.WriteFieldHeader(9, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(lacunarity, dest);
		}
		float scale = instanceValue.scale;
		if (scale != 0f) {
			ProtoWriter.WriteFieldHeader(10, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(scale, dest);
		}
		float minHeight = instanceValue.minHeight;
		if (minHeight != 0f) {
			ProtoWriter.WriteFieldHeader(11, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(minHeight, dest);
		}
		float heightMulti = instanceValue.heightMulti;
		if (heightMulti != 0f) {
			ProtoWriter.WriteFieldHeader(12, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(heightMulti, dest);
		}
		// invert is written only when true.
		if (instanceValue.invert) {
			bool val = instanceValue.invert;
			ProtoWriter.WriteFieldHeader(13, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(val, dest);
		}
		float seaLevel = instanceValue.seaLevel;
		if (seaLevel != 0f) {
			ProtoWriter.WriteFieldHeader(14, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(seaLevel, dest);
		}
		string name = instanceValue.name;
		if (name != null) {
			ProtoWriter.WriteFieldHeader(15, WireType.String, dest);
			ProtoWriter.WriteString(name, dest);
		}
		int userId = instanceValue.userId;
		if (userId != 0) {
			ProtoWriter.WriteFieldHeader(16, WireType.Variant, dest);
			ProtoWriter.WriteInt32(userId, dest);
		}
	}
	/// <summary>
	/// Reads planet fields 1 to 16 in whatever order they arrive; fields absent from the data leave
	/// instanceValue's current values, so passing an existing planet merges into it.
	/// </summary>
	private static global::DataModel.MEPlanet Read(global::DataModel.MEPlanet instanceValue, ProtoReader source) {
		int num;
		while ((num = source.ReadFieldHeader()) > 0) {
			switch (num) {
			default:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				source.SkipField();
				break;
			case 1:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.radius = source.ReadInt32();
				break;
			case 2:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.seed = source.ReadInt32();
				break;
			case 3:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanet obj4 = instanceValue;
				// The string is stored only when the read returns non-null.
				string text = source.ReadString();
				if (text != null) {
					obj4.layerDataName = text;
				}
				break;
			}
			case 4:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanet obj3 = instanceValue;
				// The planet's current ocean is passed to its Read so repeated field 4 data merges
				// into it; population and stars below follow the same rule.
				global::DataModel.MEPlanetOcean ocean = instanceValue.ocean;
				SubItemToken token = ProtoReader.StartSubItem(source);
				global::DataModel.MEPlanetOcean val = Read(ocean, source);
				ProtoReader.EndSubItem(token, source);
				if (val != null) {
					obj3.ocean = val;
				}
				break;
			}
			case 5:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanet obj2 = instanceValue;
				global::DataModel.MEPlanetPopulation population = instanceValue.population;
				SubItemToken token = ProtoReader.StartSubItem(source);
				global::DataModel.MEPlanetPopulation val = Read(population, source);
				ProtoReader.EndSubItem(token, source);
				if (val != null) {
					obj2.population = val;
				}
				break;
			}
			case 6:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanet obj = instanceValue;
				global::DataModel.MEPlanetStars stars = instanceValue.stars;
				SubItemToken token = ProtoReader.StartSubItem(source);
				global::DataModel.MEPlanetStars val = Read(stars, source);
				ProtoReader.EndSubItem(token, source);
				if (val != null) {
					obj.stars = val;
				}
				break;
			}
			case 7:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.octaves = source.ReadInt32();
				break;
			case 8:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.persistance = source.ReadSingle();
				break;
			case 9:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.lacunarity = source.ReadSingle();
				break;
			case 10:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.scale = source.ReadSingle();
				break;
			case 11:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.minHeight = source.ReadSingle();
				break;
			case 12:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.heightMulti = source.ReadSingle();
				break;
			case 13:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.invert = source.ReadBoolean();
				break;
			case 14:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.seaLevel = source.ReadSingle();
				break;
			case 15:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanet obj = instanceValue;
				string text = source.ReadString();
				if (text != null) {
					obj.name = text;
				}
				break;
			}
			case 16:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanet();
					ProtoReader.NoteObject(instanceValue, source);
				}
				instanceValue.userId = source.ReadInt32();
				break;
			}
		}
		if (instanceValue == null) {
			instanceValue = (new global::DataModel.MEPlanet());
			ProtoReader.NoteObject(instanceValue, source);
		}
		return instanceValue;
	}
	/// <summary>
	/// Writes the ocean data name as field 1 and each non-null shader colour option as a separate
	/// field 2 sub-message.
	/// </summary>
	private static void Write(global::DataModel.MEPlanetOcean instanceValue, ProtoWriter dest) {
		if (((object)instanceValue).GetType() != typeof(global::DataModel.MEPlanetOcean)) {
			TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.MEPlanetOcean), ((object)instanceValue).GetType());
		}
		string oceanDataName = instanceValue.oceanDataName;
		if (oceanDataName != null) {
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			ProtoWriter.WriteString(oceanDataName, dest);
		}
		global::DataModel.ShaderColourOption[] oceanShaderColours = instanceValue.oceanShaderColours;
		// A null array ends the write, since no fields follow it.
		if (oceanShaderColours == null) {
			return;
		}
		global::DataModel.ShaderColourOption[] array = oceanShaderColours;
		foreach (global::DataModel.ShaderColourOption shaderColourOption in array) {
			// Null slots are skipped, so they do not survive a round trip and later entries move
			// down one index.
			if (shaderColourOption != null) {
				ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
				SubItemToken token = ProtoWriter.StartSubItem(shaderColourOption, dest);
				Write(shaderColourOption, dest);
				ProtoWriter.EndSubItem(token, dest);
			}
		}
	}
	/// <summary>
	/// Reads an ocean, setting oceanDataName from field 1 and appending field 2 options to the
	/// oceanShaderColours array.
	/// </summary>
	private static global::DataModel.MEPlanetOcean Read(global::DataModel.MEPlanetOcean instanceValue, ProtoReader source) {
		int num;
		while ((num = source.ReadFieldHeader()) > 0) {
			switch (num) {
			default:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanetOcean();
					ProtoReader.NoteObject(instanceValue, source);
				}
				source.SkipField();
				break;
			case 1:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanetOcean();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanetOcean obj = instanceValue;
				string text = source.ReadString();
				if (text != null) {
					obj.oceanDataName = text;
				}
				break;
			}
			case 2:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanetOcean();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanetOcean obj3 = instanceValue;
				global::DataModel.ShaderColourOption[] oceanShaderColours = obj3.oceanShaderColours;
				// New options are gathered in a fresh list first, because an array cannot grow and
				// the combined size is known only after the run ends.
				List<global::DataModel.ShaderColourOption> list = new List<global::DataModel.ShaderColourOption>();
				int field = source.FieldNumber;
				do {
					List<global::DataModel.ShaderColourOption> list3 = list;
					SubItemToken token = ProtoReader.StartSubItem(source);
					// Each option is read with a null instance, so it is always a new object.
					global::DataModel.ShaderColourOption shaderColourOption = Read((global::DataModel.ShaderColourOption)null, source);
					ProtoReader.EndSubItem(token, source);
					list3.Add(shaderColourOption);
				}
				while (source.TryReadFieldHeader(field));
				global::DataModel.ShaderColourOption[] array = oceanShaderColours;
				// num2 is the old array length, 0 when it is null. Example: 2 existing options
				// plus 3 read here give an array of 5, with the old ones at 0 and 1 and the new
				// ones at 2 to 4.
				int num2 = oceanShaderColours?.Length ?? 0;
				// field is reused to hold the offset where the new items start.
				field = num2;
				global::DataModel.ShaderColourOption[] array2 = new global::DataModel.ShaderColourOption[num2 + list.Count];
				// Copying is skipped when the old length is 0, which also keeps a null array from
				// being touched.
				if (field != 0) {
					oceanShaderColours.CopyTo(array2, 0);
				}
				list.CopyTo(array2, field);
				global::DataModel.ShaderColourOption[] obj2 = array2;
				// array2 was just allocated and is never null, so the combined array always
				// replaces the old one.
				if (obj2 != null) {
					obj3.oceanShaderColours = obj2;
				}
				break;
			}
			}
		}
		if (instanceValue == null) {
			instanceValue = (new global::DataModel.MEPlanetOcean());
			ProtoReader.NoteObject(instanceValue, source);
		}
		return instanceValue;
	}
	/// <summary>
	/// Writes the population data name as field 1 and each non-null placed population as a separate
	/// field 2 sub-message.
	/// </summary>
	private static void Write(global::DataModel.MEPlanetPopulation instanceValue, ProtoWriter dest) {
		if (((object)instanceValue).GetType() != typeof(global::DataModel.MEPlanetPopulation)) {
			TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.MEPlanetPopulation), ((object)instanceValue).GetType());
		}
		string populationDataName = instanceValue.populationDataName;
		if (populationDataName != null) {
			ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
			ProtoWriter.WriteString(populationDataName, dest);
		}
		global::DataModel.InPlacePopulation[] placedPopulations = instanceValue.placedPopulations;
		if (placedPopulations == null) {
			return;
		}
		global::DataModel.InPlacePopulation[] array = placedPopulations;
		foreach (global::DataModel.InPlacePopulation inPlacePopulation in array) {
			// Null entries are dropped, as with the ocean's colour options.
			if (inPlacePopulation != null) {
				ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
				SubItemToken token = ProtoWriter.StartSubItem(inPlacePopulation, dest);
				Write(inPlacePopulation, dest);
				ProtoWriter.EndSubItem(token, dest);
			}
		}
	}
	/// <summary>
	/// Reads a population, setting populationDataName from field 1 and appending field 2 entries to
	/// the placedPopulations array.
	/// </summary>
	private static global::DataModel.MEPlanetPopulation Read(global::DataModel.MEPlanetPopulation instanceValue, ProtoReader source) {
		int num;
		while ((num = source.ReadFieldHeader()) > 0) {
			switch (num) {
			default:
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanetPopulation();
					ProtoReader.NoteObject(instanceValue, source);
				}
				source.SkipField();
				break;
			case 1:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanetPopulation();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanetPopulation obj = instanceValue;
				string text = source.ReadString();
				if (text != null) {
					obj.populationDataName = text;
				}
				break;
			}
			case 2:
			{
				if (instanceValue == null) {
					instanceValue = new global::DataModel.MEPlanetPopulation();
					ProtoReader.NoteObject(instanceValue, source);
				}
				global::DataModel.MEPlanetPopulation obj3 = instanceValue;
				global::DataModel.InPlacePopulation[] placedPopulations = obj3.placedPopulations;
				// Items from one run of adjacent field 2 headers are buffered here before the
				// array is rebuilt.
				List<global::DataModel.InPlacePopulation> list = new List<global::DataModel.InPlacePopulation>();
				int field = source.FieldNumber;
				do {
					List<global::DataModel.InPlacePopulation> list3 = list;
					SubItemToken token = ProtoReader.StartSubItem(source);
					global::DataModel.InPlacePopulation inPlacePopulation = Read((global::DataModel.InPlacePopulation)null, source);
					ProtoReader.EndSubItem(token, source);
					list3.Add(inPlacePopulation);
				}
				while (source.TryReadFieldHeader(field));
				global::DataModel.InPlacePopulation[] array = placedPopulations;
				// Old length, or 0 for a null array; e.g. 1 existing entry and 4 new ones give a
				// 5-slot array with the new ones from index 1.
				int num2 = placedPopulations?.Length ?? 0;
				field = num2;
				global::DataModel.InPlacePopulation[] array2 = new global::DataModel.InPlacePopulation[num2 + list.Count];
				if (field != 0) {
					placedPopulations.CopyTo(array2, 0);
				}
				// New items go right after the old ones, keeping the order in which they were
				// read.
				list.CopyTo(array2, field);
				global::DataModel.InPlacePopulation[] obj2 = array2;
				if (obj2 != null) {
					obj3.placedPopulations = obj2;
				}
				break;
			}
			}
		}
		if (instanceValue == null) {
			instanceValue = (new global::DataModel.MEPlanetPopulation());
			ProtoReader.NoteObject(instanceValue, source);
		}
		return instanceValue;
	}
	/// <summary>
	/// Writes a star setup: starCount and starGradientIndex as varints, starSquash as a Fixed32
	/// float and the background colour as nested field 3, leaving out zero and null values.
	/// </summary>
	private static void Write(global::DataModel.MEPlanetStars instanceValue, ProtoWriter dest) {
		if (((object)instanceValue).GetType() != typeof(global::DataModel.MEPlanetStars)) {
			TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.MEPlanetStars), ((object)instanceValue).GetType());
		}
		int starCount = instanceValue.starCount;
		if (starCount != 0) {
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt32(starCount, dest);
		}
		float starSquash = instanceValue.starSquash;
		if (starSquash != 0f) {
			ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, dest);
			ProtoWriter.WriteSingle(starSquash, dest);
		}
		global::DataModel.SerializableColor backgroundColour = instanceValue.backgroundColour;
		// A null colour is omitted, so reading keeps the receiving object's colour.
		if (backgroundColour != null) {
			ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
			SubItemToken token = ProtoWriter.StartSubItem(backgroundColour, dest);
			Write(backgroundColour, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		int starGradientIndex = instanceValue.starGradientIndex;
		// A zero index is not written, so after reading, this field keeps whatever the receiving
		// object already holds.
		if (starGradientIndex != 0) {
			ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
			ProtoWriter.WriteInt32(starGradientIndex, dest);
		}
	}
}
