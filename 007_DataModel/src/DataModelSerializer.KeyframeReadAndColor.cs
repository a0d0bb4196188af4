/*
 * Reads keyframes and reads and writes colors in the protobuf wire format, using protobuf-net's
 * ProtoReader and ProtoWriter on a TypeModel subclass. The keyframe reader loops over field
 * headers. It assigns scalar fields directly and reads nested colors and matrices through
 * overloaded Read methods, each wrapped in a sub-item. It also accepts a float list in either
 * packed or repeated form. Each reader merges into the instance passed in, or creates and
 * registers one on the first field. Each returns a non-null object even for empty input. The color
 * writer emits only non-zero channels, so reading depends on the merge behaviour to rebuild the
 * rest.
 */
using DataModel;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : TypeModel {
	/// <summary>
	/// Fields present in the stream overwrite members of a, and absent fields leave them untouched,
	/// so passing an existing keyframe performs a merge rather than a reset.
	/// </summary>
	static DataKeyframe Read(DataKeyframe a, ProtoReader b) { int fieldNumber;
		// ReadFieldHeader returns 0 at the end of the current message or sub-item, which is what
		// ends the loop.
		while ((fieldNumber = b.ReadFieldHeader()) > 0) {
			if (fieldNumber == 1) {
				// The instance is created lazily on whichever field arrives first and is
				// registered with the reader through NoteObject before any member is assigned;
				// each branch below repeats this guard.
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.time = b.ReadSingle(); continue;
			}
			if (fieldNumber == 2) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.positionX = b.ReadSingle(); continue;
			}
			if (fieldNumber == 3) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.positionY = b.ReadSingle(); continue;
			}
			if (fieldNumber == 4) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.rotation = b.ReadSingle(); continue;
			}
			if (fieldNumber == 5) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.scaleX = b.ReadSingle(); continue;
			}
			if (fieldNumber == 6) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.scaleY = b.ReadSingle(); continue;
			}
			if (fieldNumber == 7) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.shearX = b.ReadSingle(); continue;
			}
			if (fieldNumber == 8) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.shearY = b.ReadSingle(); continue;
			}
			if (fieldNumber == 9) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				// The existing color is handed to the color Read so that its channels are merged
				// rather than replaced. StartSubItem and EndSubItem bound the length-delimited
				// nested message and must stay paired. The color Read shown below never returns
				// null, so the member always ends up holding the returned instance.
				DataModel.SerializableColor obj = a.colorPrimary;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.colorPrimary = newObj;
				continue;
			}
			if (fieldNumber == 10) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				DataModel.SerializableColor obj = a.colorSecondary;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.colorSecondary = newObj;
				continue;
			}
			if (fieldNumber == 11) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				DataModel.SerializableColor obj = a.colorOutline;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.colorOutline = newObj;
				continue;
			}
			if (fieldNumber == 12) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				DataModel.SerializableColor obj = a.colorGradient;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.colorGradient = newObj;
				continue;
			}
			if (fieldNumber == 13) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				DataModel.SerializableColor obj = a.colorTexGradient;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.colorTexGradient = newObj;
				continue;
			}
			if (fieldNumber == 14) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.texScaleX = b.ReadSingle(); continue;
			}
			if (fieldNumber == 15) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.texScaleY = b.ReadSingle(); continue;
			}
			if (fieldNumber == 16) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.gradRamp = b.ReadSingle(); continue;
			}
			if (fieldNumber == 17) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.gradTexRamp = b.ReadSingle(); continue;
			}
			if (fieldNumber == 18) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.outlineWidth = b.ReadSingle(); continue;
			}
			if (fieldNumber == 19) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.texOffsetX = b.ReadSingle(); continue;
			}
			if (fieldNumber == 20) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.texOffsetY = b.ReadSingle(); continue;
			}
			if (fieldNumber == 21) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.positionZ = b.ReadSingle(); continue;
			}
			if (fieldNumber == 22) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.scaleZ = b.ReadSingle(); continue;
			}
			if (fieldNumber == 23) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				// y remembers the original list reference; an existing list is appended to in
				// place, and only a freshly created list needs to be stored back.
				var x = a.modifierParams;
				var y = x; if (x == null) x = new System.Collections.Generic.List<float>();
				// A length-delimited wire type means the packed encoding: every element is a
				// 4-byte float inside one sub-item, read until the sub-item is exhausted.
				if (b.WireType == WireType.String)
				{
					var tok = ProtoReader.StartSubItem(b);
					while (ProtoReader.HasSubValue(WireType.Fixed32, b)) x.Add(b.ReadSingle());
					ProtoReader.EndSubItem(tok, b);
				} else {
					// In the unpacked encoding each float carries its own header;
					// TryReadFieldHeader consumes the next header only when it has this same field
					// number, so a run of consecutive entries is read here. Entries that come
					// later in the stream return through the outer loop and append to the same
					// list.
					int fieldNumber2 = b.FieldNumber;
					do { x.Add(b.ReadSingle()); } while (b.TryReadFieldHeader(fieldNumber2));
				}
				// z is null when the list already existed, so the assignment below happens only
				// for a newly created list.
				var z = x; if (ReferenceEquals(x, y)) z = null;
				if (z != null) a.modifierParams = z;
				continue;
			}
			if (fieldNumber == 24) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.snapRotationX = b.ReadSingle(); continue;
			}
			if (fieldNumber == 25) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.snapRotationY = b.ReadSingle(); continue;
			}
			if (fieldNumber == 26) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.snapRotationZ = b.ReadSingle(); continue;
			}
			if (fieldNumber == 27) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.snapOffsetZ = b.ReadSingle(); continue;
			}
			if (fieldNumber == 28) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.metallic = b.ReadSingle(); continue;
			}
			if (fieldNumber == 29) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.smoothness = b.ReadSingle(); continue;
			}
			if (fieldNumber == 30) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.normalStrength = b.ReadSingle(); continue;
			}
			if (fieldNumber == 31) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				// Matrices follow the same sub-item and merge pattern as colors, through the
				// SerializableMatrix overload of Read.
				DataModel.SerializableMatrix obj = a.extraTransformMatrix;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.extraTransformMatrix = newObj;
				continue;
			}
			if (fieldNumber == 32) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				DataModel.SerializableMatrix obj = a.totalTransformMatrix;
				SubItemToken token = ProtoReader.StartSubItem(b);
				var newObj = Read(obj, b);
				ProtoReader.EndSubItem(token, b);
				if (newObj != null) a.totalTransformMatrix = newObj;
				continue;
			}
			if (fieldNumber == 33) {
				if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				// matcap is the only field in this message read as an Int32 instead of a float.
				a.matcap = b.ReadInt32(); continue;
			}
			// An unrecognised field number still forces the instance into existence before its
			// payload is skipped, so a message holding only unknown fields yields a new keyframe.
			if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
			b.SkipField();
		}
		// Reached with a still null only when the message had no fields at all; a default keyframe
		// is returned instead of null.
		if (a == null) { var tmp = new DataKeyframe(); ProtoReader.NoteObject(tmp, b); a = tmp; }
		return a;
	}
	static void Write(SerializableColor a, ProtoWriter b) {
		// Only the exact SerializableColor type is accepted; a subclass instance makes
		// ThrowUnexpectedSubtype throw. a must be non-null because GetType is called on it.
		if (a.GetType() != typeof(SerializableColor)) ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(SerializableColor), a.GetType());
		{
			byte val = a.r;
			// A zero channel is omitted from the output entirely. For example, (255, 0, 0, 255)
			// writes only fields 1 and 4. Read back into an existing color (10, 20, 30, 40), that
			// becomes (255, 20, 30, 255), because the omitted channels keep their old values.
			if (val != default(byte))
			{
				// Each channel is written as a varint, which the byte-typed ReadByte calls in the
				// color reader below consume.
				ProtoWriter.WriteFieldHeader( 1, WireType.Variant, b);
				ProtoWriter.WriteByte(val, b);
			} else {
			}
		}
		{
			byte val = a.g;
			if (val != default(byte))
			{
				ProtoWriter.WriteFieldHeader( 2, WireType.Variant, b);
				ProtoWriter.WriteByte(val, b);
			} else {
			}
		}
		{
			byte val = a.b;
			if (val != default(byte))
			{
				ProtoWriter.WriteFieldHeader( 3, WireType.Variant, b);
				ProtoWriter.WriteByte(val, b);
			} else {
			}
		}
		{
			byte val = a.a;
			if (val != default(byte))
			{
				ProtoWriter.WriteFieldHeader( 4, WireType.Variant, b);
				ProtoWriter.WriteByte(val, b);
			} else {
			}
		}
	}
	/// <summary>
	/// Mirrors the color writer: fields 1 to 4 map to r, g, b and a, and channels not present in
	/// the stream keep whatever value a already had.
	/// </summary>
	static SerializableColor Read(SerializableColor a, ProtoReader b) { int fieldNumber;
		while ((fieldNumber = b.ReadFieldHeader()) > 0) {
			if (fieldNumber == 1) {
				if (a == null) { var tmp = new SerializableColor(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.r = b.ReadByte(); continue;
			}
			if (fieldNumber == 2) {
				if (a == null) { var tmp = new SerializableColor(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.g = b.ReadByte(); continue;
			}
			if (fieldNumber == 3) {
				if (a == null) { var tmp = new SerializableColor(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.b = b.ReadByte(); continue;
			}
			if (fieldNumber == 4) {
				if (a == null) { var tmp = new SerializableColor(); ProtoReader.NoteObject(tmp, b); a = tmp; }
				a.a = b.ReadByte(); continue;
			}
			// Unknown fields are skipped after the instance has been ensured, matching the
			// keyframe reader.
			if (a == null) { var tmp = new SerializableColor(); ProtoReader.NoteObject(tmp, b); a = tmp; }
			b.SkipField();
		}
		// An empty sub-message, such as one from a color whose channels were all zero, still
		// produces a new color whose channels are whatever its constructor leaves.
		if (a == null) { var tmp = new SerializableColor(); ProtoReader.NoteObject(tmp, b); a = tmp; }
		return a;
	}
}
