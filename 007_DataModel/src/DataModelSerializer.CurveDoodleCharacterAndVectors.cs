/*
 * Writes and reads curves, doodles, characters, plain objects and vector arrays in protobuf wire
 * format through ProtoWriter and ProtoReader. Each Write rejects subtypes and emits only
 * non-default members as numbered fields, wrapping nested messages in StartSubItem and EndSubItem.
 * Each Read loops over field headers, creates its instance lazily on the first field, and merges
 * into the object it is given. Repeated fields are appended after whatever the existing array
 * holds. WriteVectors and ReadVectors handle the vector arrays of both curves and characters, and
 * they call the vector Write and Read for each element.
 */
using System.Collections.Generic;
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : TypeModel
{
    /// <summary>
    /// Writes a curve as fields 1 to 6. Arrays go out one header per element (floats unpacked as
    /// Fixed32); null or empty arrays and null elements write nothing.
    /// </summary>
    private static void Write(DataModelCurve3 obj, ProtoWriter dest)
    {
        // Only the exact type is accepted, because a subclass's extra members would be lost
        // silently.
        if (obj.GetType() != typeof(DataModelCurve3)) TypeModel.ThrowUnexpectedSubtype(typeof(DataModelCurve3), obj.GetType());
        // Zero, false and 0f are not written, so on reading the field keeps the instance's current
        // value. Because -0f == 0f, negative zero is dropped too.
        if (obj.lengthSamples != 0)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteInt32(obj.lengthSamples, dest);
        }
        if (obj.isLoop)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(obj.isLoop, dest);
        }
        if (obj.tension != 0f)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(obj.tension, dest);
        }
        // Null vectors are skipped, so [a, null, b] reads back as [a, b].
        WriteVectors(4, obj.points, dest);
        if (obj.sizes != null)
        {
            foreach (float size in obj.sizes)
            {
                ProtoWriter.WriteFieldHeader(5, WireType.Fixed32, dest);
                ProtoWriter.WriteSingle(size, dest);
            }
        }
        WriteVectors(6, obj.normals, dest);
    }

    /// <summary>
    /// Fields missing from the input keep the values obj already has. Unknown field numbers are
    /// skipped and not kept, so writing the object again drops them.
    /// </summary>
    private static DataModelCurve3 Read(DataModelCurve3 obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            // Any field may arrive first, so each pass checks for null before touching obj.
            // NoteObject registers the new instance with the reader.
            if (obj == null) { obj = new DataModelCurve3(); ProtoReader.NoteObject(obj, source); }
            switch (field)
            {
                case 1: obj.lengthSamples = source.ReadInt32(); break;
                case 2: obj.isLoop = source.ReadBoolean(); break;
                case 3: obj.tension = source.ReadSingle(); break;
                case 4: obj.points = ReadVectors(obj.points, source); break;
                case 5:
                    // Packed (one length-delimited block) and unpacked floats are both accepted;
                    // new values are appended after the existing ones.
                    var sizes = new List<float>();
                    if (obj.sizes != null) sizes.AddRange(obj.sizes);
                    // WireType.String here means the values arrive as one packed, length-delimited
                    // block of 4-byte floats.
                    if (source.WireType == WireType.String)
                    {
                        var token = ProtoReader.StartSubItem(source);
                        while (ProtoReader.HasSubValue(WireType.Fixed32, source)) sizes.Add(source.ReadSingle());
                        ProtoReader.EndSubItem(token, source);
                    }
                    else
                    {
                        // TryReadFieldHeader consumes the next header only when it has this same
                        // number. A consecutive run is therefore read here, and a different field
                        // is left for the outer loop.
                        int fieldNumber = source.FieldNumber;
                        do { sizes.Add(source.ReadSingle()); } while (source.TryReadFieldHeader(fieldNumber));
                    }
                    // A new array is always built and the old one is never changed. For example,
                    // an existing [1f] plus a packed block of 2f and 3f gives [1f, 2f, 3f].
                    obj.sizes = sizes.ToArray();
                    break;
                case 6: obj.normals = ReadVectors(obj.normals, source); break;
                default: source.SkipField(); break;
            }
        }
        // An empty message still yields a new instance, so callers never get null back.
        if (obj == null) { obj = new DataModelCurve3(); ProtoReader.NoteObject(obj, source); }
        return obj;
    }

    private static void Write(DataModelDoodle obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(DataModelDoodle)) TypeModel.ThrowUnexpectedSubtype(typeof(DataModelDoodle), obj.GetType());
        // A null scene is omitted, while an empty string is written, so the two stay distinct.
        if (obj.scene != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(obj.scene, dest);
        }
        if (obj.curves != null)
        {
            foreach (DataModelCurve3 curve in obj.curves)
            {
                // Skipped null curves shift the indexes of later curves on reading.
                if (curve == null) continue;
                ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                // StartSubItem and EndSubItem add the length prefix and must stay paired around
                // the nested Write.
                var token = ProtoWriter.StartSubItem(curve, dest);
                Write(curve, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
    }

    private static DataModelDoodle Read(DataModelDoodle obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            if (obj == null) { obj = new DataModelDoodle(); ProtoReader.NoteObject(obj, source); }
            switch (field)
            {
                case 1:
                    string scene = source.ReadString();
                    // A null result leaves the previous scene in place.
                    if (scene != null) obj.scene = scene;
                    break;
                case 2:
                    // Curves read here are appended after any the existing array holds.
                    var curves = new List<DataModelCurve3>();
                    if (obj.curves != null) curves.AddRange(obj.curves);
                    int fieldNumber = source.FieldNumber;
                    do
                    {
                        var token = ProtoReader.StartSubItem(source);
                        // A null target makes each wire entry a new curve rather than a merge into
                        // an earlier one.
                        curves.Add(Read((DataModelCurve3)null, source));
                        ProtoReader.EndSubItem(token, source);
                    } while (source.TryReadFieldHeader(fieldNumber));
                    obj.curves = curves.ToArray();
                    break;
                default: source.SkipField(); break;
            }
        }
        if (obj == null) { obj = new DataModelDoodle(); ProtoReader.NoteObject(obj, source); }
        return obj;
    }

    /// <summary>
    /// The character's members are numbered 18 and 19; no other field is written.
    /// </summary>
    private static void Write(DataModelCharacter obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(DataModelCharacter)) TypeModel.ThrowUnexpectedSubtype(typeof(DataModelCharacter), obj.GetType());
        WriteVectors(18, obj.bonePositions, dest);
        WriteVectors(19, obj.boneRotations, dest);
    }

    private static DataModelCharacter Read(DataModelCharacter obj, ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0)
        {
            if (obj == null) { obj = new DataModelCharacter(); ProtoReader.NoteObject(obj, source); }
            switch (field)
            {
                case 18: obj.bonePositions = ReadVectors(obj.bonePositions, source); break;
                case 19: obj.boneRotations = ReadVectors(obj.boneRotations, source); break;
                default: source.SkipField(); break;
            }
        }
        if (obj == null) { obj = new DataModelCharacter(); ProtoReader.NoteObject(obj, source); }
        return obj;
    }

    /// <summary>
    /// typeof(object) is in the table as a message with no members: only a plain object is
    /// accepted, nothing is written, and reading skips every field and gives a new object.
    /// </summary>
    private static void Write(object obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(object)) TypeModel.ThrowUnexpectedSubtype(typeof(object), obj.GetType());
    }

    private static object Read(object obj, ProtoReader source)
    {
        // Every field is skipped, since the type has no members.
        while (source.ReadFieldHeader() > 0)
        {
            if (obj == null) { obj = new object(); ProtoReader.NoteObject(obj, source); }
            source.SkipField();
        }
        if (obj == null) { obj = new object(); ProtoReader.NoteObject(obj, source); }
        return obj;
    }

    private static void WriteVectors(int field, SerializableVector3[] vectors, ProtoWriter dest)
    {
        // A null array and an empty array both write nothing. On reading, either leaves the
        // reader's array as it was.
        if (vectors == null) return;
        foreach (SerializableVector3 vector in vectors)
        {
            if (vector == null) continue;
            ProtoWriter.WriteFieldHeader(field, WireType.String, dest);
            var token = ProtoWriter.StartSubItem(vector, dest);
            Write(vector, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
    }

    /// <summary>
    /// Reads a run of vector sub-messages of the current field and appends them to existing.
    /// </summary>
    private static SerializableVector3[] ReadVectors(SerializableVector3[] existing, ProtoReader source)
    {
        var vectors = new List<SerializableVector3>();
        if (existing != null) vectors.AddRange(existing);
        // The outer Read has already consumed the first header of this field. The loop reads that
        // entry without a new header and goes on while the next header has the same number.
        int fieldNumber = source.FieldNumber;
        do
        {
            var token = ProtoReader.StartSubItem(source);
            // Each entry is read into a new vector.
            vectors.Add(Read((SerializableVector3)null, source));
            ProtoReader.EndSubItem(token, source);
        } while (source.TryReadFieldHeader(fieldNumber));
        // A new array is returned and existing is left untouched. For example, 2 existing vectors
        // plus 3 read here give 5, with the old ones at 0..1.
        return vectors.ToArray();
    }
}
