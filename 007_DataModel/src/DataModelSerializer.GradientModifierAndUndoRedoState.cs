/*
 * Converts several data-model types to and from the protobuf wire format with hand-written
 * protobuf-net reader and writer calls, one static Read or Write overload per type, picked by the
 * compiler from the argument's static type. Writers emit a field header and then the value, and
 * wrap nested messages in StartSubItem/EndSubItem so each gets a length prefix. Readers loop over
 * field headers until the end of the current message or sub-item, merge into the instance they
 * were given, and create one only when a field actually needs it. Enums are written as fixed
 * integer codes, and any value outside the table throws instead of being written. Nested readers
 * rely on the caller having opened the sub-item first, so each call must stay between its
 * StartSubItem and EndSubItem.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using ProtoBuf.Serializers;
using DataModel;

public sealed partial class DataModelSerializer : TypeModel
{
    /// <summary>
    /// Reads a three-float vector message: fields 1, 2 and 3 go to x, y and z, and a field that is
    /// absent keeps the value already in the instance (or the constructor default). Passing a
    /// non-null value merges the incoming fields into that object rather than replacing it.
    /// </summary>
    private static DataModel.SerializableVector3 Read(DataModel.SerializableVector3 value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
        // loop; the same loop therefore serves both top-level and nested reads.
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    {
                        // The instance is created lazily on the first field and registered with
                        // NoteObject at once, so the reader can track it as soon as it exists.
                        if (value == null) { var TEMP = new DataModel.SerializableVector3(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.x = source.ReadSingle();
                        continue;
                    }
                case 2:
                    {
                        if (value == null) { var TEMP = new DataModel.SerializableVector3(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.y = source.ReadSingle();
                        continue;
                    }
                case 3:
                    {
                        if (value == null) { var TEMP = new DataModel.SerializableVector3(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.z = source.ReadSingle();
                        continue;
                    }
                // Unknown field numbers still force creation of the instance, and SkipField
                // discards their payload, so data holding newer fields still loads.
                default:
                    {
                        if (value == null) { var TEMP = new DataModel.SerializableVector3(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        source.SkipField();
                        continue;
                    }
            }
        }
        // An empty message (no fields at all) still yields a fresh instance here, so this method
        // never returns null.
        if (value == null) { var TEMP = new DataModel.SerializableVector3(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
        return value;
    }

    /// <summary>
    /// Writes the gradient kind as field 1 with a varint code: Unknown→0, Linear→1, Stepped→2.
    /// These codes are the stored format, so reordering or renumbering them would change the
    /// meaning of saved data.
    /// </summary>
    private static void Write(DataModel.GradientType obj, ProtoBuf.ProtoWriter dest)
    {
        // The header is written before the value is checked, so an unmapped value throws only
        // after the header is already in the output.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        if (obj == DataModel.GradientType.Unknown)
        {
            ProtoWriter.WriteInt32(0, dest);
            return;
        }
        if (obj == DataModel.GradientType.Linear)
        {
            ProtoWriter.WriteInt32(1, dest);
            return;
        }
        if (obj == DataModel.GradientType.Stepped)
        {
            ProtoWriter.WriteInt32(2, dest);
            return;
        }
        // Reached only for a value that matches none of the three members, such as an integer cast
        // to the enum type.
        ProtoWriter.ThrowEnumException(dest, obj);
    }

    /// <summary>
    /// Reads only the varint payload. The field header must already have been consumed by the
    /// caller, unlike Write, which emits header 1 itself. The incoming value parameter is ignored.
    /// </summary>
    private static DataModel.GradientType Read(DataModel.GradientType value, ProtoBuf.ProtoReader source)
    {
        DataModel.GradientType TEMP;
        // The code table mirrors the writer exactly; for example 2 read here becomes Stepped,
        // which Write turns back into 2.
        var tmp = source.ReadInt32();
        switch (tmp)
        {
            case 0:
                TEMP = DataModel.GradientType.Unknown;
                break;
            case 1:
                TEMP = DataModel.GradientType.Linear;
                break;
            case 2:
                TEMP = DataModel.GradientType.Stepped;
                break;
            default:
                // ThrowEnumException reports the unmapped code; the following default assignment
                // exists only because the compiler cannot see that the call never returns, and it
                // keeps TEMP definitely assigned.
                source.ThrowEnumException(typeof(DataModel.GradientType), tmp);
                TEMP = default(DataModel.GradientType);
                break;
        }
        return TEMP;
    }

    /// <summary>
    /// Orientation has just two codes, Unknown→0 and Horizontal→1, written as field 1; any other
    /// value throws rather than being stored.
    /// </summary>
    private static void Write(DataModel.GradientOrientation obj, ProtoBuf.ProtoWriter dest)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        if (obj == DataModel.GradientOrientation.Unknown)
        {
            ProtoWriter.WriteInt32(0, dest);
            return;
        }
        if (obj == DataModel.GradientOrientation.Horizontal)
        {
            ProtoWriter.WriteInt32(1, dest);
            return;
        }
        // Same rule as the other enum writers: an unlisted value throws after the header has been
        // written.
        ProtoWriter.ThrowEnumException(dest, obj);
    }

    /// <summary>
    /// Any code other than 0 or 1 throws, so data carrying a newer orientation code cannot be read
    /// by this table until a case is added.
    /// </summary>
    private static DataModel.GradientOrientation Read(DataModel.GradientOrientation value, ProtoBuf.ProtoReader source)
    {
        DataModel.GradientOrientation TEMP;
        var tmp = source.ReadInt32();
        switch (tmp)
        {
            case 0:
                TEMP = DataModel.GradientOrientation.Unknown;
                break;
            case 1:
                TEMP = DataModel.GradientOrientation.Horizontal;
                break;
            default:
                // Assignment after the throw call only satisfies definite assignment; the default
                // member is never returned from this branch.
                source.ThrowEnumException(typeof(DataModel.GradientOrientation), tmp);
                TEMP = default(DataModel.GradientOrientation);
                break;
        }
        return TEMP;
    }

    /// <summary>
    /// Maps the fourteen modifier shapes to codes 0 to 13 in declaration order of the checks, for
    /// example Cube→1 and Cog→13. A new member needs a matching case here and in Read, with a code
    /// that is not already used.
    /// </summary>
    private static void Write(DataModel.ModifierType obj, ProtoBuf.ProtoWriter dest)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        if (obj == DataModel.ModifierType.SemiSphere)
        {
            ProtoWriter.WriteInt32(0, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Cube)
        {
            ProtoWriter.WriteInt32(1, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Cylinder)
        {
            ProtoWriter.WriteInt32(2, dest);
            return;
        }
        if (obj == DataModel.ModifierType.LShape)
        {
            ProtoWriter.WriteInt32(3, dest);
            return;
        }
        if (obj == DataModel.ModifierType.BoxyHalf)
        {
            ProtoWriter.WriteInt32(4, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Parabola)
        {
            ProtoWriter.WriteInt32(5, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Ramp)
        {
            ProtoWriter.WriteInt32(6, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Hole)
        {
            ProtoWriter.WriteInt32(7, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Smooth)
        {
            ProtoWriter.WriteInt32(8, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Lift)
        {
            ProtoWriter.WriteInt32(9, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Surface)
        {
            ProtoWriter.WriteInt32(10, dest);
            return;
        }
        if (obj == DataModel.ModifierType.FromShape)
        {
            ProtoWriter.WriteInt32(11, dest);
            return;
        }
        if (obj == DataModel.ModifierType.ImageShape)
        {
            ProtoWriter.WriteInt32(12, dest);
            return;
        }
        if (obj == DataModel.ModifierType.Cog)
        {
            ProtoWriter.WriteInt32(13, dest);
            return;
        }
        // Any modifier value without an explicit branch above ends here and throws, so adding a
        // member to the enum without extending this chain makes saving it fail.
        ProtoWriter.ThrowEnumException(dest, obj);
    }

    /// <summary>
    /// Inverse of the writer's table: code 13 becomes Cog and code 0 becomes SemiSphere; codes
    /// above 13 or below 0 throw.
    /// </summary>
    private static DataModel.ModifierType Read(DataModel.ModifierType value, ProtoBuf.ProtoReader source)
    {
        DataModel.ModifierType TEMP;
        var tmp = source.ReadInt32();
        switch (tmp)
        {
            case 0:
                TEMP = DataModel.ModifierType.SemiSphere;
                break;
            case 1:
                TEMP = DataModel.ModifierType.Cube;
                break;
            case 2:
                TEMP = DataModel.ModifierType.Cylinder;
                break;
            case 3:
                TEMP = DataModel.ModifierType.LShape;
                break;
            case 4:
                TEMP = DataModel.ModifierType.BoxyHalf;
                break;
            case 5:
                TEMP = DataModel.ModifierType.Parabola;
                break;
            case 6:
                TEMP = DataModel.ModifierType.Ramp;
                break;
            case 7:
                TEMP = DataModel.ModifierType.Hole;
                break;
            case 8:
                TEMP = DataModel.ModifierType.Smooth;
                break;
            case 9:
                TEMP = DataModel.ModifierType.Lift;
                break;
            case 10:
                TEMP = DataModel.ModifierType.Surface;
                break;
            case 11:
                TEMP = DataModel.ModifierType.FromShape;
                break;
            case 12:
                TEMP = DataModel.ModifierType.ImageShape;
                break;
            case 13:
                TEMP = DataModel.ModifierType.Cog;
                break;
            default:
                // Unknown codes throw rather than falling back to a member, so a corrupt or newer
                // value stops the read instead of silently loading as SemiSphere.
                source.ThrowEnumException(typeof(DataModel.ModifierType), tmp);
                TEMP = default(DataModel.ModifierType);
                break;
        }
        return TEMP;
    }

    /// <summary>
    /// Writes an edge handle as up to seven fields. Scalars are written only when non-zero and
    /// references only when non-null, so a default-valued field takes no space and reads back as
    /// whatever the target instance already holds.
    /// </summary>
    private static void Write(DataModel.StableEdgeHandleProto value, ProtoBuf.ProtoWriter dest)
    {
        // Only the exact declared type is accepted; a subclass instance throws here, because the
        // fields written below describe this type alone.
        if (!ReferenceEquals(value.GetType(), typeof(DataModel.StableEdgeHandleProto))) { TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.StableEdgeHandleProto), value.GetType()); }
        // A schemaVersion of 0 is left out entirely, so a reader cannot tell a stored 0 from a
        // missing field.
        if (value.schemaVersion != (uint)0u)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteUInt32(value.schemaVersion, dest);
        }
        if (value.positionA != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            // Each nested object is written as a length-delimited sub-message; StartSubItem
            // returns a token that EndSubItem needs to patch the length, so the two calls must
            // pair up around the nested Write.
            var TEMP = ProtoWriter.StartSubItem(value.positionA, dest);
            Write(value.positionA, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        if (value.positionB != null)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value.positionB, dest);
            Write(value.positionB, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        if (value.faceLeft != null)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value.faceLeft, dest);
            Write(value.faceLeft, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        if (value.faceRight != null)
        {
            ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value.faceRight, dest);
            Write(value.faceRight, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        // Index 0 is omitted like other defaults; reading back gives 0 only if the target instance
        // starts at 0.
        if (value.originalIndexA != default(int))
        {
            ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
            ProtoWriter.WriteInt32(value.originalIndexA, dest);
        }
        if (value.originalIndexB != default(int))
        {
            ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
            ProtoWriter.WriteInt32(value.originalIndexB, dest);
        }
    }

    /// <summary>
    /// Reads the edge handle fields 1 to 7 into value, creating it on the first field; nested
    /// fields 2 to 5 are read as sub-items and merged into any object already held in that slot.
    /// </summary>
    private static DataModel.StableEdgeHandleProto Read(DataModel.StableEdgeHandleProto value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    {
                        // Lazy creation with NoteObject, repeated in every case because any field
                        // may arrive first.
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.schemaVersion = source.ReadUInt32();
                        continue;
                    }
                case 2:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            // The existing nested object is passed to Read so its fields are
                            // updated in place; the slot is replaced only when Read returns a
                            // non-null result, and EndSubItem must run so the reader moves past
                            // the sub-message's length.
                            var target = value; var existing = value.positionA; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target.positionA = read;
                        }
                        continue;
                    }
                case 3:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            var target = value; var existing = value.positionB; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target.positionB = read;
                        }
                        continue;
                    }
                case 4:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            var target = value; var existing = value.faceLeft; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target.faceLeft = read;
                        }
                        continue;
                    }
                case 5:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            var target = value; var existing = value.faceRight; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target.faceRight = read;
                        }
                        continue;
                    }
                case 6:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.originalIndexA = source.ReadInt32();
                        continue;
                    }
                case 7:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.originalIndexB = source.ReadInt32();
                        continue;
                    }
                // Unrecognised fields are skipped after the instance exists, so an input with only
                // unknown fields still returns a new object.
                default:
                    {
                        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        source.SkipField();
                        continue;
                    }
            }
        }
        // Guarantees a non-null result even for a zero-length message.
        if (value == null) { var TEMP = new DataModel.StableEdgeHandleProto(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
        return value;
    }

    /// <summary>
    /// Writes one dictionary entry as a message with the string key in field 1 and the surface data
    /// in field 2. A null key or null value is omitted rather than written as empty.
    /// </summary>
    private static void Write(KeyValuePair<string, DataModel.SerializableSurfaceData> value, ProtoBuf.ProtoWriter dest)
    {
        // Comparing with default(string) means only null is skipped; an empty string key is still
        // written as a zero-length field.
        if (value.Key != default(string))
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(value.Key, dest);
        }
        // A null surface value is left out, so reading the entry back yields whatever Value the
        // incoming pair held, null for a default pair.
        if (value.Value != default(DataModel.SerializableSurfaceData))
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value.Value, dest);
            Write(value.Value, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
    }

    /// <summary>
    /// KeyValuePair is an immutable struct, so the key and value are collected in locals starting
    /// from the incoming pair and a new pair is built once the message ends.
    /// </summary>
    private static KeyValuePair<string, DataModel.SerializableSurfaceData> Read(KeyValuePair<string, DataModel.SerializableSurfaceData> value, ProtoBuf.ProtoReader source)
    {
        // Seeding from the incoming pair means a field absent from the data keeps the caller's key
        // or value instead of becoming null.
        string Key = value.Key;
        DataModel.SerializableSurfaceData Value = value.Value;
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    {
                        // A null string from the reader does not overwrite the key gathered so
                        // far; a later field 1 replaces an earlier one.
                        var TEMP = source.ReadString();
                        if (TEMP != default(string)) Key = TEMP;
                        break;
                    }
                case 2:
                    {
                        // The current Value is merged into by the nested Read and kept only when
                        // the result is non-null, mirroring the class-field merge used elsewhere.
                        var target = Value; var existing = Value; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target = read;
                        Value = target;
                        break;
                    }
                default:
                    {
                        source.SkipField();
                        break;
                    }
            }
        }
        // The result is always a new pair; assigning it to the parameter as well has no effect
        // outside this method.
        return value = new KeyValuePair<string, DataModel.SerializableSurfaceData>(Key, Value);
    }

    /// <summary>
    /// Writes an undo/redo snapshot: fields 2 to 4 are nested sub-messages, 5 is a float, 6 a raw
    /// byte buffer and 7 an integer. Field number 1 is never written, and each field is skipped
    /// when it holds its default.
    /// </summary>
    private static void Write(DataModel.DataModelUndoRedoState value, ProtoBuf.ProtoWriter dest)
    {
        // Exact-type check: a subclass of the snapshot type throws instead of being written with
        // only the base fields.
        if (!ReferenceEquals(value.GetType(), typeof(DataModel.DataModelUndoRedoState))) { TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelUndoRedoState), value.GetType()); }
        if (value._pos != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value._pos, dest);
            Write(value._pos, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        if (value._rot != null)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value._rot, dest);
            Write(value._rot, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        if (value._scale != null)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
            var TEMP = ProtoWriter.StartSubItem(value._scale, dest);
            Write(value._scale, dest);
            ProtoWriter.EndSubItem(TEMP, dest);
        }
        // The float is compared with 0, so both 0 and negative zero are omitted; a NaN compares
        // unequal and is written.
        if (value.zValue != default(float))
        {
            ProtoWriter.WriteFieldHeader(5, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value.zValue, dest);
        }
        // Only a null buffer is omitted; an empty array is still written as a zero-length field.
        if (value.bufferDataModelShape != default(byte[]))
        {
            ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
            ProtoWriter.WriteBytes(value.bufferDataModelShape, dest);
        }
        // A shapeID of 0 is not stored, so it reads back as whatever the target instance already
        // has.
        if (value.shapeID != default(int))
        {
            ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
            ProtoWriter.WriteInt32(value.shapeID, dest);
        }
    }

    /// <summary>
    /// Reads a snapshot into value, creating it on the first field. Field 1 has no case and so
    /// falls to the skip branch like any other unknown number.
    /// </summary>
    private static DataModel.DataModelUndoRedoState Read(DataModel.DataModelUndoRedoState value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                // The three nested fields follow the same merge rule: the stored object is updated
                // in place and replaced only by a non-null result.
                case 2:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            var target = value; var existing = value._pos; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target._pos = read;
                        }
                        continue;
                    }
                case 3:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            var target = value; var existing = value._rot; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target._rot = read;
                        }
                        continue;
                    }
                case 4:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            var target = value; var existing = value._scale; var tmp = ProtoReader.StartSubItem(source); var read = Read(existing, source); ProtoReader.EndSubItem(tmp, source); if (read != null) target._scale = read;
                        }
                        continue;
                    }
                case 5:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.zValue = source.ReadSingle();
                        continue;
                    }
                case 6:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        {
                            // AppendBytes adds the field's bytes onto the array already present,
                            // so an instance that already holds a buffer, or a stream repeating
                            // field 6, ends up with the bytes joined rather than replaced.
                            var target = value; var bytes = ProtoReader.AppendBytes(value.bufferDataModelShape, source); if (bytes != null) target.bufferDataModelShape = bytes;
                        }
                        continue;
                    }
                case 7:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        value.shapeID = source.ReadInt32();
                        continue;
                    }
                default:
                    {
                        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
                        source.SkipField();
                        continue;
                    }
            }
        }
        // An empty message still produces a new snapshot, so callers never receive null from this
        // reader.
        if (value == null) { var TEMP = new DataModel.DataModelUndoRedoState(); ProtoReader.NoteObject(TEMP, source); value = TEMP; }
        return value;
    }

    /// <summary>
    /// Writes the undo/redo operation kind as field 1 with codes 0 to 36, from Invalid→0 through
    /// CombineAndSplit→36; for example EdgeSplit is 22 and Pinch is 33. The codes follow this chain
    /// rather than anything derived at run time, so each branch must keep its number for stored
    /// data to stay readable.
    /// </summary>
    private static void Write(DataModel.UndoRedoType obj, ProtoBuf.ProtoWriter dest)
    {
        // The header goes out first for every value, including ones that will throw below.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        if (obj == DataModel.UndoRedoType.Invalid)
        {
            ProtoWriter.WriteInt32(0, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.PolyUnwrap)
        {
            ProtoWriter.WriteInt32(1, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Split)
        {
            ProtoWriter.WriteInt32(2, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Lift)
        {
            ProtoWriter.WriteInt32(3, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.LiftDrag)
        {
            ProtoWriter.WriteInt32(4, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.LiftLoad)
        {
            ProtoWriter.WriteInt32(5, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape)
        {
            ProtoWriter.WriteInt32(6, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.PrimitiveCircle)
        {
            ProtoWriter.WriteInt32(7, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.ResetUVCoords)
        {
            ProtoWriter.WriteInt32(8, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.PolyPaint)
        {
            ProtoWriter.WriteInt32(9, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Split_Resplit)
        {
            ProtoWriter.WriteInt32(10, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Split_Collapse)
        {
            ProtoWriter.WriteInt32(11, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Collapse_Cut)
        {
            ProtoWriter.WriteInt32(12, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Collapse_Deletion)
        {
            ProtoWriter.WriteInt32(13, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_Duplicate)
        {
            ProtoWriter.WriteInt32(14, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_Collapse)
        {
            ProtoWriter.WriteInt32(15, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_Keep)
        {
            ProtoWriter.WriteInt32(16, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_Cut)
        {
            ProtoWriter.WriteInt32(17, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_Trim)
        {
            ProtoWriter.WriteInt32(18, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_DeleteHoles)
        {
            ProtoWriter.WriteInt32(19, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_DSlash)
        {
            ProtoWriter.WriteInt32(20, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Cut_CutMinus)
        {
            ProtoWriter.WriteInt32(21, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.EdgeSplit)
        {
            ProtoWriter.WriteInt32(22, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutShape_QSlash)
        {
            ProtoWriter.WriteInt32(23, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.PrimitiveCorners)
        {
            ProtoWriter.WriteInt32(24, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.RemoveSurface)
        {
            ProtoWriter.WriteInt32(25, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.ModifyImageShape)
        {
            ProtoWriter.WriteInt32(26, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.DoSplitDeletion)
        {
            ProtoWriter.WriteInt32(27, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.DoSplitDeletion_Separate)
        {
            ProtoWriter.WriteInt32(28, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.PaintSplit)
        {
            ProtoWriter.WriteInt32(29, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.LiftToWallThickness)
        {
            ProtoWriter.WriteInt32(30, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CutRim)
        {
            ProtoWriter.WriteInt32(31, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.EdgeBlend)
        {
            ProtoWriter.WriteInt32(32, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Pinch)
        {
            ProtoWriter.WriteInt32(33, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.Lift_Trim)
        {
            ProtoWriter.WriteInt32(34, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.UV_Seams)
        {
            ProtoWriter.WriteInt32(35, dest);
            return;
        }
        if (obj == DataModel.UndoRedoType.CombineAndSplit)
        {
            ProtoWriter.WriteInt32(36, dest);
            return;
        }
        // Any operation kind without a branch throws here, so a new enum member must get its own
        // branch and an unused code before it can be saved.
        ProtoWriter.ThrowEnumException(dest, obj);
    }
}
