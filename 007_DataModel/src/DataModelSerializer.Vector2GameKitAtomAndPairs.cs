public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel {
    /// <summary>
    /// Writes a SerializableVector2 as the body of a protobuf message, with x as field 1 and y as
    /// field 2, both as fixed 32-bit floats. The caller writes the enclosing header and opens and
    /// closes the sub-item. obj must be non-null, because GetType is called on it before anything
    /// is written.
    /// </summary>
    private static void Write(global::DataModel.SerializableVector2 obj, global::ProtoBuf.ProtoWriter dest)
    {
        // An instance of a derived type is rejected with an exception instead of being written as
        // if it were the base type, so any extra state a subclass carries is not dropped without
        // notice.
        if( obj.GetType() != typeof(global::DataModel.SerializableVector2) ) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.SerializableVector2), obj.GetType());

        // A zero component is skipped entirely, so the vector (0, 3) emits only field 2. Because
        // -0.0 compares equal to 0 it is skipped as well, while NaN compares unequal to everything
        // and is written.
        float tmp4 = obj.x;
        if(tmp4 != default(float))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(tmp4, dest);
        }
        float tmp5 = obj.y;
        if(tmp5 != default(float))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(tmp5, dest);
        }
    }

    /// <summary>
    /// Reads fields until ReadFieldHeader returns zero at the end of the current message, merging
    /// them into obj. A non-null obj keeps every component the stream does not carry. Since Write
    /// omits zeros, reading a stored (0, 3) onto an existing (5, 5) gives (5, 3), not (0, 3).
    /// </summary>
    private static global::DataModel.SerializableVector2 Read(global::DataModel.SerializableVector2 obj, global::ProtoBuf.ProtoReader source)
    {
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1: {
                // The instance is created lazily on the first field and registered with the reader
                // through NoteObject. This way a null obj becomes a fresh object before any member
                // is assigned to it.
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.SerializableVector2(), source);
                obj.x = source.ReadSingle();
                break;
            }
            case 2: {
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.SerializableVector2(), source);
                obj.y = source.ReadSingle();
                break;
            }
            // Unknown field numbers are consumed with SkipField so the loop stays aligned with the
            // stream. The object is created first, so even a message made only of unknown fields
            // yields an instance.
            default: { if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.SerializableVector2(), source); source.SkipField(); break; }
        }
        // An empty message leaves obj null after the loop. Creating it here means the method
        // returns a vector with default components rather than null.
        if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.SerializableVector2(), source);
        return obj;
    }
    /// <summary>
    /// Writes a MeshType as field 1 with a varint wire number. Each member has its own fixed
    /// number: the five shapes Box through Cone use 0 to 4, and the remaining members use 100 to
    /// 117, ending with Lamp at 117. Read relies on the same table, so changing a number here
    /// breaks data already stored.
    /// </summary>
    private static void Write(global::DataModel.MeshType obj, global::ProtoBuf.ProtoWriter dest)
    {
        // The header is written unconditionally, so even Box, which maps to 0, is emitted. The
        // enum field inside DataModelGameKitAtom behaves differently and omits its default.
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest);
        switch((obj))
        {
            case global::DataModel.MeshType.Box: global::ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
            case global::DataModel.MeshType.Cylinder: global::ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
            case global::DataModel.MeshType.Sphere: global::ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
            case global::DataModel.MeshType.Quad: global::ProtoBuf.ProtoWriter.WriteInt32(3, dest); break;
            case global::DataModel.MeshType.Cone: global::ProtoBuf.ProtoWriter.WriteInt32(4, dest); break;
            case global::DataModel.MeshType.HeroHair: global::ProtoBuf.ProtoWriter.WriteInt32(100, dest); break;
            case global::DataModel.MeshType.HeroEye: global::ProtoBuf.ProtoWriter.WriteInt32(101, dest); break;
            case global::DataModel.MeshType.HeroNose: global::ProtoBuf.ProtoWriter.WriteInt32(102, dest); break;
            case global::DataModel.MeshType.HeroMouth: global::ProtoBuf.ProtoWriter.WriteInt32(103, dest); break;
            case global::DataModel.MeshType.HeroEar: global::ProtoBuf.ProtoWriter.WriteInt32(104, dest); break;
            case global::DataModel.MeshType.HeroBeard: global::ProtoBuf.ProtoWriter.WriteInt32(105, dest); break;
            case global::DataModel.MeshType.HeroHead: global::ProtoBuf.ProtoWriter.WriteInt32(106, dest); break;
            case global::DataModel.MeshType.HeroCostume: global::ProtoBuf.ProtoWriter.WriteInt32(107, dest); break;
            case global::DataModel.MeshType.HeroBack: global::ProtoBuf.ProtoWriter.WriteInt32(108, dest); break;
            case global::DataModel.MeshType.HeroRightHand: global::ProtoBuf.ProtoWriter.WriteInt32(109, dest); break;
            case global::DataModel.MeshType.HeroBase: global::ProtoBuf.ProtoWriter.WriteInt32(110, dest); break;
            case global::DataModel.MeshType.HeroAura: global::ProtoBuf.ProtoWriter.WriteInt32(111, dest); break;
            case global::DataModel.MeshType.HeroPose: global::ProtoBuf.ProtoWriter.WriteInt32(112, dest); break;
            case global::DataModel.MeshType.HeroSkin: global::ProtoBuf.ProtoWriter.WriteInt32(113, dest); break;
            case global::DataModel.MeshType.HeroLeftHand: global::ProtoBuf.ProtoWriter.WriteInt32(114, dest); break;
            case global::DataModel.MeshType.HeroLook: global::ProtoBuf.ProtoWriter.WriteInt32(115, dest); break;
            case global::DataModel.MeshType.HeroSound: global::ProtoBuf.ProtoWriter.WriteInt32(116, dest); break;
            case global::DataModel.MeshType.Lamp: global::ProtoBuf.ProtoWriter.WriteInt32(117, dest); break;
            // A value with no case, such as an arbitrary integer cast to MeshType, throws instead
            // of being written with an invented number.
            default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, obj); break;
        }
    }

    /// <summary>
    /// Reads one varint from the current position and maps it back through the same table Write
    /// uses. It does not read a field header itself. The result starts at the enum default and is
    /// set only by a matching case.
    /// </summary>
    private static global::DataModel.MeshType Read(global::DataModel.MeshType obj, global::ProtoBuf.ProtoReader source)
    {
        global::DataModel.MeshType result = default(global::DataModel.MeshType);
        // For example, a stored 109 becomes HeroRightHand. A number from 5 to 99, a negative
        // number or a number above 117 has no case and throws through ThrowEnumException.
        int token = source.ReadInt32();
        switch(token)
        {
            case 0: result = global::DataModel.MeshType.Box; break;
            case 1: result = global::DataModel.MeshType.Cylinder; break;
            case 2: result = global::DataModel.MeshType.Sphere; break;
            case 3: result = global::DataModel.MeshType.Quad; break;
            case 4: result = global::DataModel.MeshType.Cone; break;
            case 100: result = global::DataModel.MeshType.HeroHair; break;
            case 101: result = global::DataModel.MeshType.HeroEye; break;
            case 102: result = global::DataModel.MeshType.HeroNose; break;
            case 103: result = global::DataModel.MeshType.HeroMouth; break;
            case 104: result = global::DataModel.MeshType.HeroEar; break;
            case 105: result = global::DataModel.MeshType.HeroBeard; break;
            case 106: result = global::DataModel.MeshType.HeroHead; break;
            case 107: result = global::DataModel.MeshType.HeroCostume; break;
            case 108: result = global::DataModel.MeshType.HeroBack; break;
            case 109: result = global::DataModel.MeshType.HeroRightHand; break;
            case 110: result = global::DataModel.MeshType.HeroBase; break;
            case 111: result = global::DataModel.MeshType.HeroAura; break;
            case 112: result = global::DataModel.MeshType.HeroPose; break;
            case 113: result = global::DataModel.MeshType.HeroSkin; break;
            case 114: result = global::DataModel.MeshType.HeroLeftHand; break;
            case 115: result = global::DataModel.MeshType.HeroLook; break;
            case 116: result = global::DataModel.MeshType.HeroSound; break;
            case 117: result = global::DataModel.MeshType.Lamp; break;
            default: source.ThrowEnumException(typeof(global::DataModel.MeshType), token); break;
        }
        return result;
    }
    /// <summary>
    /// Writes a string-to-string pair as a two-field message, with the key as field 1 and the value
    /// as field 2, both length-delimited strings. A null key or value is omitted rather than
    /// written. An empty string is not null, so it is still written.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, string> obj, global::ProtoBuf.ProtoWriter dest)
    {
        string tmp4 = obj.Key;
        if(tmp4 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp4, dest);
        }
        string tmp5 = obj.Value;
        if(tmp5 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp5, dest);
        }
    }

    /// <summary>
    /// KeyValuePair is immutable, so the key and value are gathered into locals seeded from the
    /// incoming pair, and a new pair is built at the end. A field absent from the stream keeps the
    /// incoming key or value. Starting from default(KeyValuePair) with a message that carries only
    /// field 2 = "a", the result is (null, "a").
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, string> Read(global::System.Collections.Generic.KeyValuePair<string, string> obj, global::ProtoBuf.ProtoReader source)
    {
        string key = obj.Key;
        string value = obj.Value;
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1:
                string tmp6;
                tmp6 = source.ReadString();
                // A null result from ReadString never overwrites a key already held; the same
                // check guards the value below.
                if((object)tmp6 != null) key = tmp6;
                break;
            case 2:
                string tmp7;
                tmp7 = source.ReadString();
                if((object)tmp7 != null) value = tmp7;
                break;
            // Unknown fields are skipped, so extra fields in a pair message do not stop the key
            // and value from being read.
            default: source.SkipField(); break;
        }
        obj = new global::System.Collections.Generic.KeyValuePair<string, string>(key, value);
        return obj;
    }
    /// <summary>
    /// Writes a DataModelGameKitAtom as a message of up to eight fields: type (1), str (2), i (3),
    /// f (4), the SerializableVector3 members v0, v1 and v2 (5 to 7), and str2 (8). Every field
    /// equal to its default is left out, so an atom with only a non-default type and i set emits
    /// just two fields. As with the vector, obj must be non-null and exactly this type.
    /// </summary>
    private static void Write(global::DataModel.DataModelGameKitAtom obj, global::ProtoBuf.ProtoWriter dest)
    {
        if( obj.GetType() != typeof(global::DataModel.DataModelGameKitAtom) ) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelGameKitAtom), obj.GetType());

        global::DataModel.DataModelGameKitDataType tmp4 = obj.type;
        // Whichever enum member has the underlying value zero is the default and is not written.
        // Reading it back therefore depends on the value the target object already holds, not on
        // the stream.
        if((tmp4) != default(global::DataModel.DataModelGameKitDataType))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest);
            // The wire numbers 0 to 9, for STRING through DICTIONARY, form a fixed table that the
            // case 1 branch of Read mirrors. Adding a member to the enum needs a case in both
            // places; otherwise writing it throws.
            switch((tmp4))
            {
                case global::DataModel.DataModelGameKitDataType.STRING: global::ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
                case global::DataModel.DataModelGameKitDataType.INT: global::ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
                case global::DataModel.DataModelGameKitDataType.FLOAT: global::ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
                case global::DataModel.DataModelGameKitDataType.VECTOR2: global::ProtoBuf.ProtoWriter.WriteInt32(3, dest); break;
                case global::DataModel.DataModelGameKitDataType.VECTOR3: global::ProtoBuf.ProtoWriter.WriteInt32(4, dest); break;
                case global::DataModel.DataModelGameKitDataType.VECTOR4: global::ProtoBuf.ProtoWriter.WriteInt32(5, dest); break;
                case global::DataModel.DataModelGameKitDataType.COLOR: global::ProtoBuf.ProtoWriter.WriteInt32(6, dest); break;
                case global::DataModel.DataModelGameKitDataType.LABELS: global::ProtoBuf.ProtoWriter.WriteInt32(7, dest); break;
                case global::DataModel.DataModelGameKitDataType.ARRAY: global::ProtoBuf.ProtoWriter.WriteInt32(8, dest); break;
                case global::DataModel.DataModelGameKitDataType.DICTIONARY: global::ProtoBuf.ProtoWriter.WriteInt32(9, dest); break;
                default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, tmp4); break;
            }
        }
        string tmp5 = obj.str;
        if(tmp5 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp5, dest);
        }
        int tmp6 = obj.i;
        // i is encoded with WriteInt32 as a plain varint, which takes ten bytes for any negative
        // number under protobuf encoding. Zero is omitted.
        if(tmp6 != default(int))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, dest);
            global::ProtoBuf.ProtoWriter.WriteInt32(tmp6, dest);
        }
        float tmp7 = obj.f;
        if(tmp7 != default(float))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Fixed32, dest);
            global::ProtoBuf.ProtoWriter.WriteSingle(tmp7, dest);
        }
        // Each vector is a nested message. The length-delimited header announces the field,
        // StartSubItem opens the nested block, the SerializableVector3 Write overload fills it,
        // and EndSubItem closes it using the token from that same StartSubItem. The pairs must
        // match and close before the next field starts. A null vector writes nothing, not even an
        // empty message.
        global::DataModel.SerializableVector3 tmp8 = obj.v0;
        if((object)tmp8 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp8, dest);
            Write(tmp8, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        global::DataModel.SerializableVector3 tmp9 = obj.v1;
        if((object)tmp9 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp9, dest);
            Write(tmp9, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        global::DataModel.SerializableVector3 tmp10 = obj.v2;
        if((object)tmp10 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp10, dest);
            Write(tmp10, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        string tmp11 = obj.str2;
        if(tmp11 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp11, dest);
        }
    }

    /// <summary>
    /// Reads an atom by merging fields into obj until the message ends. Fields missing from the
    /// stream keep the values obj already had, including any that Write left out for being default.
    /// A null obj is created on the first field, or after the loop if there is none, so the result
    /// is never null.
    /// </summary>
    private static global::DataModel.DataModelGameKitAtom Read(global::DataModel.DataModelGameKitAtom obj, global::ProtoBuf.ProtoReader source)
    {
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1:
                // tmp12 starts at the enum default and the switch sets it from the wire number, so
                // a stored 3 becomes VECTOR2. A number outside 0 to 9 throws before type is
                // assigned, leaving obj.type unchanged.
                global::DataModel.DataModelGameKitDataType tmp12 = default(global::DataModel.DataModelGameKitDataType);
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                int token = source.ReadInt32();
                switch(token)
                {
                    case 0: tmp12 = global::DataModel.DataModelGameKitDataType.STRING; break;
                    case 1: tmp12 = global::DataModel.DataModelGameKitDataType.INT; break;
                    case 2: tmp12 = global::DataModel.DataModelGameKitDataType.FLOAT; break;
                    case 3: tmp12 = global::DataModel.DataModelGameKitDataType.VECTOR2; break;
                    case 4: tmp12 = global::DataModel.DataModelGameKitDataType.VECTOR3; break;
                    case 5: tmp12 = global::DataModel.DataModelGameKitDataType.VECTOR4; break;
                    case 6: tmp12 = global::DataModel.DataModelGameKitDataType.COLOR; break;
                    case 7: tmp12 = global::DataModel.DataModelGameKitDataType.LABELS; break;
                    case 8: tmp12 = global::DataModel.DataModelGameKitDataType.ARRAY; break;
                    case 9: tmp12 = global::DataModel.DataModelGameKitDataType.DICTIONARY; break;
                    default: source.ThrowEnumException(typeof(global::DataModel.DataModelGameKitDataType), token); break;
                }
                obj.type = tmp12;
                break;
            case 2:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                string tmp13;
                tmp13 = source.ReadString();
                if((object)tmp13 != null) obj.str = tmp13;
                break;
            case 3:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                obj.i = source.ReadInt32();
                break;
            case 4:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                obj.f = source.ReadSingle();
                break;
            case 5:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                global::DataModel.SerializableVector3 tmp14;
                tmp14 = obj.v0;
                // The current v0 is passed into the SerializableVector3 Read overload, so the
                // nested message merges into it rather than replacing it. StartSubItem bounds that
                // call to the nested length, so it stops at the end of the vector and not at the
                // end of the atom. v0 is replaced only when the result is non-null; fields 6 and 7
                // follow the same pattern for v1 and v2.
                global::ProtoBuf.SubItemToken token15 = global::ProtoBuf.ProtoReader.StartSubItem(source);
                tmp14 = Read(tmp14, source);
                global::ProtoBuf.ProtoReader.EndSubItem(token15, source);
                if((object)tmp14 != null) obj.v0 = tmp14;
                break;
            case 6:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                global::DataModel.SerializableVector3 tmp16;
                tmp16 = obj.v1;
                global::ProtoBuf.SubItemToken token17 = global::ProtoBuf.ProtoReader.StartSubItem(source);
                tmp16 = Read(tmp16, source);
                global::ProtoBuf.ProtoReader.EndSubItem(token17, source);
                if((object)tmp16 != null) obj.v1 = tmp16;
                break;
            case 7:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                global::DataModel.SerializableVector3 tmp18;
                tmp18 = obj.v2;
                global::ProtoBuf.SubItemToken token19 = global::ProtoBuf.ProtoReader.StartSubItem(source);
                tmp18 = Read(tmp18, source);
                global::ProtoBuf.ProtoReader.EndSubItem(token19, source);
                if((object)tmp18 != null) obj.v2 = tmp18;
                break;
            case 8:
                if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
                string tmp20;
                tmp20 = source.ReadString();
                // As with str, a null read result leaves str2 as it was.
                if((object)tmp20 != null) obj.str2 = tmp20;
                break;
            // Unknown fields are skipped after making sure the atom exists, so newer fields in
            // stored data do not break reading.
            default: { if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source); source.SkipField(); break; }
        }
        if(obj ==null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::DataModel.DataModelGameKitAtom(), source);
        return obj;
    }
    /// <summary>
    /// Writes a SketchRecordType as field 1, mapping its eight members to the wire numbers 0 to 7,
    /// with PATH as 0 and HIG as 7. The header is always written, even for the member mapped to 0,
    /// and a value outside the table throws.
    /// </summary>
    private static void Write(global::DataModel.SketchRecordType obj, global::ProtoBuf.ProtoWriter dest)
    {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest);
        switch((obj))
        {
            case global::DataModel.SketchRecordType.PATH: global::ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
            case global::DataModel.SketchRecordType.LAYER: global::ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
            case global::DataModel.SketchRecordType.NODE: global::ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
            case global::DataModel.SketchRecordType.PROCEDURE: global::ProtoBuf.ProtoWriter.WriteInt32(3, dest); break;
            case global::DataModel.SketchRecordType.REPLACEMENT_RULE: global::ProtoBuf.ProtoWriter.WriteInt32(4, dest); break;
            case global::DataModel.SketchRecordType.VISIBILITY: global::ProtoBuf.ProtoWriter.WriteInt32(5, dest); break;
            case global::DataModel.SketchRecordType.PARAMSET: global::ProtoBuf.ProtoWriter.WriteInt32(6, dest); break;
            case global::DataModel.SketchRecordType.HIG: global::ProtoBuf.ProtoWriter.WriteInt32(7, dest); break;
            default: global::ProtoBuf.ProtoWriter.ThrowEnumException(dest, obj); break;
        }
    }

    /// <summary>
    /// Reads one varint at the current position, without reading a header, and maps it back through
    /// the same table. For example, 4 gives REPLACEMENT_RULE, while 8 or any negative number
    /// throws.
    /// </summary>
    private static global::DataModel.SketchRecordType Read(global::DataModel.SketchRecordType obj, global::ProtoBuf.ProtoReader source)
    {
        global::DataModel.SketchRecordType result = default(global::DataModel.SketchRecordType);
        int token = source.ReadInt32();
        switch(token)
        {
            case 0: result = global::DataModel.SketchRecordType.PATH; break;
            case 1: result = global::DataModel.SketchRecordType.LAYER; break;
            case 2: result = global::DataModel.SketchRecordType.NODE; break;
            case 3: result = global::DataModel.SketchRecordType.PROCEDURE; break;
            case 4: result = global::DataModel.SketchRecordType.REPLACEMENT_RULE; break;
            case 5: result = global::DataModel.SketchRecordType.VISIBILITY; break;
            case 6: result = global::DataModel.SketchRecordType.PARAMSET; break;
            case 7: result = global::DataModel.SketchRecordType.HIG; break;
            default: source.ThrowEnumException(typeof(global::DataModel.SketchRecordType), token); break;
        }
        return result;
    }
    /// <summary>
    /// Writes a pair with a string key and a PositionChangeContainer value. The key is field 1 as a
    /// string. The value is field 2, a nested message written by the PositionChangeContainer Write
    /// overload between StartSubItem and EndSubItem. A null key or a null value is omitted.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.PositionChangeContainer> obj, global::ProtoBuf.ProtoWriter dest)
    {
        string tmp22 = obj.Key;
        if(tmp22 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp22, dest);
        }
        global::DataModel.PositionChangeContainer tmp23 = obj.Value;
        if((object)tmp23 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp23, dest);
            Write(tmp23, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }

    /// <summary>
    /// Seeds the key and value from the incoming pair, then rebuilds the immutable pair at the end.
    /// The incoming container is handed to the container's Read overload, so stored fields merge
    /// into it, and the value is replaced only by a non-null result.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::DataModel.PositionChangeContainer> Read(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.PositionChangeContainer> obj, global::ProtoBuf.ProtoReader source)
    {
        string key = obj.Key;
        global::DataModel.PositionChangeContainer value = obj.Value;
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1: 
                string tmp21;
                tmp21 = source.ReadString();
                if((object)tmp21 != null) key = tmp21;
                break;
            case 2: 
                global::DataModel.PositionChangeContainer tmp22;
                tmp22 = value;
                // The sub-item bounds keep the container read from running past the pair message
                // into the next one.
                global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                tmp22 = Read(tmp22, source);
                global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                if((object)tmp22 != null) value = tmp22;
                break;
            default: source.SkipField(); break;
        }
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::DataModel.PositionChangeContainer>(key, value);
        return obj;
    }
    /// <summary>
    /// Uses the same layout as the PositionChangeContainer pair: the key as string field 1 and the
    /// NodeInfoContainer as nested field 2. A null key or a null value is omitted.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer> obj, global::ProtoBuf.ProtoWriter dest)
    {
        string tmp25 = obj.Key;
        if(tmp25 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp25, dest);
        }
        global::DataModel.NodeInfoContainer tmp26 = obj.Value;
        if((object)tmp26 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp26, dest);
            Write(tmp26, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }

    /// <summary>
    /// Mirrors the other container pairs: absent fields keep the incoming key and value, and field
    /// 2 merges into the existing container through its Read overload before a new pair is built.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer> Read(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer> obj, global::ProtoBuf.ProtoReader source)
    {
        string key = obj.Key;
        global::DataModel.NodeInfoContainer value = obj.Value;
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1: 
                string tmp24;
                tmp24 = source.ReadString();
                if((object)tmp24 != null) key = tmp24;
                break;
            case 2: 
                global::DataModel.NodeInfoContainer tmp25;
                tmp25 = value;
                global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                tmp25 = Read(tmp25, source);
                global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                if((object)tmp25 != null) value = tmp25;
                break;
            default: source.SkipField(); break;
        }
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer>(key, value);
        return obj;
    }
    /// <summary>
    /// Writes an int-to-bool pair with both fields always emitted, so a zero key and a false value
    /// are still written. For (0, false) that comes to four bytes: one header byte and one varint
    /// byte for each field.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<int, bool> obj, global::ProtoBuf.ProtoWriter dest)
    {
        int tmp27 = obj.Key;
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest);
        global::ProtoBuf.ProtoWriter.WriteInt32(tmp27, dest);

        bool tmp28 = obj.Value;
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest);
        global::ProtoBuf.ProtoWriter.WriteBoolean(tmp28, dest);
    }

    /// <summary>
    /// Seeds key and value from the incoming pair and overwrites only the fields the stream
    /// carries. Starting from the default pair, a message with only field 2 = true yields (0,
    /// true). Since Write emits both fields, data from Write always sets both.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<int, bool> Read(global::System.Collections.Generic.KeyValuePair<int, bool> obj, global::ProtoBuf.ProtoReader source)
    {
        int key = obj.Key;
        bool value = obj.Value;
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1: key = source.ReadInt32(); break;
            case 2: value = source.ReadBoolean(); break;
            default: source.SkipField(); break;
        }
        obj = new global::System.Collections.Generic.KeyValuePair<int, bool>(key, value);
        return obj;
    }
    /// <summary>
    /// Writes a string key as field 1 and a GraphNodeInfoContainer as nested field 2, using the
    /// same sub-item bracketing and null omission as the other container pairs.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> obj, global::ProtoBuf.ProtoWriter dest)
    {
        string tmp30 = obj.Key;
        if(tmp30 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp30, dest);
        }
        global::DataModel.GraphNodeInfoContainer tmp31 = obj.Value;
        if((object)tmp31 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp31, dest);
            Write(tmp31, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }

    /// <summary>
    /// Reads in the same merge style: the key is replaced only by a non-null string, the value
    /// merges into the incoming container, and unknown fields are skipped.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> Read(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> obj, global::ProtoBuf.ProtoReader source)
    {
        string key = obj.Key;
        global::DataModel.GraphNodeInfoContainer value = obj.Value;
        int num; while((num = source.ReadFieldHeader()) > 0) switch(num)
        {
            case 1: 
                string tmp29;
                tmp29 = source.ReadString();
                if((object)tmp29 != null) key = tmp29;
                break;
            case 2: 
                global::DataModel.GraphNodeInfoContainer tmp30;
                tmp30 = value;
                global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                tmp30 = Read(tmp30, source);
                global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                if((object)tmp30 != null) value = tmp30;
                break;
            default: source.SkipField(); break;
        }
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer>(key, value);
        return obj;
    }
    /// <summary>
    /// Writes a string key as field 1 and a GraphEdgeInfoContainer as nested field 2. Either part
    /// is left out when null, so a pair with a null value writes only its key.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer> obj, global::ProtoBuf.ProtoWriter dest)
    {
        string tmp32 = obj.Key;
        if(tmp32 != default(string))
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(tmp32, dest);
        }
        global::DataModel.GraphEdgeInfoContainer tmp33 = obj.Value;
        if((object)tmp33 != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(tmp33, dest);
            Write(tmp33, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }
}
