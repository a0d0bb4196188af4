/*
 * Converts a shape-list container and its undo-history entries to and from the protobuf wire
 * format through protobuf-net's ProtoWriter and ProtoReader. The writers emit each non-null member
 * under a fixed field number and send nested objects to the matching Write overloads of this
 * partial class. The list reader loops over field headers and creates the target object the first
 * time any field appears. It gathers runs of the same field number into the existing collections,
 * so repeated fields append instead of replacing.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Field numbers 1 through 6 here must match the cases in the Read below. A null member is
    /// skipped entirely, and so is an empty collection because its loop writes nothing, so Read
    /// leaves that member as it found it.
    /// </summary>
    private static void Write(DataModel.DataModelShapeBaseList obj, ProtoWriter dest)
    {
        // Only the exact type is accepted. A derived instance throws instead of being written as
        // the base type.
        if (obj.GetType() != typeof(DataModel.DataModelShapeBaseList))
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelShapeBaseList), obj.GetType());
        if (obj.serializedShapes != null) {
            List<DataModel.DataModelShapeBase>.Enumerator enumerator = obj.serializedShapes.GetEnumerator();
            while (enumerator.MoveNext()) {
                DataModel.DataModelShapeBase val = enumerator.Current;

                // Each element gets its own header, so the list goes out as repeated
                // length-delimited entries (WireType.String), not as one packed block.
                ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
                // StartSubItem reserves the nested message's length prefix. The token must go back
                // to EndSubItem after the nested Write, which fills in that length, so these three
                // calls must stay in this order.
                SubItemToken token = ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        if (obj.undoHistory != null) {
            List<DataModel.DataModelUndoHistory>.Enumerator enumerator2 = obj.undoHistory.GetEnumerator();
            while (enumerator2.MoveNext()) {
                DataModel.DataModelUndoHistory val2 = enumerator2.Current;

                ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                SubItemToken token2 = ProtoWriter.StartSubItem(val2, dest);
                Write(val2, dest);
                ProtoWriter.EndSubItem(token2, dest);
            }
        }
        // Only null is skipped here, so an empty byte array still writes a header with zero
        // length.
        if (obj.compressedUndoHistory != null) {
            ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
            ProtoWriter.WriteBytes(obj.compressedUndoHistory, dest);
        }
        if (obj.animations != null) {
            List<DataModel.DataModelAnimation>.Enumerator enumerator3 = obj.animations.GetEnumerator();
            while (enumerator3.MoveNext()) {
                DataModel.DataModelAnimation val3 = enumerator3.Current;

                ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
                SubItemToken token3 = ProtoWriter.StartSubItem(val3, dest);
                Write(val3, dest);
                ProtoWriter.EndSubItem(token3, dest);
            }
        }
        if (obj.presentationItems != null) {
            List<DataModel.DataModelPresentationItem>.Enumerator enumerator4 = obj.presentationItems.GetEnumerator();
            while (enumerator4.MoveNext()) {
                DataModel.DataModelPresentationItem val4 = enumerator4.Current;

                ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
                SubItemToken token4 = ProtoWriter.StartSubItem(val4, dest);
                Write(val4, dest);
                ProtoWriter.EndSubItem(token4, dest);
            }
        }
        // Each dictionary entry becomes its own field-6 sub-message carrying the key/value pair,
        // written in the dictionary's enumeration order.
        if (obj.SketchMeshes != null) {
            Dictionary<string, DataModel.SerializableSurfaceData>.Enumerator enumerator5 = obj.SketchMeshes.GetEnumerator();
            while (enumerator5.MoveNext()) {
                KeyValuePair<string, DataModel.SerializableSurfaceData> kvp = enumerator5.Current;

                ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
                SubItemToken token5 = ProtoWriter.StartSubItem(null, dest);
                Write(kvp, dest);
                ProtoWriter.EndSubItem(token5, dest);
            }
        }
    }

    /// <summary>
    /// The obj argument may be null. The object is then created on the first field, or at the end
    /// if the stream is empty, so the result is never null. NoteObject registers each new instance
    /// with the reader right after construction, before any of its fields are filled.
    /// </summary>
    private static DataModel.DataModelShapeBaseList Read(DataModel.DataModelShapeBaseList obj, ProtoReader source)
    {
        int field;
        // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
        // loop.
        while ((field = source.ReadFieldHeader()) > 0) {
            switch (field) {
                case 1: {
                        if (obj == null) {
                            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                            ProtoReader.NoteObject(created, source);
                            obj = created;
                        }
                        DataModel.DataModelShapeBaseList target = obj;
                        List<DataModel.DataModelShapeBase> list = target.serializedShapes;
                        // The original reference is kept so the field is assigned only when a new
                        // list had to be created. An existing list is appended to in place.
                        List<DataModel.DataModelShapeBase> originalList = list;
                        if (list == null) {
                            list = new List<DataModel.DataModelShapeBase>();
                        }
                        // TryReadFieldHeader consumes the next header only if it has this same
                        // number, so a run of consecutive entries is read in one pass. For
                        // example, the headers 1, 1, 2, 1 give two shapes here, then case 2, and
                        // then this case again, which adds a third shape to the same list.
                        field = source.FieldNumber;
                        do {
                            SubItemToken token = ProtoReader.StartSubItem(source);
                            // Passing null makes the nested reader build a fresh shape for every
                            // entry.
                            DataModel.DataModelShapeBase item = Read((DataModel.DataModelShapeBase)null, source);
                            ProtoReader.EndSubItem(token, source);
                            list.Add(item);
                        }
                        while (source.TryReadFieldHeader(field));
                        if (originalList == list) {
                            continue;
                        }
                        target.serializedShapes = list;
                        continue;
                    }
                case 2: {
                        if (obj == null) {
                            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                            ProtoReader.NoteObject(created, source);
                            obj = created;
                        }
                        DataModel.DataModelShapeBaseList target = obj;
                        List<DataModel.DataModelUndoHistory> list2 = target.undoHistory;
                        List<DataModel.DataModelUndoHistory> originalList2 = list2;
                        if (list2 == null) {
                            list2 = new List<DataModel.DataModelUndoHistory>();
                        }
                        field = source.FieldNumber;
                        do {
                            SubItemToken token2 = ProtoReader.StartSubItem(source);
                            DataModel.DataModelUndoHistory item2 = Read((DataModel.DataModelUndoHistory)null, source);
                            ProtoReader.EndSubItem(token2, source);
                            list2.Add(item2);
                        }
                        while (source.TryReadFieldHeader(field));
                        if (originalList2 == list2) {
                            continue;
                        }
                        target.undoHistory = list2;
                        continue;
                    }
                case 3: {
                        if (obj == null) {
                            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                            ProtoReader.NoteObject(created, source);
                            obj = created;
                        }
                        DataModel.DataModelShapeBaseList target = obj;
                        // AppendBytes concatenates onto any bytes already present. If
                        // compressedUndoHistory already holds 3 bytes and the field carries 5, the
                        // result has 8. A repeated field 3 concatenates the same way.
                        byte[] bytes = ProtoReader.AppendBytes(obj.compressedUndoHistory, source);
                        if (bytes != null) {
                            target.compressedUndoHistory = bytes;
                        }
                        continue;
                    }
                case 4: {
                        if (obj == null) {
                            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                            ProtoReader.NoteObject(created, source);
                            obj = created;
                        }
                        DataModel.DataModelShapeBaseList target = obj;
                        List<DataModel.DataModelAnimation> list3 = target.animations;
                        List<DataModel.DataModelAnimation> originalList3 = list3;
                        if (list3 == null) {
                            list3 = new List<DataModel.DataModelAnimation>();
                        }
                        // Field is re-read from the reader so the run check below compares against
                        // the animation field number.
                        field = source.FieldNumber;
                        do {
                            SubItemToken token3 = ProtoReader.StartSubItem(source);
                            DataModel.DataModelAnimation item3 = Read((DataModel.DataModelAnimation)null, source);
                            ProtoReader.EndSubItem(token3, source);
                            list3.Add(item3);
                        }
                        while (source.TryReadFieldHeader(field));
                        if (originalList3 == list3) {
                            continue;
                        }
                        target.animations = list3;
                        continue;
                    }
                case 5: {
                        if (obj == null) {
                            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                            ProtoReader.NoteObject(created, source);
                            obj = created;
                        }
                        DataModel.DataModelShapeBaseList target = obj;
                        List<DataModel.DataModelPresentationItem> list4 = target.presentationItems;
                        List<DataModel.DataModelPresentationItem> originalList4 = list4;
                        if (list4 == null) {
                            list4 = new List<DataModel.DataModelPresentationItem>();
                        }
                        // Same run-gathering pattern as the shape list, for field 5 presentation
                        // items.
                        field = source.FieldNumber;
                        do {
                            SubItemToken token4 = ProtoReader.StartSubItem(source);
                            DataModel.DataModelPresentationItem item4 = Read((DataModel.DataModelPresentationItem)null, source);
                            ProtoReader.EndSubItem(token4, source);
                            list4.Add(item4);
                        }
                        while (source.TryReadFieldHeader(field));
                        if (originalList4 == list4) {
                            continue;
                        }
                        target.presentationItems = list4;
                        continue;
                    }
                case 6: {
                        if (obj == null) {
                            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                            ProtoReader.NoteObject(created, source);
                            obj = created;
                        }
                        DataModel.DataModelShapeBaseList target = obj;
                        Dictionary<string, DataModel.SerializableSurfaceData> dictionary = target.SketchMeshes;
                        Dictionary<string, DataModel.SerializableSurfaceData> originalDictionary = dictionary;
                        if (dictionary == null) {
                            dictionary = new Dictionary<string, DataModel.SerializableSurfaceData>();
                        }
                        // Entries are gathered in the same run loop as the lists, but they are
                        // inserted by key below.
                        field = source.FieldNumber;
                        do {
                            SubItemToken token5 = ProtoReader.StartSubItem(source);
                            // The default pair is passed as the starting value, and the nested
                            // reader returns the filled pair.
                            KeyValuePair<string, DataModel.SerializableSurfaceData> item5 = Read(default(KeyValuePair<string, DataModel.SerializableSurfaceData>), source);
                            ProtoReader.EndSubItem(token5, source);
                            // Dictionary.Add throws on a key that is already present. That covers
                            // a key repeated in the stream as well as a key already in a
                            // pre-filled SketchMeshes.
                            dictionary.Add(item5.Key, item5.Value);
                        }
                        while (source.TryReadFieldHeader(field));
                        if (originalDictionary != dictionary) {
                            target.SketchMeshes = dictionary;
                        }
                        continue;
                    }
            }
            // An unrecognised field number still forces the object to exist. SkipField then
            // discards that field's payload so parsing resumes at the next header.
            if (obj == null) {
                DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
                ProtoReader.NoteObject(created, source);
                obj = created;
            }
            source.SkipField();
        }
        // An empty message still produces a new instance instead of null.
        if (obj == null) {
            DataModel.DataModelShapeBaseList created = new DataModel.DataModelShapeBaseList();
            ProtoReader.NoteObject(created, source);
            obj = created;
        }
        return obj;
    }

    /// <summary>
    /// Defaults are omitted: null references, false, and enum value 0. The exception is
    /// modificationDate, which is written in every case. Field 10 is not written by this method.
    /// </summary>
    private static void Write(DataModel.DataModelUndoHistory obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(DataModel.DataModelUndoHistory))
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelUndoHistory), obj.GetType());
        // Here the member holds undo/redo states, still under field 1 as repeated sub-messages.
        if (obj.serializedShapes != null) {
            List<DataModel.DataModelUndoRedoState>.Enumerator enumerator = obj.serializedShapes.GetEnumerator();
            while (enumerator.MoveNext()) {
                DataModel.DataModelUndoRedoState val = enumerator.Current;

                ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
                SubItemToken token = ProtoWriter.StartSubItem(val, dest);
                Write(val, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        // A zero action is left out. Any other value must fall in 0..36 or ThrowEnumException is
        // raised. For example, a value of 40 cast to UndoRedoType throws instead of being written.
        if (obj.actionType != 0) {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            DataModel.UndoRedoType enumVal = obj.actionType;
            int actionValue = (int)enumVal;
            if (actionValue >= 0 && actionValue <= 36) {
                ProtoWriter.WriteInt32(actionValue, dest);
            } else {
                ProtoWriter.ThrowEnumException(dest, enumVal);
            }
        }
        // This is written even when it holds the default DateTime, as a length-delimited
        // sub-message produced by BclHelpers.
        ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
        BclHelpers.WriteDateTime(obj.modificationDate, dest);
        if (obj.parentUID != null) {
            ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
            ProtoWriter.WriteString(obj.parentUID, dest);
        }
        // Ids are written unpacked, one Variant header per id. As usual for int32 varints, a
        // negative id takes ten bytes.
        if (obj.relatedShapeIDs != null) {
            List<int>.Enumerator enumerator2 = obj.relatedShapeIDs.GetEnumerator();
            while (enumerator2.MoveNext()) {
                int val2 = enumerator2.Current;

                ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
                ProtoWriter.WriteInt32(val2, dest);
            }
        }
        // The camera position and direction are nested messages, each wrapped in its own sub-item
        // token.
        if (obj.cameraPos != null) {
            ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
            SubItemToken token2 = ProtoWriter.StartSubItem(obj.cameraPos, dest);
            Write(obj.cameraPos, dest);
            ProtoWriter.EndSubItem(token2, dest);
        }
        if (obj.cameraDir != null) {
            ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
            SubItemToken token3 = ProtoWriter.StartSubItem(obj.cameraDir, dest);
            Write(obj.cameraDir, dest);
            ProtoWriter.EndSubItem(token3, dest);
        }
        if (obj.username != null) {
            ProtoWriter.WriteFieldHeader(8, WireType.String, dest);
            ProtoWriter.WriteString(obj.username, dest);
        }
        // Only true is written. False is the omitted default.
        if (obj.resizeMode) {
            ProtoWriter.WriteFieldHeader(9, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(obj.resizeMode, dest);
        }
        // Precision uses field 11 and accepts only 1..5 on output, since 0 is skipped by the outer
        // check. Anything outside 0..5 throws through ThrowEnumException.
        if (obj.precisionType != 0) {
            ProtoWriter.WriteFieldHeader(11, WireType.Variant, dest);
            DataModel.PrecisionType enumVal2 = obj.precisionType;
            int precisionValue = (int)enumVal2;
            if (precisionValue >= 0 && precisionValue <= 5) {
                ProtoWriter.WriteInt32(precisionValue, dest);
            } else {
                ProtoWriter.ThrowEnumException(dest, enumVal2);
            }
        }
    }
}
