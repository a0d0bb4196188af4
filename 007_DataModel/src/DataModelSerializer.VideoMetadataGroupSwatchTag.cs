/*
 * Converts four data-model types to and from the protobuf wire format through protobuf-net's
 * low-level ProtoReader and ProtoWriter. The types are video metadata (read only here), groups,
 * swatches and tags. Each Read overload loops over field headers until the current message or
 * sub-item ends. It creates its target only when it first needs one, and registers that instance
 * with the reader. Each field number maps to one member, and unknown fields are skipped. Each
 * Write overload emits fields in ascending number order, leaves out members at their default
 * value, and nests child objects as length-delimited sub-items handled by the matching Read or
 * Write overload. A reader can therefore merge into an object it already has, and anything the
 * writer left out keeps whatever value the target already held.
 */
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public sealed partial class DataModelSerializer : TypeModel
{
    /// <summary>
    /// Fills a DataModelVideoMetadata from the reader's current message and returns it. If value is
    /// passed in, fields found in the stream are merged into that instance; if it is null, a new
    /// instance is built. Field numbers: 1 videoName, 2 uniqueID, 3 ownerID, 4 isPublic, 5
    /// isInDrawer, 6 useCount, 7 videoUrl, 8 thumbnailUrl, 9 tags.
    /// </summary>
    private static DataModelVideoMetadata Read(DataModelVideoMetadata value, ProtoReader source)
    {
        int fieldNumber;
        // ReadFieldHeader returns 0 once the message or enclosing sub-item ends, so this loop
        // stops exactly at the message boundary. The same field may appear several times; for
        // scalar fields the last occurrence wins.
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                {
                    // The target is created lazily, on the first field that arrives, so a
                    // caller-supplied instance is never replaced. Every case repeats this check
                    // because any field can come first.
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        // Registers the new object with the reader as soon as it exists, before
                        // any of its fields are read.
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelVideoMetadata target = value;
                    string str = source.ReadString();
                    // A null string leaves the member's current value in place instead of clearing
                    // it.
                    if (str == null)
                    {
                        break;
                    }
                    target.videoName = str;
                    break;
                }
                case 2:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelVideoMetadata target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.uniqueID = str;
                    break;
                }
                case 3:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    // Integers are varint-encoded on the wire; a later occurrence of field 3
                    // overwrites an earlier one.
                    value.ownerID = source.ReadInt32();
                    break;
                }
                case 4:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isPublic = source.ReadBoolean();
                    break;
                }
                case 5:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isInDrawer = source.ReadBoolean();
                    break;
                }
                case 6:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.useCount = source.ReadInt32();
                    break;
                }
                case 7:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelVideoMetadata target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.videoUrl = str;
                    break;
                }
                case 8:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelVideoMetadata target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.thumbnailUrl = str;
                    break;
                }
                case 9:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelVideoMetadata target = value;
                    // Repeated tags are appended to any array the target already holds, not
                    // substituted for it, so merging keeps earlier tags.
                    string[] existingTags = target.tags;
                    List<string> readTags = new List<string>();
                    // Remembers the current field number so that the loop below keeps consuming
                    // only consecutive entries of this same field.
                    int tagField = source.FieldNumber;
                    // The header for the first tag has already been read, so the body runs at
                    // least once. TryReadFieldHeader consumes the next header only when it matches
                    // tagField. If it does not match, the header is left for the outer loop to
                    // read.
                    do
                    {
                        readTags.Add(source.ReadString());
                    }
                    while (source.TryReadFieldHeader(tagField));
                    // Builds a new array large enough for old and new tags together. For example,
                    // existing ["a"] plus two read tags "b" and "c" gives length 1 + 2 = 3,
                    // resulting in ["a", "b", "c"]. If tag entries are split by other fields in
                    // the stream, this case runs again and appends the next group.
                    int existingCount = (existingTags == null) ? 0 : existingTags.Length;
                    string[] combinedTags = new string[existingCount + readTags.Count];
                    if (existingCount != 0)
                    {
                        existingTags.CopyTo(combinedTags, 0);
                    }
                    readTags.CopyTo(combinedTags, existingCount);
                    target.tags = combinedTags;
                    break;
                }
                // Unknown field numbers still cause the target to be created, so the returned
                // object is never null. The field's bytes are skipped according to its wire type.
                default:
                {
                    if (value == null)
                    {
                        DataModelVideoMetadata created = new DataModelVideoMetadata();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        // Reached when the message had no fields at all. An empty instance is created and
        // registered so that callers always get a non-null result.
        if (value == null)
        {
            DataModelVideoMetadata created = new DataModelVideoMetadata();
            ProtoReader.NoteObject(created, source);
            value = created;
        }
        return value;
    }

    /// <summary>
    /// Writes a DataModelGroupBase as fields 1 to 11. value must not be null, because GetType is
    /// called on it right away.
    /// </summary>
    private static void Write(DataModelGroupBase value, ProtoWriter dest)
    {
        // Only the exact type is accepted. A subclass instance makes ThrowUnexpectedSubtype throw,
        // so members added by a subtype are never silently dropped.
        if (value.GetType() != typeof(DataModelGroupBase))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModelGroupBase), value.GetType());
        }
        // A null string is omitted rather than written. On reading, the member then keeps its
        // existing value.
        string uniqueID = value.uniqueID;
        if (uniqueID != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(uniqueID, dest);
        }
        // The shape list is nested as a length-delimited sub-item. StartSubItem and EndSubItem
        // bracket the overload for DataModelShapeBaseList so that its length prefix covers exactly
        // its bytes.
        DataModelShapeBaseList data = value.data;
        if (data != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(data, dest);
            Write(data, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        string name = value.name;
        if (name != null)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
            ProtoWriter.WriteString(name, dest);
        }
        // Zero IDs are not written. A reader sees no field 4 or 5 and keeps whatever the target
        // already holds.
        int userID = value.userID;
        if (userID != 0)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
            ProtoWriter.WriteInt32(userID, dest);
        }
        int creatorID = value.creatorID;
        if (creatorID != 0)
        {
            ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
            ProtoWriter.WriteInt32(creatorID, dest);
        }
        // Unlike the other members, the modification date has no default check and is always
        // written as field 6. BclHelpers encodes it as a nested sub-message, which is why its wire
        // type is String.
        DateTime modificationDate = value.modificationDate;
        ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
        BclHelpers.WriteDateTime(modificationDate, dest);
        // Booleans are written only when true; false is the omitted default for fields 7 to 10.
        bool isPublic = value.isPublic;
        if (isPublic)
        {
            ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(isPublic, dest);
        }
        bool isInDrawer = value.isInDrawer;
        if (isInDrawer)
        {
            ProtoWriter.WriteFieldHeader(8, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(isInDrawer, dest);
        }
        bool isTemplate = value.isTemplate;
        if (isTemplate)
        {
            ProtoWriter.WriteFieldHeader(9, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(isTemplate, dest);
        }
        bool isDeleted = value.isDeleted;
        if (isDeleted)
        {
            ProtoWriter.WriteFieldHeader(10, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(isDeleted, dest);
        }
        // Each tag becomes its own field 11 entry; the array is not packed. A null array writes
        // nothing.
        string[] tags = value.tags;
        if (tags != null)
        {
            foreach (string tag in tags)
            {
                // Null entries are skipped, so a written array of ["a", null, "b"] reads back as
                // ["a", "b"].
                if (tag != null)
                {
                    ProtoWriter.WriteFieldHeader(11, WireType.String, dest);
                    ProtoWriter.WriteString(tag, dest);
                }
            }
        }
    }

    /// <summary>
    /// Reads a DataModelGroupBase using the same field numbers that Write emits, merging into value
    /// when one is given. Field 2 recurses into the shape-list reader, and tags (11) are appended
    /// to any existing array.
    /// </summary>
    private static DataModelGroupBase Read(DataModelGroupBase value, ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelGroupBase target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.uniqueID = str;
                    break;
                }
                case 2:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelGroupBase target = value;
                    // The current list is passed down so that the nested reader can merge into it
                    // instead of building a fresh one.
                    DataModelShapeBaseList data = value.data;
                    // The token scopes the nested reader to the sub-item's length. Inside it,
                    // ReadFieldHeader returns 0 at the sub-item's end, and EndSubItem then returns
                    // the reader to the parent's position.
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    DataModelShapeBaseList result = Read(data, source);
                    ProtoReader.EndSubItem(token, source);
                    // Only a non-null result is stored; otherwise the existing list stays on the
                    // target.
                    if (result == null)
                    {
                        break;
                    }
                    target.data = result;
                    break;
                }
                case 3:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelGroupBase target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.name = str;
                    break;
                }
                case 4:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.userID = source.ReadInt32();
                    break;
                }
                case 5:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.creatorID = source.ReadInt32();
                    break;
                }
                case 6:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    // Reverses BclHelpers.WriteDateTime from the writer, which reads the nested
                    // date message.
                    value.modificationDate = BclHelpers.ReadDateTime(source);
                    break;
                }
                case 7:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isPublic = source.ReadBoolean();
                    break;
                }
                case 8:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isInDrawer = source.ReadBoolean();
                    break;
                }
                case 9:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isTemplate = source.ReadBoolean();
                    break;
                }
                case 10:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isDeleted = source.ReadBoolean();
                    break;
                }
                case 11:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelGroupBase target = value;
                    // Works like the video-metadata tag case. Consecutive field 11 entries are
                    // gathered and then appended after the existing tags in a new array.
                    string[] tags = target.tags;
                    List<string> readTags = new List<string>();
                    int tagField = source.FieldNumber;
                    do
                    {
                        readTags.Add(source.ReadString());
                    }
                    while (source.TryReadFieldHeader(tagField));
                    // If there are no existing tags, the count is 0 and the new array holds only
                    // the tags just read.
                    int existingCount = (tags == null) ? 0 : tags.Length;
                    string[] combinedTags = new string[existingCount + readTags.Count];
                    if (existingCount != 0)
                    {
                        tags.CopyTo(combinedTags, 0);
                    }
                    readTags.CopyTo(combinedTags, existingCount);
                    target.tags = combinedTags;
                    break;
                }
                default:
                {
                    if (value == null)
                    {
                        DataModelGroupBase created = new DataModelGroupBase();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        // A message with no fields still yields a new, registered instance.
        if (value == null)
        {
            DataModelGroupBase created = new DataModelGroupBase();
            ProtoReader.NoteObject(created, source);
            value = created;
        }
        return value;
    }

    /// <summary>
    /// Writes a DataModelSwatch as fields 1 to 17. Colours and vectors are nested sub-items, and
    /// floats are fixed 32-bit values. Each member is skipped at its default: 0 for the ID, null
    /// for strings and objects, false for isVideo, and 0f for floats.
    /// </summary>
    private static void Write(DataModelSwatch value, ProtoWriter dest)
    {
        // Only the exact DataModelSwatch type is accepted; a subclass causes a throw before
        // anything is written.
        if (value.GetType() != typeof(DataModelSwatch))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModelSwatch), value.GetType());
        }
        int uniqueID = value.uniqueID;
        if (uniqueID != 0)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteInt32(uniqueID, dest);
        }
        string textureUID = value.textureUID;
        if (textureUID != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            ProtoWriter.WriteString(textureUID, dest);
        }
        bool isVideo = value.isVideo;
        if (isVideo)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(isVideo, dest);
        }
        SerializableColor color = value.color;
        // One token variable is reused for every nested member. Each StartSubItem/EndSubItem pair
        // finishes before the next begins, so a single variable is enough.
        SubItemToken token = new SubItemToken();
        if (color != null)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
            // The colour is written through the SerializableColor overload inside its own
            // length-delimited block. The same pattern repeats for fields 5 to 8.
            token = ProtoWriter.StartSubItem(color, dest);
            Write(color, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        SerializableColor color2 = value.color2;
        if (color2 != null)
        {
            ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
            token = ProtoWriter.StartSubItem(color2, dest);
            Write(color2, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        SerializableColor gradient = value.gradient;
        if (gradient != null)
        {
            ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
            token = ProtoWriter.StartSubItem(gradient, dest);
            Write(gradient, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        SerializableColor texGradient = value.texGradient;
        if (texGradient != null)
        {
            ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
            token = ProtoWriter.StartSubItem(texGradient, dest);
            Write(texGradient, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        SerializableColor outlineColor = value.outlineColor;
        if (outlineColor != null)
        {
            ProtoWriter.WriteFieldHeader(8, WireType.String, dest);
            token = ProtoWriter.StartSubItem(outlineColor, dest);
            Write(outlineColor, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        // Float members are omitted when they compare equal to 0f. Because -0f == 0f, a negative
        // zero is also left out.
        float outline = value.outline;
        if (outline != 0f)
        {
            // Fixed32 stores the float as exactly four bytes rather than as a varint.
            ProtoWriter.WriteFieldHeader(9, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(outline, dest);
        }
        float bound = value.bound;
        if (bound != 0f)
        {
            ProtoWriter.WriteFieldHeader(10, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(bound, dest);
        }
        float textureBound = value.textureBound;
        if (textureBound != 0f)
        {
            ProtoWriter.WriteFieldHeader(11, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(textureBound, dest);
        }
        float gradientStyle = value.gradientStyle;
        if (gradientStyle != 0f)
        {
            ProtoWriter.WriteFieldHeader(12, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(gradientStyle, dest);
        }
        float textureGradientStyle = value.textureGradientStyle;
        if (textureGradientStyle != 0f)
        {
            ProtoWriter.WriteFieldHeader(13, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(textureGradientStyle, dest);
        }
        // Scale and offset are nested through the SerializableVector2 overload as fields 14 and
        // 15.
        SerializableVector2 textureScale = value.textureScale;
        if (textureScale != null)
        {
            ProtoWriter.WriteFieldHeader(14, WireType.String, dest);
            token = ProtoWriter.StartSubItem(textureScale, dest);
            Write(textureScale, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        SerializableVector2 textureOffset = value.textureOffset;
        if (textureOffset != null)
        {
            ProtoWriter.WriteFieldHeader(15, WireType.String, dest);
            token = ProtoWriter.StartSubItem(textureOffset, dest);
            Write(textureOffset, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        float gradientOrientation = value.gradientOrientation;
        if (gradientOrientation != 0f)
        {
            // 0x10 is field 16 and 0x11 below is field 17, continuing the sequence after 15.
            ProtoWriter.WriteFieldHeader(0x10, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(gradientOrientation, dest);
        }
        float textureGradientOrientation = value.textureGradientOrientation;
        if (textureGradientOrientation != 0f)
        {
            ProtoWriter.WriteFieldHeader(0x11, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(textureGradientOrientation, dest);
        }
    }

    /// <summary>
    /// Reads a DataModelSwatch and is the mirror of Write. Scalars overwrite members, and nested
    /// colours and vectors are merged into the instances the target already has.
    /// </summary>
    private static DataModelSwatch Read(DataModelSwatch value, ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    // The swatch ID is an int varint here, unlike the string IDs used by groups
                    // and video metadata.
                    value.uniqueID = source.ReadInt32();
                    break;
                }
                case 2:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.textureUID = str;
                    break;
                }
                case 3:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.isVideo = source.ReadBoolean();
                    break;
                }
                case 4:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    // The existing colour is handed to the nested reader so that it can update it
                    // in place; a null result leaves the member unchanged.
                    SerializableColor color = value.color;
                    // The sub-item scope keeps the colour reader from running past its own bytes
                    // into the swatch's next fields.
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableColor result = Read(color, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.color = result;
                    break;
                }
                case 5:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    SerializableColor color2 = value.color2;
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableColor result = Read(color2, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.color2 = result;
                    break;
                }
                case 6:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    SerializableColor gradient = value.gradient;
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableColor result = Read(gradient, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.gradient = result;
                    break;
                }
                case 7:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    SerializableColor texGradient = value.texGradient;
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableColor result = Read(texGradient, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.texGradient = result;
                    break;
                }
                case 8:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    SerializableColor outlineColor = value.outlineColor;
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableColor result = Read(outlineColor, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.outlineColor = result;
                    break;
                }
                case 9:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    // Reads four fixed bytes. A repeated field 9 overwrites the earlier value.
                    value.outline = source.ReadSingle();
                    break;
                }
                case 10:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.bound = source.ReadSingle();
                    break;
                }
                case 11:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.textureBound = source.ReadSingle();
                    break;
                }
                case 12:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.gradientStyle = source.ReadSingle();
                    break;
                }
                case 13:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.textureGradientStyle = source.ReadSingle();
                    break;
                }
                case 14:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    // The vector sub-items follow the same pattern as the colours: merge into the
                    // existing object, then store it only if the result is not null.
                    SerializableVector2 textureScale = value.textureScale;
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableVector2 result = Read(textureScale, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.textureScale = result;
                    break;
                }
                case 15:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelSwatch target = value;
                    SerializableVector2 textureOffset = value.textureOffset;
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    SerializableVector2 result = Read(textureOffset, source);
                    ProtoReader.EndSubItem(token, source);
                    if (result == null)
                    {
                        break;
                    }
                    target.textureOffset = result;
                    break;
                }
                // Field 16 here matches the 0x10 header written for gradientOrientation.
                case 0x10:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.gradientOrientation = source.ReadSingle();
                    break;
                }
                // Field 17 matches the 0x11 header written for textureGradientOrientation.
                case 0x11:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    value.textureGradientOrientation = source.ReadSingle();
                    break;
                }
                // Unknown fields are skipped, but they still force the instance into existence.
                default:
                {
                    if (value == null)
                    {
                        DataModelSwatch created = new DataModelSwatch();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        // An empty message still produces a new, registered swatch, so the method never returns
        // null.
        if (value == null)
        {
            DataModelSwatch created = new DataModelSwatch();
            ProtoReader.NoteObject(created, source);
            value = created;
        }
        return value;
    }

    /// <summary>
    /// Writes a DataModelTag as three fields: text (1), userID (2) and languageCode (3). Null
    /// strings and a zero userID are omitted.
    /// </summary>
    private static void Write(DataModelTag value, ProtoWriter dest)
    {
        // Throws for any runtime type other than DataModelTag itself.
        if (value.GetType() != typeof(DataModelTag))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModelTag), value.GetType());
        }
        string text = value.text;
        if (text != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(text, dest);
        }
        int userID = value.userID;
        if (userID != 0)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteInt32(userID, dest);
        }
        string languageCode = value.languageCode;
        if (languageCode != null)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
            ProtoWriter.WriteString(languageCode, dest);
        }
    }

    /// <summary>
    /// Reads a DataModelTag, merging into value when one is given, and always returns a non-null
    /// instance.
    /// </summary>
    private static DataModelTag Read(DataModelTag value, ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                {
                    if (value == null)
                    {
                        DataModelTag created = new DataModelTag();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelTag target = value;
                    // A null string keeps the existing text rather than clearing it.
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.text = str;
                    break;
                }
                case 2:
                {
                    if (value == null)
                    {
                        DataModelTag created = new DataModelTag();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    // Varint-decoded; a later field 2 replaces an earlier one.
                    value.userID = source.ReadInt32();
                    break;
                }
                case 3:
                {
                    if (value == null)
                    {
                        DataModelTag created = new DataModelTag();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    DataModelTag target = value;
                    string str = source.ReadString();
                    if (str == null)
                    {
                        break;
                    }
                    target.languageCode = str;
                    break;
                }
                // Any field number other than 1 to 3 is skipped by its wire type.
                default:
                {
                    if (value == null)
                    {
                        DataModelTag created = new DataModelTag();
                        ProtoReader.NoteObject(created, source);
                        value = created;
                    }
                    source.SkipField();
                    break;
                }
            }
        }
        // A tag message with no fields yields a new, registered instance.
        if (value == null)
        {
            DataModelTag created = new DataModelTag();
            ProtoReader.NoteObject(created, source);
            value = created;
        }
        return value;
    }
}
