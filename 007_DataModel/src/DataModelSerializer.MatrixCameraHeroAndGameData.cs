/*
 * Converts a set of DataModel enums and classes to and from the protobuf wire format through
 * protobuf-net's ProtoWriter and ProtoReader, with one static Write and one static Read overload
 * per type; C# overload resolution on the static type of the value picks the right pair. Each
 * class writer first rejects subclasses, then emits its members as numbered fields, leaving out
 * nulls and zero numbers so they are absent on the wire. Each class reader loops over field
 * headers until the reader reports no more, creates the target instance the first time it is
 * needed, and registers it with the reader through NoteObject. Nested objects and list elements
 * are framed by a StartSubItem/EndSubItem token pair on both sides, and the nested call must sit
 * between the two. A class reader merges into the instance it is given rather than replacing it,
 * and returns a fresh default instance when no fields arrive.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;
using DataModel;
public sealed partial class DataModelSerializer : TypeModel {
    /// <summary>
    /// Reads a varint and maps it to UndoRedoType; the incoming value argument is ignored, so
    /// nothing is merged. Only raw numbers 0 through 36 are accepted and cast directly, so raw 7
    /// yields (UndoRedoType)7. Any other number, such as -1 or 37, reaches the default branch and
    /// makes the reader throw an enum exception instead of returning an undefined member.
    /// </summary>
    private static global::DataModel.UndoRedoType Read(global::DataModel.UndoRedoType value, ProtoBuf.ProtoReader reader){
        global::DataModel.UndoRedoType result=default(global::DataModel.UndoRedoType);int raw=reader.ReadInt32();switch (raw){
case 0:
result = ((global::DataModel.UndoRedoType)0);
break;
case 1:
result = ((global::DataModel.UndoRedoType)1);
break;
case 2:
result = ((global::DataModel.UndoRedoType)2);
break;
case 3:
result = ((global::DataModel.UndoRedoType)3);
break;
case 4:
result = ((global::DataModel.UndoRedoType)4);
break;
case 5:
result = ((global::DataModel.UndoRedoType)5);
break;
case 6:
result = ((global::DataModel.UndoRedoType)6);
break;
case 7:
result = ((global::DataModel.UndoRedoType)7);
break;
case 8:
result = ((global::DataModel.UndoRedoType)8);
break;
case 9:
result = ((global::DataModel.UndoRedoType)9);
break;
case 10:
result = ((global::DataModel.UndoRedoType)10);
break;
case 11:
result = ((global::DataModel.UndoRedoType)11);
break;
case 12:
result = ((global::DataModel.UndoRedoType)12);
break;
case 13:
result = ((global::DataModel.UndoRedoType)13);
break;
case 14:
result = ((global::DataModel.UndoRedoType)14);
break;
case 15:
result = ((global::DataModel.UndoRedoType)15);
break;
case 16:
result = ((global::DataModel.UndoRedoType)16);
break;
case 17:
result = ((global::DataModel.UndoRedoType)17);
break;
case 18:
result = ((global::DataModel.UndoRedoType)18);
break;
case 19:
result = ((global::DataModel.UndoRedoType)19);
break;
case 20:
result = ((global::DataModel.UndoRedoType)20);
break;
case 21:
result = ((global::DataModel.UndoRedoType)21);
break;
case 22:
result = ((global::DataModel.UndoRedoType)22);
break;
case 23:
result = ((global::DataModel.UndoRedoType)23);
break;
case 24:
result = ((global::DataModel.UndoRedoType)24);
break;
case 25:
result = ((global::DataModel.UndoRedoType)25);
break;
case 26:
result = ((global::DataModel.UndoRedoType)26);
break;
case 27:
result = ((global::DataModel.UndoRedoType)27);
break;
case 28:
result = ((global::DataModel.UndoRedoType)28);
break;
case 29:
result = ((global::DataModel.UndoRedoType)29);
break;
case 30:
result = ((global::DataModel.UndoRedoType)30);
break;
case 31:
result = ((global::DataModel.UndoRedoType)31);
break;
case 32:
result = ((global::DataModel.UndoRedoType)32);
break;
case 33:
result = ((global::DataModel.UndoRedoType)33);
break;
case 34:
result = ((global::DataModel.UndoRedoType)34);
break;
case 35:
result = ((global::DataModel.UndoRedoType)35);
break;
case 36:
result = ((global::DataModel.UndoRedoType)36);
break;
default:
reader.ThrowEnumException(typeof(global::DataModel.UndoRedoType), raw);break;}return result;}
    
    /// <summary>
    /// Writes its own field header, field 1 with Variant wire type, and then a wire number chosen
    /// by member name: INT gives 0, INT2 gives 1, INT3 gives 2, SINGLE gives 3, SINGLE2 gives 4,
    /// SINGLE3 gives 5.
    /// </summary>
    private static void Write(global::DataModel.PrecisionType value, ProtoBuf.ProtoWriter writer){ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);switch ((int)value){
case (int)(global::DataModel.PrecisionType.INT):
ProtoWriter.WriteInt32(0, writer);
break;
case (int)(global::DataModel.PrecisionType.INT2):
ProtoWriter.WriteInt32(1, writer);
break;
case (int)(global::DataModel.PrecisionType.INT3):
ProtoWriter.WriteInt32(2, writer);
break;
case (int)(global::DataModel.PrecisionType.SINGLE):
ProtoWriter.WriteInt32(3, writer);
break;
case (int)(global::DataModel.PrecisionType.SINGLE2):
ProtoWriter.WriteInt32(4, writer);
break;
case (int)(global::DataModel.PrecisionType.SINGLE3):
ProtoWriter.WriteInt32(5, writer);
break;
// A value that matches none of the six members, such as one cast from an arbitrary int, makes the
// writer throw rather than emit an unknown number.
default:
ProtoWriter.ThrowEnumException(writer, (System.Enum)((object)value));break;}}
    
    /// <summary>
    /// Accepts wire numbers 0 to 5 and casts them straight to PrecisionType, while Write chooses
    /// numbers by member, so a round trip returns the same member only while INT through SINGLE3
    /// have underlying values 0 to 5 in that order. Any other number throws, and the value argument
    /// is unused.
    /// </summary>
    private static global::DataModel.PrecisionType Read(global::DataModel.PrecisionType value, ProtoBuf.ProtoReader reader){
        global::DataModel.PrecisionType result=default(global::DataModel.PrecisionType);int raw=reader.ReadInt32();switch (raw){
case 0:
result = ((global::DataModel.PrecisionType)0);
break;
case 1:
result = ((global::DataModel.PrecisionType)1);
break;
case 2:
result = ((global::DataModel.PrecisionType)2);
break;
case 3:
result = ((global::DataModel.PrecisionType)3);
break;
case 4:
result = ((global::DataModel.PrecisionType)4);
break;
case 5:
result = ((global::DataModel.PrecisionType)5);
break;
default:
reader.ThrowEnumException(typeof(global::DataModel.PrecisionType), raw);break;}return result;}
    
    /// <summary>
    /// Writes the sixteen floats row by row as fields 1 to 16 (m00 is 1, m03 is 4, m10 is 5, m33 is
    /// 16), each as Fixed32 and only when not equal to 0.0F. An identity matrix therefore writes
    /// just fields 1, 6, 11 and 16. Negative zero compares equal to zero and is left out, while NaN
    /// is unequal and is written. The value must be non-null, because GetType is called on it
    /// first.
    /// </summary>
    private static void Write(global::DataModel.SerializableMatrix value, ProtoBuf.ProtoWriter writer){if (value.GetType() != typeof(global::DataModel.SerializableMatrix)){ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.SerializableMatrix), value.GetType());}{float val=value.m00;if (val != 0.0F){ProtoWriter.WriteFieldHeader(1, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m01;if (val != 0.0F){ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m02;if (val != 0.0F){ProtoWriter.WriteFieldHeader(3, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m03;if (val != 0.0F){ProtoWriter.WriteFieldHeader(4, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m10;if (val != 0.0F){ProtoWriter.WriteFieldHeader(5, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m11;if (val != 0.0F){ProtoWriter.WriteFieldHeader(6, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m12;if (val != 0.0F){ProtoWriter.WriteFieldHeader(7, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m13;if (val != 0.0F){ProtoWriter.WriteFieldHeader(8, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m20;if (val != 0.0F){ProtoWriter.WriteFieldHeader(9, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m21;if (val != 0.0F){ProtoWriter.WriteFieldHeader(10, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m22;if (val != 0.0F){ProtoWriter.WriteFieldHeader(11, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m23;if (val != 0.0F){ProtoWriter.WriteFieldHeader(12, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m30;if (val != 0.0F){ProtoWriter.WriteFieldHeader(13, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m31;if (val != 0.0F){ProtoWriter.WriteFieldHeader(14, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m32;if (val != 0.0F){ProtoWriter.WriteFieldHeader(15, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}{float val=value.m33;if (val != 0.0F){ProtoWriter.WriteFieldHeader(16, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}}
    
    /// <summary>
    /// ReadFieldHeader returning zero ends the loop at the end of the enclosing sub-item or stream.
    /// When an existing matrix is passed in, fields absent from the input keep their current values
    /// and a repeated field number overwrites, so the last occurrence wins.
    /// </summary>
    private static global::DataModel.SerializableMatrix Read(global::DataModel.SerializableMatrix value, ProtoBuf.ProtoReader reader){int field;while ((field = reader.ReadFieldHeader())>0){switch (field){
// Every case creates and registers the instance before use, so a matrix is built on the first
// field of any kind, known or not.
case 1:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m00 = reader.ReadSingle();
break;
case 2:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m01 = reader.ReadSingle();
break;
case 3:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m02 = reader.ReadSingle();
break;
case 4:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m03 = reader.ReadSingle();
break;
case 5:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m10 = reader.ReadSingle();
break;
case 6:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m11 = reader.ReadSingle();
break;
case 7:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m12 = reader.ReadSingle();
break;
case 8:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m13 = reader.ReadSingle();
break;
case 9:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m20 = reader.ReadSingle();
break;
case 10:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m21 = reader.ReadSingle();
break;
case 11:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m22 = reader.ReadSingle();
break;
case 12:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m23 = reader.ReadSingle();
break;
case 13:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m30 = reader.ReadSingle();
break;
case 14:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m31 = reader.ReadSingle();
break;
case 15:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m32 = reader.ReadSingle();
break;
case 16:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
value.m33 = reader.ReadSingle();
break;
// Unknown field numbers are skipped rather than rejected, which lets input with extra fields still
// load.
default:
if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}
// Input with no fields still returns a new default matrix, so callers never receive null from this
// method.
reader.SkipField();break;}}if (value == null){
global::DataModel.SerializableMatrix created = new global::DataModel.SerializableMatrix();
ProtoReader.NoteObject(created, reader);
value=created;}return value;}
    
    /// <summary>
    /// Position and rotation go out as length-delimited sub-messages in fields 1 and 2 through the
    /// SerializableVector3 writer, and a null vector leaves its field out. Fov is written as
    /// Fixed32 in field 3 only when it is not zero.
    /// </summary>
    private static void Write(global::DataModel.DataModelCamera value, ProtoBuf.ProtoWriter writer){if (value.GetType() != typeof(global::DataModel.DataModelCamera)){ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelCamera), value.GetType());}{global::DataModel.SerializableVector3 val=value.position;if (val != null){ProtoWriter.WriteFieldHeader(1, WireType.String, writer);SubItemToken token=ProtoWriter.StartSubItem(val, writer);Write(val, writer);ProtoWriter.EndSubItem(token, writer);}}{global::DataModel.SerializableVector3 val=value.rotation;if (val != null){ProtoWriter.WriteFieldHeader(2, WireType.String, writer);SubItemToken token=ProtoWriter.StartSubItem(val, writer);Write(val, writer);ProtoWriter.EndSubItem(token, writer);}}{float val=value.fov;if (val != 0.0F){ProtoWriter.WriteFieldHeader(3, WireType.Fixed32, writer);ProtoWriter.WriteSingle(val, writer);}}}
    
    private static global::DataModel.DataModelCamera Read(global::DataModel.DataModelCamera value, ProtoBuf.ProtoReader reader){int field;while ((field = reader.ReadFieldHeader())>0){switch (field){
// The current position is passed to the nested reader so the incoming vector merges into it, and
// the result is assigned only when it is non-null; rotation in case 2 is handled the same way.
case 1:
if (value == null){
global::DataModel.DataModelCamera created = new global::DataModel.DataModelCamera();
ProtoReader.NoteObject(created, reader);
value=created;}
{SubItemToken token=ProtoReader.StartSubItem(reader);global::DataModel.SerializableVector3 read=Read(value.position, reader);ProtoReader.EndSubItem(token, reader);if (read != null){value.position = read;}}
break;
case 2:
if (value == null){
global::DataModel.DataModelCamera created = new global::DataModel.DataModelCamera();
ProtoReader.NoteObject(created, reader);
value=created;}
{SubItemToken token=ProtoReader.StartSubItem(reader);global::DataModel.SerializableVector3 read=Read(value.rotation, reader);ProtoReader.EndSubItem(token, reader);if (read != null){value.rotation = read;}}
break;
case 3:
if (value == null){
global::DataModel.DataModelCamera created = new global::DataModel.DataModelCamera();
ProtoReader.NoteObject(created, reader);
value=created;}
// A later field 3 overwrites an earlier one, and an absent field 3 keeps the fov already on the
// instance.
value.fov = reader.ReadSingle();
break;
default:
if (value == null){
global::DataModel.DataModelCamera created = new global::DataModel.DataModelCamera();
ProtoReader.NoteObject(created, reader);
value=created;}
reader.SkipField();break;}}if (value == null){
global::DataModel.DataModelCamera created = new global::DataModel.DataModelCamera();
ProtoReader.NoteObject(created, reader);
value=created;}return value;}
    
    /// <summary>
    /// Each element of parts becomes its own field 1 sub-message, so the list is repeated and not
    /// packed; a null list and an empty list both write nothing. AnimationName is written whenever
    /// it is not null, including an empty string. AnimationFrame goes out as a varint only when it
    /// is not zero, and the two colors are nested messages in fields 4 and 5.
    /// </summary>
    private static void Write(global::DataModel.DataModelHero value, ProtoBuf.ProtoWriter writer){if (value.GetType() != typeof(global::DataModel.DataModelHero)){ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelHero), value.GetType());}{List<global::DataModel.DataHeroPartSetup> val=value.parts;if (val != null){
using (List<global::DataModel.DataHeroPartSetup>.Enumerator enumerator = val.GetEnumerator()){while (enumerator.MoveNext()){var item = enumerator.Current;ProtoWriter.WriteFieldHeader(1, WireType.String, writer);SubItemToken token=ProtoWriter.StartSubItem(item, writer);Write(item, writer);ProtoWriter.EndSubItem(token, writer);}}
}
}{string val=value.animationName;if (val != null){ProtoWriter.WriteFieldHeader(2, WireType.String, writer);ProtoWriter.WriteString(val, writer);}}{int val=value.animationFrame;if (val != 0){ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);ProtoWriter.WriteInt32(val, writer);}}{global::DataModel.SerializableColor val=value.skinColor;if (val != null){ProtoWriter.WriteFieldHeader(4, WireType.String, writer);SubItemToken token=ProtoWriter.StartSubItem(val, writer);Write(val, writer);ProtoWriter.EndSubItem(token, writer);}}{global::DataModel.SerializableColor val=value.hairColor;if (val != null){ProtoWriter.WriteFieldHeader(5, WireType.String, writer);SubItemToken token=ProtoWriter.StartSubItem(val, writer);Write(val, writer);ProtoWriter.EndSubItem(token, writer);}}}
    
    /// <summary>
    /// Reads fields 1 to 5 back into a hero, creating one on the first field when none is passed
    /// in, and skips any other field number.
    /// </summary>
    private static global::DataModel.DataModelHero Read(global::DataModel.DataModelHero value, ProtoBuf.ProtoReader reader){int field;while ((field = reader.ReadFieldHeader())>0){switch (field){
case 1:
if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}
{List<global::DataModel.DataHeroPartSetup> list=value.parts;List<global::DataModel.DataHeroPartSetup> original=list;if (list == null){list=new List<global::DataModel.DataHeroPartSetup>();}int fieldNumber=reader.FieldNumber;do {
// Each element is read into a new object, because null is passed, and then appended.
// TryReadFieldHeader keeps consuming consecutive field-1 headers in this one pass. Existing parts
// are kept: with parts holding 2 entries and 3 arriving, the list ends with 5. A new list is
// assigned only when parts was null, and a later non-adjacent field-1 run appends to that same
// list.
SubItemToken token=ProtoReader.StartSubItem(reader);global::DataModel.DataHeroPartSetup part=Read((global::DataModel.DataHeroPartSetup)null, reader);ProtoReader.EndSubItem(token, reader);list.Add(part);}while (reader.TryReadFieldHeader(fieldNumber));List<global::DataModel.DataHeroPartSetup> replacement = original == list ? null : list;if (replacement != null){value.parts=replacement;}}break;
// A null string from the reader leaves animationName unchanged, so only a string actually read
// replaces the current name.
case 2:
if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}
{string text = reader.ReadString();if (text != null){value.animationName = text;}}break;
case 3:
if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}
// A negative frame arrives as a long varint and still fits back into Int32 here.
value.animationFrame = reader.ReadInt32();
break;
// Skin color merges into the existing color object the same way the camera vectors do, and hair
// color in field 5 follows the same pattern.
case 4:
if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}
{SubItemToken token=ProtoReader.StartSubItem(reader);global::DataModel.SerializableColor read=Read(value.skinColor, reader);ProtoReader.EndSubItem(token, reader);if (read != null){value.skinColor = read;}}
break;
case 5:
if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}
{SubItemToken token=ProtoReader.StartSubItem(reader);global::DataModel.SerializableColor read=Read(value.hairColor, reader);ProtoReader.EndSubItem(token, reader);if (read != null){value.hairColor = read;}}
break;
default:
if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}
// Ensures an empty or unknown-only message still yields a new hero instead of null.
reader.SkipField();break;}}if (value == null){
global::DataModel.DataModelHero created = new global::DataModel.DataModelHero();
ProtoReader.NoteObject(created, reader);
value=created;}return value;}
    
    /// <summary>
    /// Items are the only member written, each as a separate field 1 sub-message; a null or empty
    /// list writes nothing, so an empty message comes back as a fresh instance.
    /// </summary>
    private static void Write(global::DataModel.DataModelGameData value, ProtoBuf.ProtoWriter writer){if (value.GetType() != typeof(global::DataModel.DataModelGameData)){ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelGameData), value.GetType());}{List<global::DataModel.Item> val=value.items;if (val != null){
using (List<global::DataModel.Item>.Enumerator enumerator = val.GetEnumerator()){while (enumerator.MoveNext()){var item = enumerator.Current;ProtoWriter.WriteFieldHeader(1, WireType.String, writer);SubItemToken token=ProtoWriter.StartSubItem(item, writer);Write(item, writer);ProtoWriter.EndSubItem(token, writer);}}
}
}}
    
    /// <summary>
    /// Reads repeated field 1 into items and skips every other field number, creating the instance
    /// on demand.
    /// </summary>
    private static global::DataModel.DataModelGameData Read(global::DataModel.DataModelGameData value, ProtoBuf.ProtoReader reader){int field;while ((field = reader.ReadFieldHeader())>0){switch (field){
case 1:
if (value == null){
global::DataModel.DataModelGameData created = new global::DataModel.DataModelGameData();
ProtoReader.NoteObject(created, reader);
value=created;}
{List<global::DataModel.Item> list=value.items;List<global::DataModel.Item> original=list;if (list == null){list=new List<global::DataModel.Item>();}int fieldNumber=reader.FieldNumber;do {
// As with hero parts, elements are appended to any list already present, and only a null items
// field receives the newly built list. Three consecutive field-1 entries read into an instance
// with items null produce a new list of three.
SubItemToken token=ProtoReader.StartSubItem(reader);global::DataModel.Item item=Read((global::DataModel.Item)null, reader);ProtoReader.EndSubItem(token, reader);list.Add(item);}while (reader.TryReadFieldHeader(fieldNumber));List<global::DataModel.Item> replacement = original == list ? null : list;if (replacement != null){value.items=replacement;}}break;
default:
if (value == null){
global::DataModel.DataModelGameData created = new global::DataModel.DataModelGameData();
ProtoReader.NoteObject(created, reader);
value=created;}
reader.SkipField();break;}}if (value == null){
global::DataModel.DataModelGameData created = new global::DataModel.DataModelGameData();
ProtoReader.NoteObject(created, reader);
value=created;}return value;}
    
    /// <summary>
    /// DesignUid and username are strings in fields 1 and 3 and are written unless null. UserId is
    /// a varint in field 2, omitted when zero, so a zero id and a missing id look the same on the
    /// wire. A negative id takes the ten-byte varint form.
    /// </summary>
    private static void Write(global::DataModel.DesignImportData value, ProtoBuf.ProtoWriter writer){if (value.GetType() != typeof(global::DataModel.DesignImportData)){ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DesignImportData), value.GetType());}{string val=value.designUid;if (val != null){ProtoWriter.WriteFieldHeader(1, WireType.String, writer);ProtoWriter.WriteString(val, writer);}}{int val=value.userId;if (val != 0){ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);ProtoWriter.WriteInt32(val, writer);}}{string val=value.username;if (val != null){ProtoWriter.WriteFieldHeader(3, WireType.String, writer);ProtoWriter.WriteString(val, writer);}}}
    
    /// <summary>
    /// Rebuilds the three members from fields 1 to 3; each string is assigned only when the reader
    /// returns a non-null value.
    /// </summary>
    private static global::DataModel.DesignImportData Read(global::DataModel.DesignImportData value, ProtoBuf.ProtoReader reader){int field;while ((field = reader.ReadFieldHeader())>0){switch (field){
case 1:
if (value == null){
global::DataModel.DesignImportData created = new global::DataModel.DesignImportData();
ProtoReader.NoteObject(created, reader);
value=created;}
{string text = reader.ReadString();if (text != null){value.designUid = text;}}break;
case 2:
if (value == null){
global::DataModel.DesignImportData created = new global::DataModel.DesignImportData();
ProtoReader.NoteObject(created, reader);
value=created;}
// An absent field 2 keeps the current userId, which is zero on a newly created instance.
value.userId = reader.ReadInt32();
break;
case 3:
if (value == null){
global::DataModel.DesignImportData created = new global::DataModel.DesignImportData();
ProtoReader.NoteObject(created, reader);
value=created;}
{string text = reader.ReadString();if (text != null){value.username = text;}}break;
default:
if (value == null){
global::DataModel.DesignImportData created = new global::DataModel.DesignImportData();
ProtoReader.NoteObject(created, reader);
value=created;}
// A message with no fields still returns a fresh DesignImportData, matching the other class
// readers.
reader.SkipField();break;}}if (value == null){
global::DataModel.DesignImportData created = new global::DataModel.DesignImportData();
ProtoReader.NoteObject(created, reader);
value=created;}return value;}
}
