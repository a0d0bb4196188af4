using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using DataModel;

public sealed partial class DataModelSerializer : TypeModel {
    #region Read
    /// <summary>
    /// Decodes one DataModelUndoHistory from the reader's current message. It loops over field
    /// headers and dispatches on the field number, and it stops when ReadFieldHeader returns 0 at
    /// the end of the message or enclosing sub-item. When obj is null on entry, the instance is
    /// created lazily, either at the first field or after the loop. Enum fields are decoded into
    /// the two locals below and then copied onto obj.
    /// </summary>
    private static global::DataModel.DataModelUndoHistory Read(global::DataModel.DataModelUndoHistory obj, ProtoReader source) {
        // These locals hold the decoded enum values until they are assigned to obj. If a field
        // appears more than once, the later occurrence overwrites the earlier one, so the last
        // value wins.
        global::DataModel.UndoRedoType _actionType = default(global::DataModel.UndoRedoType);
        global::DataModel.PrecisionType _precisionType = default(global::DataModel.PrecisionType);
        int fieldNumber;
        // Field 10 has no case here. Any field-10 data, and any other unlisted number, falls
        // through to the default branch and is skipped.
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 1:
                    // Every case repeats this lazy creation so that obj exists before anything is
                    // stored on it. NoteObject registers the fresh instance with the reader.
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        // New items are appended to any list obj already holds. oldList remembers
                        // the original reference so the setter runs only when a new list had to be
                        // created.
                        List<global::DataModel.DataModelUndoRedoState> tmp = obj.serializedShapes, oldList = tmp;
                        if(tmp==null) tmp = new List<global::DataModel.DataModelUndoRedoState>();
                        // A repeated message field arrives as separate entries that share one
                        // field number. The do/while keeps consuming entries while
                        // TryReadFieldHeader sees that same number, so three consecutive field-1
                        // entries produce three items in a single pass. A later, non-adjacent
                        // field-1 entry re-enters this case and appends to the same list.
                        int listField = source.FieldNumber;
                        do {
                            // Each element is length-delimited. StartSubItem confines the reader
                            // to that element's bytes so the nested Read stops at the element's
                            // end. EndSubItem then returns the reader to the outer message.
                            List<global::DataModel.DataModelUndoRedoState> target = tmp; var tok = ProtoReader.StartSubItem(source);
                            // Passing null makes the nested Read build a new state object for
                            // every entry instead of reusing one.
                            global::DataModel.DataModelUndoRedoState item = Read((global::DataModel.DataModelUndoRedoState)null, source);
                            ProtoReader.EndSubItem(tok, source); target.Add(item);
                        } while (source.TryReadFieldHeader(listField));
                        // When the existing list was reused, the items were already added in
                        // place, so no assignment is needed.
                        if (tmp != oldList) obj.serializedShapes = tmp;
                    }
                    continue;
                case 2:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        // The action type is stored on the wire as a varint int32. Each accepted
                        // value, from 0 through 36, maps explicitly to one UndoRedoType member;
                        // for example, 4 becomes POSITION_CHANGE and 29 becomes COPY.
                        int actionValue = source.ReadInt32();
                        switch (actionValue) {
                            case 0:
                                _actionType = global::DataModel.UndoRedoType.STORE_ADD;
                                break;
                            case 1:
                                _actionType = global::DataModel.UndoRedoType.STORE_DELETE;
                                break;
                            case 2:
                                _actionType = global::DataModel.UndoRedoType.RESET_CAMERA;
                                break;
                            case 3:
                                _actionType = global::DataModel.UndoRedoType.SELECT;
                                break;
                            case 4:
                                _actionType = global::DataModel.UndoRedoType.POSITION_CHANGE;
                                break;
                            case 5:
                                _actionType = global::DataModel.UndoRedoType.ROTATE_CHANGE;
                                break;
                            case 6:
                                _actionType = global::DataModel.UndoRedoType.SCALE_CHANGE;
                                break;
                            case 7:
                                _actionType = global::DataModel.UndoRedoType.SHEAR_CHANGE;
                                break;
                            case 8:
                                _actionType = global::DataModel.UndoRedoType.DEPTH_MODIFIER_CHANGE;
                                break;
                            case 9:
                                _actionType = global::DataModel.UndoRedoType.GRADIENT_RAMP_CHANGE;
                                break;
                            case 10:
                                _actionType = global::DataModel.UndoRedoType.TEX_GRADIENT_RAMP_CHANGE;
                                break;
                            case 11:
                                _actionType = global::DataModel.UndoRedoType.OUTLINE_WIDTH_CHANGE;
                                break;
                            case 12:
                                _actionType = global::DataModel.UndoRedoType.SNAP_ROTATION_X_CHANGE;
                                break;
                            case 13:
                                _actionType = global::DataModel.UndoRedoType.SNAP_ROTATION_Y_CHANGE;
                                break;
                            case 14:
                                _actionType = global::DataModel.UndoRedoType.SNAP_ROTATION_Z_CHANGE;
                                break;
                            case 15:
                                _actionType = global::DataModel.UndoRedoType.SNAP_OFFSET_Z_CHANGE;
                                break;
                            case 16:
                                _actionType = global::DataModel.UndoRedoType.MOVE_FOREGROUND;
                                break;
                            case 17:
                                _actionType = global::DataModel.UndoRedoType.MOVE_BACKGROUND;
                                break;
                            case 18:
                                _actionType = global::DataModel.UndoRedoType.MOVE_UP;
                                break;
                            case 19:
                                _actionType = global::DataModel.UndoRedoType.MOVE_DOWN;
                                break;
                            case 20:
                                _actionType = global::DataModel.UndoRedoType.STORE_SHIFT;
                                break;
                            case 21:
                                _actionType = global::DataModel.UndoRedoType.ARRANGE;
                                break;
                            case 22:
                                _actionType = global::DataModel.UndoRedoType.METALLIC_CHANGE;
                                break;
                            case 23:
                                _actionType = global::DataModel.UndoRedoType.SMOOTHNESS_CHANGE;
                                break;
                            case 24:
                                _actionType = global::DataModel.UndoRedoType.NORMAL_STRENGTH_CHANGE;
                                break;
                            case 25:
                                _actionType = global::DataModel.UndoRedoType.MATCAP_CHANGE;
                                break;
                            case 26:
                                _actionType = global::DataModel.UndoRedoType.VERTICES_CHANGE;
                                break;
                            case 27:
                                _actionType = global::DataModel.UndoRedoType.ORIGIN_CHANGE;
                                break;
                            case 28:
                                _actionType = global::DataModel.UndoRedoType.UVS_CHANGE;
                                break;
                            case 29:
                                _actionType = global::DataModel.UndoRedoType.COPY;
                                break;
                            case 30:
                                _actionType = global::DataModel.UndoRedoType.PASTE;
                                break;
                            case 31:
                                _actionType = global::DataModel.UndoRedoType.TOGGLE_ASPECT_LOCK;
                                break;
                            case 32:
                                _actionType = global::DataModel.UndoRedoType.NOTATION_CHANGE;
                                break;
                            case 33:
                                _actionType = global::DataModel.UndoRedoType.BEZIER_CHANGE;
                                break;
                            case 34:
                                _actionType = global::DataModel.UndoRedoType.HSV;
                                break;
                            case 35:
                                _actionType = global::DataModel.UndoRedoType.COLOR_PICKER_CHANGE;
                                break;
                            case 36:
                                _actionType = global::DataModel.UndoRedoType.COLOR_VAR_CHANGE;
                                break;
                            default:
                                // Any value outside 0 through 36, such as 37 or a negative number,
                                // is passed to ThrowEnumException along with the enum type.
                                source.ThrowEnumException(typeof(global::DataModel.UndoRedoType), actionValue);
                                break;
                        }
                    }
                    // The assignment runs after the switch, so obj receives whichever member the
                    // wire value selected.
                    obj.actionType = _actionType;
                    continue;
                case 3:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    // BclHelpers reads the DateTime in protobuf-net's own encoding for BCL types,
                    // so the writing side must use the matching helper.
                    obj.modificationDate = ProtoBuf.BclHelpers.ReadDateTime(source);
                    continue;
                case 4:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        string tmp = source.ReadString();
                        // A null result leaves any existing parentUID untouched.
                        if(tmp!=null) obj.parentUID = tmp;
                    }
                    continue;
                case 5:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        // The repeated int32 field accepts both encodings. When the wire type is
                        // String, the values come as one packed, length-delimited block. Otherwise
                        // each value carries its own header.
                        List<int> tmp = obj.relatedShapeIDs, oldIds = tmp;
                        if(tmp==null) tmp = new List<int>();
                        if (source.WireType != ProtoBuf.WireType.String) {
                            // This is the unpacked form: one varint per entry. The loop continues
                            // while the next header repeats the same field number.
                            int idField = source.FieldNumber;
                            do {
                                tmp.Add(source.ReadInt32());
                            } while (source.TryReadFieldHeader(idField));
                        } else {
                            // This is the packed form. The sub-item bounds the block, and
                            // HasSubValue reports whether bytes remain in it; a block holding
                            // three varints therefore yields three Add calls.
                            var tok = ProtoReader.StartSubItem(source);
                            while (ProtoReader.HasSubValue(ProtoBuf.WireType.Variant, source)) {
                                    tmp.Add(source.ReadInt32());                            }
                            ProtoReader.EndSubItem(tok, source);
                        }
                        // As with serializedShapes, the list is assigned back only when a new one
                        // was created.
                        if (tmp != oldIds) obj.relatedShapeIDs = tmp;
                    }
                    continue;
                case 6:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        // The current cameraPos is handed to the nested Read. The result replaces
                        // the stored value only when it is non-null, so an existing vector is kept
                        // otherwise.
                        global::DataModel.SerializableVector3 tmp = obj.cameraPos;
                        var tok = ProtoReader.StartSubItem(source);
                        global::DataModel.SerializableVector3 cameraPos = Read(tmp, source);
                        ProtoReader.EndSubItem(tok, source);
                        if(cameraPos!=null) obj.cameraPos = cameraPos;
                    }
                    continue;
                case 7:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        global::DataModel.SerializableVector3 tmp = obj.cameraDir;
                        var tok = ProtoReader.StartSubItem(source);
                        // cameraDir follows the same pattern as cameraPos.
                        global::DataModel.SerializableVector3 cameraDir = Read(tmp, source);
                        ProtoReader.EndSubItem(tok, source);
                        if(cameraDir!=null) obj.cameraDir = cameraDir;
                    }
                    continue;
                case 8:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        string tmp = source.ReadString();
                        if(tmp!=null) obj.username = tmp;
                    }
                    continue;
                case 9:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    // The boolean arrives as a varint.
                    obj.resizeMode = source.ReadBoolean();
                    continue;
                case 11:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    {
                        // Precision values 0 through 5 map directly to Float0 through Float5; for
                        // example, 3 becomes Float3. Any other value goes to ThrowEnumException.
                        int precisionValue = source.ReadInt32();
                        switch (precisionValue) {
                            case 0:
                                _precisionType = global::DataModel.PrecisionType.Float0;
                                break;
                            case 1:
                                _precisionType = global::DataModel.PrecisionType.Float1;
                                break;
                            case 2:
                                _precisionType = global::DataModel.PrecisionType.Float2;
                                break;
                            case 3:
                                _precisionType = global::DataModel.PrecisionType.Float3;
                                break;
                            case 4:
                                _precisionType = global::DataModel.PrecisionType.Float4;
                                break;
                            case 5:
                                _precisionType = global::DataModel.PrecisionType.Float5;
                                break;
                            default:
                                source.ThrowEnumException(typeof(global::DataModel.PrecisionType), precisionValue);
                                break;
                        }
                    }
                    obj.precisionType = _precisionType;
                    continue;
                default:
                    // Unknown field numbers, field 10 among them, are skipped instead of rejected,
                    // so a message with extra fields still loads. obj is created here too, so a
                    // message that contains only unknown fields still yields an object.
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
                    source.SkipField();
                    continue;
            }
        }
        // A message with no fields at all, read with a null obj, still returns a new default
        // instance rather than null.
        if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistory(), source);
        return obj;
    }


    /// <summary>
    /// Serializes a DataModelUndoHistoryList as repeated field 1, with one length-delimited
    /// sub-item for each history entry. This layout is the one the Read overload below consumes.
    /// </summary>
    private static void Write(global::DataModel.DataModelUndoHistoryList obj, ProtoWriter dest) {
        // Only the exact type is accepted. An instance of a derived class is reported through
        // ThrowUnexpectedSubtype instead of being written with this layout.
        if (obj.GetType() != typeof(global::DataModel.DataModelUndoHistoryList)) TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelUndoHistoryList), obj.GetType());
        var list = obj.undoHistory;
        // A null list writes nothing, so the output carries no field 1.
        if(list!=null) {
        List<global::DataModel.DataModelUndoHistory>.Enumerator en = list.GetEnumerator();
        while (en.MoveNext()) { ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            // StartSubItem and EndSubItem bracket the nested Write so that the length prefix
            // covers exactly that element's bytes.
            var tok = ProtoWriter.StartSubItem(en.Current, dest);
            Write((en.Current), dest);
            ProtoWriter.EndSubItem(tok, dest);
        }}
    }

    /// <summary>
    /// Reads what the Write above produces. It loops over headers until the end of the message and
    /// decodes each field-1 run into undoHistory; all other fields are skipped.
    /// </summary>
    private static global::DataModel.DataModelUndoHistoryList Read(global::DataModel.DataModelUndoHistoryList obj, ProtoReader source) {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0) {
            switch (fieldNumber) {
                case 1:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistoryList(), source);
                    {
                        // Entries are appended to any existing undoHistory. The setter runs only
                        // if a new list was created.
                        List<global::DataModel.DataModelUndoHistory> tmp = obj.undoHistory, oldList = tmp;
                        if(tmp==null) tmp = new List<global::DataModel.DataModelUndoHistory>();
                        int listField = source.FieldNumber;
                        do {
                            List<global::DataModel.DataModelUndoHistory> target = tmp; var tok = ProtoReader.StartSubItem(source);
                            // Each entry is decoded by the DataModelUndoHistory Read overload with
                            // a null seed, so every list item is a distinct new object.
                            global::DataModel.DataModelUndoHistory item = Read((global::DataModel.DataModelUndoHistory)null, source);
                            ProtoReader.EndSubItem(tok, source); target.Add(item);
                        } while (source.TryReadFieldHeader(listField));
                        if (tmp != oldList) obj.undoHistory = tmp;
                    }
                    continue;
                default:
                    if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistoryList(), source);
                    source.SkipField();
                    continue;
            }
        }
        // An empty message with a null obj still produces an instance rather than null.
        if(obj==null) ProtoReader.NoteObject(obj = new global::DataModel.DataModelUndoHistoryList(), source);
        return obj;
    }

    #endregion

    #region Write
    /// <summary>
    /// Serializes a DataKeyframe field by field. Numeric fields are written only when they are
    /// non-zero, and reference fields only when they are non-null, so omitted fields read back as
    /// the reader's defaults. Floats use Fixed32, which is four bytes after the header.
    /// </summary>
    private static void Write(global::DataModel.DataKeyframe obj, ProtoWriter dest) {
        // A derived DataKeyframe instance is rejected rather than written with the base layout.
        if (obj.GetType() != typeof(global::DataModel.DataKeyframe)) TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataKeyframe), obj.GetType());
        // A time of 0 is omitted, and so is -0f, because -0f != 0 is false. NaN compares unequal
        // to 0 and is therefore written. For example, time 1.5f costs five bytes: one header byte
        // (field 1 shifted left by 3, with wire type 5, gives 13) plus four data bytes.
        float time=obj.time; if(time!=0) { ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(time, dest); }

        // The field numbers define the wire format. Renumbering any of these fields would break
        // data that has already been stored.
        float positionX=obj.positionX; if(positionX!=0) { ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(positionX, dest); }

        float positionY=obj.positionY; if(positionY!=0) { ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(positionY, dest); }

        float rotation=obj.rotation; if(rotation!=0) { ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(rotation, dest); }

        float scaleX=obj.scaleX; if(scaleX!=0) { ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(scaleX, dest); }

        float scaleY=obj.scaleY; if(scaleY!=0) { ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(scaleY, dest); }

        float shearX=obj.shearX; if(shearX!=0) { ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(shearX, dest); }

        float shearY=obj.shearY; if(shearY!=0) { ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(shearY, dest); }

        // Colors are nested messages. Each is length-delimited and is written by the
        // SerializableColor Write overload between StartSubItem and EndSubItem.
        global::DataModel.SerializableColor colorPrimary=obj.colorPrimary; if(colorPrimary!=null) { ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.String, dest);
        // Each tok lives inside its own if block, so reusing the name for every sub-item is legal
        // C#.
        var tok = ProtoWriter.StartSubItem(colorPrimary,dest); Write(colorPrimary, dest);
        ProtoWriter.EndSubItem(tok,dest); }

        global::DataModel.SerializableColor colorSecondary=obj.colorSecondary; if(colorSecondary!=null) { ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.String, dest);
        var tok = ProtoWriter.StartSubItem(colorSecondary,dest); Write(colorSecondary, dest);
        ProtoWriter.EndSubItem(tok,dest); }

        global::DataModel.SerializableColor colorOutline=obj.colorOutline; if(colorOutline!=null) { ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.String, dest);
        var tok = ProtoWriter.StartSubItem(colorOutline,dest); Write(colorOutline, dest);
        ProtoWriter.EndSubItem(tok,dest); }

        global::DataModel.SerializableColor colorGradient=obj.colorGradient; if(colorGradient!=null) { ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.String, dest);
        var tok = ProtoWriter.StartSubItem(colorGradient,dest); Write(colorGradient, dest);
        ProtoWriter.EndSubItem(tok,dest); }

        global::DataModel.SerializableColor colorTexGradient=obj.colorTexGradient; if(colorTexGradient!=null) { ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.String, dest);
        var tok = ProtoWriter.StartSubItem(colorTexGradient,dest); Write(colorTexGradient, dest);
        ProtoWriter.EndSubItem(tok,dest); }

        // From field 16 upward, the header takes two varint bytes instead of one, because 16
        // shifted left by 3 is 128. gradRamp therefore costs six bytes when it is written.
        float texScaleX=obj.texScaleX; if(texScaleX!=0) { ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(texScaleX, dest); }

        float texScaleY=obj.texScaleY; if(texScaleY!=0) { ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(texScaleY, dest); }

        float gradRamp=obj.gradRamp; if(gradRamp!=0) { ProtoWriter.WriteFieldHeader(16, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(gradRamp, dest); }

        float gradTexRamp=obj.gradTexRamp; if(gradTexRamp!=0) { ProtoWriter.WriteFieldHeader(17, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(gradTexRamp, dest); }

        float outlineWidth=obj.outlineWidth; if(outlineWidth!=0) { ProtoWriter.WriteFieldHeader(18, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(outlineWidth, dest); }

        float texOffsetX=obj.texOffsetX; if(texOffsetX!=0) { ProtoWriter.WriteFieldHeader(19, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(texOffsetX, dest); }

        float texOffsetY=obj.texOffsetY; if(texOffsetY!=0) { ProtoWriter.WriteFieldHeader(20, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(texOffsetY, dest); }

        // positionZ uses field 21, while positionX and positionY use fields 2 and 3. The numbers
        // follow the order in which fields were added, not the axes.
        float positionZ=obj.positionZ; if(positionZ!=0) { ProtoWriter.WriteFieldHeader(21, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(positionZ, dest); }

        float scaleZ=obj.scaleZ; if(scaleZ!=0) { ProtoWriter.WriteFieldHeader(22, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(scaleZ, dest); }

        // modifierParams is written unpacked, with its own field-23 header for every float.
        // Elements are not tested against zero, so a 0 entry is still written. A null or empty
        // list writes nothing. For example, [0, 2.5] produces two entries of six bytes each: two
        // header bytes (23 shifted left by 3, plus 5, gives 189) and four data bytes.
        var list=obj.modifierParams;
        if(list!=null) {
        List<float>.Enumerator en = list.GetEnumerator();
        while (en.MoveNext()) { ProtoWriter.WriteFieldHeader(23, ProtoBuf.WireType.Fixed32, dest);
            ProtoWriter.WriteSingle((en.Current), dest);
        }}
        // The snap fields, fields 24 through 27, follow the same rule: they are omitted when zero.
        float snapRotationX=obj.snapRotationX; if(snapRotationX!=0) { ProtoWriter.WriteFieldHeader(24, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(snapRotationX, dest); }

        float snapRotationY=obj.snapRotationY; if(snapRotationY!=0) { ProtoWriter.WriteFieldHeader(25, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(snapRotationY, dest); }

        float snapRotationZ=obj.snapRotationZ; if(snapRotationZ!=0) { ProtoWriter.WriteFieldHeader(26, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(snapRotationZ, dest); }

        float snapOffsetZ=obj.snapOffsetZ; if(snapOffsetZ!=0) { ProtoWriter.WriteFieldHeader(27, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(snapOffsetZ, dest); }

        // metallic, smoothness and normalStrength are also skipped at zero, so a reader sees a
        // genuine 0 and an absent field as the same value.
        float metallic=obj.metallic; if(metallic!=0) { ProtoWriter.WriteFieldHeader(28, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(metallic, dest); }

        float smoothness=obj.smoothness; if(smoothness!=0) { ProtoWriter.WriteFieldHeader(29, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(smoothness, dest); }

        float normalStrength=obj.normalStrength; if(normalStrength!=0) { ProtoWriter.WriteFieldHeader(30, ProtoBuf.WireType.Fixed32, dest);
        ProtoWriter.WriteSingle(normalStrength, dest); }

        // Each matrix is written as a length-delimited sub-item by the SerializableMatrix Write
        // overload, and only when the matrix is non-null.
        global::DataModel.SerializableMatrix extraTransformMatrix=obj.extraTransformMatrix; if(extraTransformMatrix!=null) { ProtoWriter.WriteFieldHeader(31, ProtoBuf.WireType.String, dest);
        var tok = ProtoWriter.StartSubItem(extraTransformMatrix, dest); Write(extraTransformMatrix, dest);
        ProtoWriter.EndSubItem(tok, dest); }

        global::DataModel.SerializableMatrix totalTransformMatrix=obj.totalTransformMatrix; if(totalTransformMatrix!=null) { ProtoWriter.WriteFieldHeader(32, ProtoBuf.WireType.String, dest);
        var tok = ProtoWriter.StartSubItem(totalTransformMatrix, dest); Write(totalTransformMatrix, dest);
        ProtoWriter.EndSubItem(tok, dest); }

        // matcap is the only int field here, encoded as a varint and skipped when zero. Under the
        // protobuf varint rules, a negative value takes ten bytes.
        int matcap=obj.matcap; if(matcap!=0) { ProtoWriter.WriteFieldHeader(33, ProtoBuf.WireType.Variant, dest);
        ProtoWriter.WriteInt32(matcap, dest); }

    }
    #endregion
}
