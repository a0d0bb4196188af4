public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Serializes one Item as a series of protocol-buffer fields numbered 1 to 10, in ascending
    /// order. The caller must already have written this Item's own field header and opened its
    /// sub-item, so this method emits only the body. Fields holding their zero or null value are
    /// left out entirely. The matching Read below consumes the same numbering, so the number
    /// attached to a member here and in Read must stay paired.
    /// </summary>
    private static void Write(global::DataModel.Item a, global::ProtoBuf.ProtoWriter b)
    {
        // Only an exact Item is accepted; a derived type would lose its extra members, so it is
        // rejected rather than written as a plain Item. Because GetType is called on the instance,
        // a null Item raises a NullReferenceException here before anything reaches the stream.
        if ((object)((object) a).GetType() != (object)typeof(global::DataModel.Item)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.Item), ((object) a).GetType());
        global::DataModel.SerializableVector3 fld0;
        // itemPosition is written only when present, as a length-prefixed nested message under
        // field 1. When it is null nothing is emitted, and on reading the Item keeps whatever
        // itemPosition it already had.
        if ((object) (fld0 = a.itemPosition) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.SubItemToken token1;
            // StartSubItem and EndSubItem bracket the nested write so the writer can fill in the
            // byte length that prefixes the String wire type. Every StartSubItem must be matched
            // by its own token's EndSubItem, in nesting order, or the length prefixes will be
            // wrong.
            token1 = global::ProtoBuf.ProtoWriter.StartSubItem(fld0, b);
            Write(fld0, b);
            global::ProtoBuf.ProtoWriter.EndSubItem(token1, b);
        }
        global::DataModel.ItemType fld1;
        // Default is not written at all. On reading, a missing field 2 leaves itemType as the
        // instance already held it, so a round trip gives back Default only if a fresh Item starts
        // with that value.
        if ((fld1 = a.itemType) != global::DataModel.ItemType.Default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, b);
            // Each enum member is mapped to an explicit wire number, so reordering or renumbering
            // members in the enum does not change stored data, as long as this table and the one
            // in Read stay in step. Example: Checkpoint is written as varint 18 whatever its
            // underlying enum value is.
            switch (fld1)
            {
                // This case is never reached, because the guard above already skips Default; it is
                // kept so the table lists every member from 0 to 25.
                case global::DataModel.ItemType.Default:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 0, b);
                    break;
                case global::DataModel.ItemType.Dropdown:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 1, b);
                    break;
                case global::DataModel.ItemType.Number:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 2, b);
                    break;
                case global::DataModel.ItemType.LongNumber:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 3, b);
                    break;
                case global::DataModel.ItemType.Text:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 4, b);
                    break;
                case global::DataModel.ItemType.LongText:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 5, b);
                    break;
                case global::DataModel.ItemType.Lock:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 6, b);
                    break;
                case global::DataModel.ItemType.Logic:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 7, b);
                    break;
                case global::DataModel.ItemType.Builtin:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 8, b);
                    break;
                case global::DataModel.ItemType.Container:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 9, b);
                    break;
                case global::DataModel.ItemType.AIOpponent:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 10, b);
                    break;
                case global::DataModel.ItemType.Banner:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 11, b);
                    break;
                case global::DataModel.ItemType.Decal:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 12, b);
                    break;
                case global::DataModel.ItemType.DecalSpot:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 13, b);
                    break;
                case global::DataModel.ItemType.Grid:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 14, b);
                    break;
                case global::DataModel.ItemType.LogoGrid:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 15, b);
                    break;
                case global::DataModel.ItemType.Block:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 16, b);
                    break;
                case global::DataModel.ItemType.TargetGrid:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 17, b);
                    break;
                case global::DataModel.ItemType.Checkpoint:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 18, b);
                    break;
                case global::DataModel.ItemType.Trigger:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 19, b);
                    break;
                case global::DataModel.ItemType.VariableTrigger:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 20, b);
                    break;
                case global::DataModel.ItemType.CircleTrigger:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 21, b);
                    break;
                case global::DataModel.ItemType.ResultTrigger:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 22, b);
                    break;
                case global::DataModel.ItemType.NumberGateImmediate:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 23, b);
                    break;
                case global::DataModel.ItemType.NumberGateEnd:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 24, b);
                    break;
                case global::DataModel.ItemType.TriggerSR:
                    global::ProtoBuf.ProtoWriter.WriteInt32((int) 25, b);
                    break;
                // A value that matches no named member, such as (ItemType)99, raises through
                // ThrowEnumException instead of being written as an arbitrary number. That throw
                // happens after field header 2 has already been emitted.
                default:
                    global::ProtoBuf.ProtoWriter.ThrowEnumException(b, fld1);
                    break;
            }
        }
        byte fld2;
        // itemData is a byte, so it always fits in a varint of one or two bytes. A value of 0 is
        // omitted, just like the zero checks on the fields that follow.
        if ((fld2 = a.itemData) != (byte) 0)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, b);
            global::ProtoBuf.ProtoWriter.WriteByte(fld2, b);
        }
        int fld3;
        // A zero itemValue is omitted. As standard protocol-buffer int32 encoding, a negative
        // value is written as a 10-byte varint. For example, -1 costs ten bytes, while 1 costs
        // one.
        if ((fld3 = a.itemValue) != (int) 0)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, b);
            global::ProtoBuf.ProtoWriter.WriteInt32(fld3, b);
        }
        global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> fld4;
        // itemAtoms is written as a repeated, unpacked field. Each element gets its own field-5
        // header and length prefix. A null list and an empty list both produce no bytes, so after
        // a round trip the reader cannot tell them apart.
        if ((object) (fld4 = a.itemAtoms) != null)
        {
            global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> scratch100 = fld4;
            // The list's struct enumerator is used directly, so changing the list while it is
            // being written raises InvalidOperationException on the next MoveNext.
            global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom>.Enumerator enumerator4 = scratch100.GetEnumerator();
            try
            {
                while (enumerator4.MoveNext())
                {
                    global::DataModel.DataModelGameKitAtom item100 = (global::DataModel.DataModelGameKitAtom) enumerator4.Current;
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, b);
                    global::ProtoBuf.SubItemToken token100;
                    token100 = global::ProtoBuf.ProtoWriter.StartSubItem(item100, b);
                    // Each atom's body is written by the DataModelGameKitAtom overload, nested
                    // inside its own sub-item bracket.
                    Write(item100, b);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token100, b);
                }
            }
            finally
            {
                // Disposing in finally keeps the enumerator cleanup on the exception path too, for
                // example when an element's write throws part-way through the list.
                enumerator4.Dispose();
            }
        }
        global::System.Collections.Generic.List<global::DataModel.ItemState> fld5;
        // itemStates follows the same repeated pattern under field 6. Each ItemState is written by
        // the ItemState overload further down, one header per element.
        if ((object) (fld5 = a.itemStates) != null)
        {
            global::System.Collections.Generic.List<global::DataModel.ItemState> scratch110 = fld5;
            global::System.Collections.Generic.List<global::DataModel.ItemState>.Enumerator enumerator5 = scratch110.GetEnumerator();
            try
            {
                while (enumerator5.MoveNext())
                {
                    global::DataModel.ItemState item110 = (global::DataModel.ItemState) enumerator5.Current;
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, b);
                    global::ProtoBuf.SubItemToken token110;
                    token110 = global::ProtoBuf.ProtoWriter.StartSubItem(item110, b);
                    Write(item110, b);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token110, b);
                }
            }
            finally
            {
                enumerator5.Dispose();
            }
        }
        global::DataModel.SerializableVector3 fld6;
        // itemRotation uses the same SerializableVector3 writer as itemPosition, but under field
        // 7. Swapping the two field numbers would silently swap position and rotation in stored
        // data.
        if ((object) (fld6 = a.itemRotation) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.SubItemToken token2;
            token2 = global::ProtoBuf.ProtoWriter.StartSubItem(fld6, b);
            Write(fld6, b);
            global::ProtoBuf.ProtoWriter.EndSubItem(token2, b);
        }
        int fld7;
        // An id of 0 is not written, so on reading an Item with id 0 keeps whatever id the target
        // instance already had.
        if ((fld7 = a.id) != (int) 0)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.Variant, b);
            global::ProtoBuf.ProtoWriter.WriteInt32(fld7, b);
        }
        string fld8;
        // Only a null name is skipped; an empty string is still written as a zero-length field 9,
        // and Read then assigns it.
        if ((object) (fld8 = a.name) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld8, b);
        }
        string fld9;
        // lookUID is the last field, number 10, stored as a UTF-8 length-prefixed string when not
        // null.
        if ((object) (fld9 = a.lookUID) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld9, b);
        }
    }

    /// <summary>
    /// Reads an Item body by looping over field headers until the reader reports 0, meaning the end
    /// of the current sub-item or stream. If a is null, an Item is created on the first field seen,
    /// or at the end for an empty body. Otherwise the fields read are merged into the given
    /// instance, and members absent from the data are left untouched.
    /// </summary>
    private static global::DataModel.Item Read(global::DataModel.Item a, global::ProtoBuf.ProtoReader b)
    {
        int fieldNumber;
        // Fields may arrive in any order and any number of times. Scalars take the last value
        // read, while repeated fields append.
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    // Every case repeats this lazy creation because any field may be the first one
                    // in the data. NoteObject registers the new instance with the reader as soon
                    // as it exists, before its nested members are read.
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld0_d = a;
                    global::ProtoBuf.SubItemToken token1;
                    token1 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                    // The current itemPosition is handed to the nested Read, so existing data can
                    // be read into rather than replaced. The result is assigned back only when it
                    // is non-null.
                    global::DataModel.SerializableVector3 part0 = Read(_fld0_d.itemPosition, b);
                    global::ProtoBuf.ProtoReader.EndSubItem(token1, b);
                    if ((object) part0 != null) _fld0_d.itemPosition = part0;
                    break;
                case 2:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld1_d = a;
                    // The varint is mapped back through the same 0–25 table as Write. An unknown
                    // number, such as 26 from data with a member this table lacks, raises rather
                    // than storing an unnamed enum value.
                    int itemTypeValue = b.ReadInt32();
                    switch (itemTypeValue)
                    {
                        case 0:
                            _fld1_d.itemType = global::DataModel.ItemType.Default;
                            break;
                        case 1:
                            _fld1_d.itemType = global::DataModel.ItemType.Dropdown;
                            break;
                        case 2:
                            _fld1_d.itemType = global::DataModel.ItemType.Number;
                            break;
                        case 3:
                            _fld1_d.itemType = global::DataModel.ItemType.LongNumber;
                            break;
                        case 4:
                            _fld1_d.itemType = global::DataModel.ItemType.Text;
                            break;
                        case 5:
                            _fld1_d.itemType = global::DataModel.ItemType.LongText;
                            break;
                        case 6:
                            _fld1_d.itemType = global::DataModel.ItemType.Lock;
                            break;
                        case 7:
                            _fld1_d.itemType = global::DataModel.ItemType.Logic;
                            break;
                        case 8:
                            _fld1_d.itemType = global::DataModel.ItemType.Builtin;
                            break;
                        case 9:
                            _fld1_d.itemType = global::DataModel.ItemType.Container;
                            break;
                        case 10:
                            _fld1_d.itemType = global::DataModel.ItemType.AIOpponent;
                            break;
                        case 11:
                            _fld1_d.itemType = global::DataModel.ItemType.Banner;
                            break;
                        case 12:
                            _fld1_d.itemType = global::DataModel.ItemType.Decal;
                            break;
                        case 13:
                            _fld1_d.itemType = global::DataModel.ItemType.DecalSpot;
                            break;
                        case 14:
                            _fld1_d.itemType = global::DataModel.ItemType.Grid;
                            break;
                        case 15:
                            _fld1_d.itemType = global::DataModel.ItemType.LogoGrid;
                            break;
                        case 16:
                            _fld1_d.itemType = global::DataModel.ItemType.Block;
                            break;
                        case 17:
                            _fld1_d.itemType = global::DataModel.ItemType.TargetGrid;
                            break;
                        case 18:
                            _fld1_d.itemType = global::DataModel.ItemType.Checkpoint;
                            break;
                        case 19:
                            _fld1_d.itemType = global::DataModel.ItemType.Trigger;
                            break;
                        case 20:
                            _fld1_d.itemType = global::DataModel.ItemType.VariableTrigger;
                            break;
                        case 21:
                            _fld1_d.itemType = global::DataModel.ItemType.CircleTrigger;
                            break;
                        case 22:
                            _fld1_d.itemType = global::DataModel.ItemType.ResultTrigger;
                            break;
                        case 23:
                            _fld1_d.itemType = global::DataModel.ItemType.NumberGateImmediate;
                            break;
                        case 24:
                            _fld1_d.itemType = global::DataModel.ItemType.NumberGateEnd;
                            break;
                        case 25:
                            _fld1_d.itemType = global::DataModel.ItemType.TriggerSR;
                            break;
                        default:
                            b.ThrowEnumException(typeof (global::DataModel.ItemType), itemTypeValue);
                            break;
                    }
                    break;
                case 3:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    // ReadByte fills itemData from the varint in field 3.
                    a.itemData = b.ReadByte();
                    break;
                case 4:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    a.itemValue = b.ReadInt32();
                    break;
                case 5:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld4_d = a;
                    // _fld4_t remembers the list the Item already had. If there was none, a new
                    // list is made to collect the elements.
                    global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> _fld4_v = _fld4_d.itemAtoms, _fld4_t = _fld4_v;
                    if (_fld4_v == null) _fld4_v = new global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom>();
                    // The header's field number is captured so TryReadFieldHeader below keeps
                    // consuming elements only while the next header is also field 5. It stops at
                    // the first different field and leaves that header for the outer loop.
                    fieldNumber = b.FieldNumber;
                    do
                    {
                        global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> scratch100 = _fld4_v;
                        global::ProtoBuf.SubItemToken token100 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                        // Each element is read into a fresh instance, because null is passed.
                        // Elements are appended, never replacing existing ones.
                        scratch100.Add(Read((global::DataModel.DataModelGameKitAtom) null, b));
                        global::ProtoBuf.ProtoReader.EndSubItem(token100, b);
                    } while (b.TryReadFieldHeader(fieldNumber));
                    // If the Item's own list was reused, the elements are already in it and no
                    // assignment is needed. A new list is assigned only when one had to be
                    // created. Example: an existing list of 2 atoms, followed by 3 atoms in the
                    // data, ends with 5 atoms. If field 5 appears again after other fields, this
                    // case runs again and appends further.
                    global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> part4 = ((object) _fld4_t == (object) _fld4_v) ? null : _fld4_v;
                    if (part4 != null)
                        _fld4_d.itemAtoms = part4;
                    break;
                case 6:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld5_d = a;
                    // itemStates is read with the same reuse-or-create-then-append steps as
                    // itemAtoms, but under field 6.
                    global::System.Collections.Generic.List<global::DataModel.ItemState> _fld5_v = _fld5_d.itemStates, _fld5_t = _fld5_v;
                    if (_fld5_v == null) _fld5_v = new global::System.Collections.Generic.List<global::DataModel.ItemState>();
                    fieldNumber = b.FieldNumber;
                    do
                    {
                        global::System.Collections.Generic.List<global::DataModel.ItemState> scratch110 = _fld5_v;
                        global::ProtoBuf.SubItemToken token110 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                        scratch110.Add(Read((global::DataModel.ItemState) null, b));
                        global::ProtoBuf.ProtoReader.EndSubItem(token110, b);
                    } while (b.TryReadFieldHeader(fieldNumber));
                    global::System.Collections.Generic.List<global::DataModel.ItemState> part5 = ((object) _fld5_t == (object) _fld5_v) ? null : _fld5_v;
                    if (part5 != null)
                        _fld5_d.itemStates = part5;
                    break;
                case 7:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld6_d = a;
                    global::ProtoBuf.SubItemToken token2 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                    // Rotation is read exactly like position, into the existing value, and
                    // assigned only when the nested Read returns non-null.
                    global::DataModel.SerializableVector3 part6 = Read(_fld6_d.itemRotation, b);
                    global::ProtoBuf.ProtoReader.EndSubItem(token2, b);
                    if ((object) part6 != null) _fld6_d.itemRotation = part6;
                    break;
                case 8:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    // The last id read wins if field 8 occurs more than once.
                    a.id = b.ReadInt32();
                    break;
                case 9:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld8_d = a;
                    // A non-null string replaces name. A zero-length field yields an empty string,
                    // which is also assigned.
                    string part8 = b.ReadString();
                    if (part8 != null) _fld8_d.name = part8;
                    break;
                case 10:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    global::DataModel.Item _fld9_d = a;
                    string part9 = b.ReadString();
                    if (part9 != null) _fld9_d.lookUID = part9;
                    break;
                // Unknown field numbers are skipped with SkipField according to their wire type,
                // so data with extra fields still loads, and those fields are dropped.
                default:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
                    b.SkipField();
                    break;
            }
        }
        // An empty body still produces a registered Item, so the caller never gets null back.
        if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.Item()), b);
        return a;
    }

    /// <summary>
    /// Serializes one ItemState as fields 1 to 4: title, description, colour as a nested message,
    /// and repeated atoms. Null members are omitted, and only an exact ItemState is accepted.
    /// </summary>
    private static void Write(global::DataModel.ItemState a, global::ProtoBuf.ProtoWriter b)
    {
        if ((object)((object) a).GetType() != (object)typeof(global::DataModel.ItemState)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.ItemState), ((object) a).GetType());
        string fld0;
        // title and description are written only when not null. An empty string still produces a
        // zero-length field.
        if ((object) (fld0 = a.title) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld0, b);
        }
        string fld1;
        if ((object) (fld1 = a.description) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld1, b);
        }
        global::DataModel.SerializableColor fld2;
        // colour is passed to the SerializableColor overload inside a sub-item bracket, under
        // field 3.
        if ((object) (fld2 = a.colour) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.SubItemToken token3;
            token3 = global::ProtoBuf.ProtoWriter.StartSubItem(fld2, b);
            Write(fld2, b);
            global::ProtoBuf.ProtoWriter.EndSubItem(token3, b);
        }
        global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> fld3;
        // Atoms use field 4 here, unlike field 5 in Item. Each overload's Read must match its own
        // Write, not the other type's.
        if ((object) (fld3 = a.itemAtoms) != null)
        {
            global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> scratch40 = fld3;
            global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom>.Enumerator enumerator3 = scratch40.GetEnumerator();
            try
            {
                while (enumerator3.MoveNext())
                {
                    global::DataModel.DataModelGameKitAtom item40 = (global::DataModel.DataModelGameKitAtom) enumerator3.Current;
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, b);
                    global::ProtoBuf.SubItemToken token40;
                    token40 = global::ProtoBuf.ProtoWriter.StartSubItem(item40, b);
                    Write(item40, b);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token40, b);
                }
            }
            finally
            {
                enumerator3.Dispose();
            }
        }
    }

    /// <summary>
    /// Reads an ItemState body with the same rules as the Item reader. It creates lazily when a is
    /// null, merges into an existing instance, appends to an existing atom list, and skips unknown
    /// fields.
    /// </summary>
    private static global::DataModel.ItemState Read(global::DataModel.ItemState a, global::ProtoBuf.ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.ItemState()), b);
                    global::DataModel.ItemState _fld0_d = a;
                    string part0 = b.ReadString();
                    if (part0 != null) _fld0_d.title = part0;
                    break;
                case 2:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.ItemState()), b);
                    global::DataModel.ItemState _fld1_d = a;
                    string part1 = b.ReadString();
                    if (part1 != null) _fld1_d.description = part1;
                    break;
                case 3:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.ItemState()), b);
                    global::DataModel.ItemState _fld2_d = a;
                    global::ProtoBuf.SubItemToken token2 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                    // The current colour is given to the nested Read and replaced only by a
                    // non-null result.
                    global::DataModel.SerializableColor part2 = Read(_fld2_d.colour, b);
                    global::ProtoBuf.ProtoReader.EndSubItem(token2, b);
                    if ((object) part2 != null) _fld2_d.colour = part2;
                    break;
                case 4:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.ItemState()), b);
                    global::DataModel.ItemState _fld3_d = a;
                    // The existing itemAtoms is kept in _fld3_t so the identity check after the
                    // loop can decide whether the property needs assigning.
                    global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> _fld3_v = _fld3_d.itemAtoms, _fld3_t = _fld3_v;
                    if (_fld3_v == null) _fld3_v = new global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom>();
                    // Consecutive field-4 headers are consumed in one pass. Any other header ends
                    // the loop and goes back to the outer switch.
                    fieldNumber = b.FieldNumber;
                    do
                    {
                        global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> scratch40 = _fld3_v;
                        global::ProtoBuf.SubItemToken token40 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                        scratch40.Add(Read((global::DataModel.DataModelGameKitAtom) null, b));
                        global::ProtoBuf.ProtoReader.EndSubItem(token40, b);
                    } while (b.TryReadFieldHeader(fieldNumber));
                    // The list is assigned only when it was created here. If the ItemState already
                    // had a list, the new atoms have already been appended to it.
                    global::System.Collections.Generic.List<global::DataModel.DataModelGameKitAtom> part3 = ((object) _fld3_t == (object) _fld3_v) ? null : _fld3_v;
                    if (part3 != null)
                        _fld3_d.itemAtoms = part3;
                    break;
                default:
                    if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.ItemState()), b);
                    b.SkipField();
                    break;
            }
        }
        // An ItemState with no fields in the data is still returned as a new, registered instance.
        if ((object) a == null) global::ProtoBuf.ProtoReader.NoteObject((object) (a = new global::DataModel.ItemState()), b);
        return a;
    }

    /// <summary>
    /// Writes an ItemType on its own, as field 1 holding the varint from the same 0–25 table.
    /// Unlike the inline write inside Item, Default is not skipped here, so it is written as 0.
    /// </summary>
    private static void Write(global::DataModel.ItemType a, global::ProtoBuf.ProtoWriter b)
    {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, b);
        switch (a)
        {
            case global::DataModel.ItemType.Default:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 0, b);
                break;
            case global::DataModel.ItemType.Dropdown:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 1, b);
                break;
            case global::DataModel.ItemType.Number:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 2, b);
                break;
            case global::DataModel.ItemType.LongNumber:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 3, b);
                break;
            case global::DataModel.ItemType.Text:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 4, b);
                break;
            case global::DataModel.ItemType.LongText:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 5, b);
                break;
            case global::DataModel.ItemType.Lock:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 6, b);
                break;
            case global::DataModel.ItemType.Logic:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 7, b);
                break;
            case global::DataModel.ItemType.Builtin:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 8, b);
                break;
            case global::DataModel.ItemType.Container:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 9, b);
                break;
            case global::DataModel.ItemType.AIOpponent:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 10, b);
                break;
            case global::DataModel.ItemType.Banner:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 11, b);
                break;
            case global::DataModel.ItemType.Decal:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 12, b);
                break;
            case global::DataModel.ItemType.DecalSpot:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 13, b);
                break;
            case global::DataModel.ItemType.Grid:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 14, b);
                break;
            case global::DataModel.ItemType.LogoGrid:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 15, b);
                break;
            case global::DataModel.ItemType.Block:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 16, b);
                break;
            case global::DataModel.ItemType.TargetGrid:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 17, b);
                break;
            case global::DataModel.ItemType.Checkpoint:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 18, b);
                break;
            case global::DataModel.ItemType.Trigger:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 19, b);
                break;
            case global::DataModel.ItemType.VariableTrigger:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 20, b);
                break;
            case global::DataModel.ItemType.CircleTrigger:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 21, b);
                break;
            case global::DataModel.ItemType.ResultTrigger:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 22, b);
                break;
            case global::DataModel.ItemType.NumberGateImmediate:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 23, b);
                break;
            case global::DataModel.ItemType.NumberGateEnd:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 24, b);
                break;
            case global::DataModel.ItemType.TriggerSR:
                global::ProtoBuf.ProtoWriter.WriteInt32((int) 25, b);
                break;
            default:
                // Any value outside the table raises, and field header 1 has already been written
                // at that point.
                global::ProtoBuf.ProtoWriter.ThrowEnumException(b, a);
                break;
        }
    }

    /// <summary>
    /// Reads only the varint value, not a field header, and maps it back through the 0–25 table.
    /// The result depends solely on the number read.
    /// </summary>
    private static global::DataModel.ItemType Read(global::DataModel.ItemType a, global::ProtoBuf.ProtoReader b)
    {
        // result starts as the enum's default. Every named case overwrites it, and an unknown
        // number goes to ThrowEnumException instead. For example, reading 7 returns Logic, and
        // reading 40 raises.
        global::DataModel.ItemType result = default(global::DataModel.ItemType);
        int value = b.ReadInt32();
        switch (value)
        {
            case 0:
                result = global::DataModel.ItemType.Default;
                break;
            case 1:
                result = global::DataModel.ItemType.Dropdown;
                break;
            case 2:
                result = global::DataModel.ItemType.Number;
                break;
            case 3:
                result = global::DataModel.ItemType.LongNumber;
                break;
            case 4:
                result = global::DataModel.ItemType.Text;
                break;
            case 5:
                result = global::DataModel.ItemType.LongText;
                break;
            case 6:
                result = global::DataModel.ItemType.Lock;
                break;
            case 7:
                result = global::DataModel.ItemType.Logic;
                break;
            case 8:
                result = global::DataModel.ItemType.Builtin;
                break;
            case 9:
                result = global::DataModel.ItemType.Container;
                break;
            case 10:
                result = global::DataModel.ItemType.AIOpponent;
                break;
            case 11:
                result = global::DataModel.ItemType.Banner;
                break;
            case 12:
                result = global::DataModel.ItemType.Decal;
                break;
            case 13:
                result = global::DataModel.ItemType.DecalSpot;
                break;
            case 14:
                result = global::DataModel.ItemType.Grid;
                break;
            case 15:
                result = global::DataModel.ItemType.LogoGrid;
                break;
            case 16:
                result = global::DataModel.ItemType.Block;
                break;
            case 17:
                result = global::DataModel.ItemType.TargetGrid;
                break;
            case 18:
                result = global::DataModel.ItemType.Checkpoint;
                break;
            case 19:
                result = global::DataModel.ItemType.Trigger;
                break;
            case 20:
                result = global::DataModel.ItemType.VariableTrigger;
                break;
            case 21:
                result = global::DataModel.ItemType.CircleTrigger;
                break;
            case 22:
                result = global::DataModel.ItemType.ResultTrigger;
                break;
            case 23:
                result = global::DataModel.ItemType.NumberGateImmediate;
                break;
            case 24:
                result = global::DataModel.ItemType.NumberGateEnd;
                break;
            case 25:
                result = global::DataModel.ItemType.TriggerSR;
                break;
            default:
                b.ThrowEnumException(typeof(global::DataModel.ItemType), value);
                break;
        }
        return result;
    }

    /// <summary>
    /// Serializes a DataModelAssessment as fields 1 to 6: three int32 varints and three strings.
    /// Zero integers and null strings are omitted, so a ChallengeId, UserId or ResultIndex of 0
    /// leaves no trace in the data.
    /// </summary>
    private static void Write(global::DataModel.DataModelAssessment a, global::ProtoBuf.ProtoWriter b)
    {
        // As with the other writers, only the exact DataModelAssessment type is accepted, and a
        // null instance fails on GetType before anything is written.
        if ((object)((object) a).GetType() != (object)typeof(global::DataModel.DataModelAssessment)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.DataModelAssessment), ((object) a).GetType());
        int fld0;
        if ((fld0 = a.ChallengeId) != (int) 0)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, b);
            global::ProtoBuf.ProtoWriter.WriteInt32(fld0, b);
        }
        int fld1;
        if ((fld1 = a.UserId) != (int) 0)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, b);
            global::ProtoBuf.ProtoWriter.WriteInt32(fld1, b);
        }
        string fld2;
        if ((object) (fld2 = a.DesignId) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld2, b);
        }
        int fld3;
        // A ResultIndex of 0 is omitted like any other zero int. Whoever reads it back sees 0 only
        // if the target starts with 0.
        if ((fld3 = a.ResultIndex) != (int) 0)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, b);
            global::ProtoBuf.ProtoWriter.WriteInt32(fld3, b);
        }
        string fld4;
        // Feedback and CurriculumName are written as UTF-8 strings under fields 5 and 6. An empty
        // string is kept as a zero-length field, while null is dropped.
        if ((object) (fld4 = a.Feedback) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld4, b);
        }
        string fld5;
        if ((object) (fld5 = a.CurriculumName) != null)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, b);
            global::ProtoBuf.ProtoWriter.WriteString(fld5, b);
        }
    }
}
