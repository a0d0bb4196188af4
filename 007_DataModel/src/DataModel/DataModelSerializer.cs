/*
 * Reads and writes the data model's types in protocol-buffer wire format through protobuf-net's
 * ProtoReader and ProtoWriter. Each type's Write emits only fields that differ from their
 * defaults. Each type's Read loops over field headers, creates the instance when the first field
 * arrives and merges nested messages into any value already present. Nested messages and list or
 * dictionary entries are framed by StartSubItem/EndSubItem token pairs, which must stay matched.
 * SketchRecordActionGeneric and its subclasses share one message: the subclass payload is written
 * as a nested field ahead of the base fields, and Read picks the subclass from that field's
 * number.
 */
using DataModel;
  public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel {
    #pragma warning disable CS0169, IDE0049
/// <summary>
/// Builds or fills an MEPlanetStars from the current message. The instance is allocated only when a
/// field header arrives, or at the end if the message is empty. NoteObject registers it with the
/// reader before any member is set. Unknown field numbers are skipped, so data carrying extra
/// fields still loads.
/// </summary>
private static MEPlanetStars Read(MEPlanetStars __type, global::ProtoBuf.ProtoReader reader) {
  int fieldNumber;
  // ReadFieldHeader returns 0 at the end of the enclosing sub-item or stream, which ends the loop;
  // every case must consume its field's payload, or the next header is misread.
  while((fieldNumber = reader.ReadFieldHeader()) > 0) { switch(fieldNumber) {
    case 1:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new MEPlanetStars(), reader);
      __type.starCount = reader.ReadInt32();
      break;
    case 2:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new MEPlanetStars(), reader);
      __type.starSquash = reader.ReadSingle();
      break;
    case 3:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new MEPlanetStars(), reader);
      var __tmp1 = __type;
      // SerializableColor
      var __val2 = __type.backgroundColour;
      var __tok3 = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      // The current background colour is passed in so the nested Read can fill it in place; the
      // member is replaced only when a non-null result comes back.
      var __newobj4 = Read(__val2, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tok3, reader);
      if(__newobj4 is not null) __tmp1.backgroundColour = __newobj4;
      break;
    case 4:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new MEPlanetStars(), reader);
      __type.starGradientIndex = reader.ReadInt32();
      break;
    default:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new MEPlanetStars(), reader);
      reader.SkipField();
      break;
  }}
  if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new MEPlanetStars(), reader);
  return __type;
}
/// <summary>
/// Rejects any subclass instance, because this message has no subtype fields. Field 1 is omitted
/// when key is null and field 2 when index is 0, so on reading those members keep whatever the
/// constructor gives them.
/// </summary>
private static void Write(ShaderColourOption __type, global::ProtoBuf.ProtoWriter writer) {
  if(__type.GetType() != typeof(ShaderColourOption)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(ShaderColourOption), __type.GetType());
  if(__type.key is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
    global::ProtoBuf.ProtoWriter.WriteString(__type.key, writer);
  }
  if(__type.index != default) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
    global::ProtoBuf.ProtoWriter.WriteInt32(__type.index, writer);
  }
}
private static ShaderColourOption Read(ShaderColourOption __type, global::ProtoBuf.ProtoReader reader) {
  int fieldNumber;
  while((fieldNumber = reader.ReadFieldHeader()) > 0) { switch(fieldNumber) {
    case 1:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new ShaderColourOption(), reader);
      var __tmp2 = __type;
      var __tmp1 = reader.ReadString();
      // A null string leaves the existing key untouched instead of clearing it.
      if(__tmp1 is not null) __tmp2.key = __tmp1;
      break;
    case 2:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new ShaderColourOption(), reader);
      __type.index = reader.ReadInt32();
      break;
    default:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new ShaderColourOption(), reader);
      reader.SkipField();
      break;
  }}
  if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new ShaderColourOption(), reader);
  return __type;
}
/// <summary>
/// Writes prefabIndex as a varint only when it is non-zero, then position and rotation as
/// length-delimited sub-messages, each omitted when null.
/// </summary>
private static void Write(InPlacePopulation __type, global::ProtoBuf.ProtoWriter writer) {
  if(__type.GetType() != typeof(InPlacePopulation)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(InPlacePopulation), __type.GetType());
  if(__type.prefabIndex != default) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
    global::ProtoBuf.ProtoWriter.WriteInt32(__type.prefabIndex, writer);
  }
  global::ProtoBuf.SubItemToken __tmp1;
  // SerializableVector3
  var __val2 = __type.itemPosition;
  if(__val2 is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
    // The token returned here must be passed to EndSubItem after the nested Write, so the writer
    // can finish field 2's length-delimited payload.
    __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(__val2, writer);
    Write(__val2, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
  }
  // SerializableVector3
  var __val3 = __type.itemRotation;
  if(__val3 is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
    // Reusing __tmp1 is fine because the position sub-item was already closed above.
    __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(__val3, writer);
    Write(__val3, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
  }
}
/// <summary>
/// Position and rotation are read into their current values, so a message that carries field 2
/// twice merges the second vector into the first rather than replacing it outright.
/// </summary>
private static InPlacePopulation Read(InPlacePopulation __type, global::ProtoBuf.ProtoReader reader) {
  int fieldNumber;
  while((fieldNumber = reader.ReadFieldHeader()) > 0) { switch(fieldNumber) {
    case 1:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new InPlacePopulation(), reader);
      __type.prefabIndex = reader.ReadInt32();
      break;
    case 2:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new InPlacePopulation(), reader);
      var __tmp1 = __type;
      // SerializableVector3
      var __val2 = __type.itemPosition;
      var __tok3 = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      var __newobj4 = Read(__val2, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tok3, reader);
      if(__newobj4 is not null) __tmp1.itemPosition = __newobj4;
      break;
    case 3:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new InPlacePopulation(), reader);
      var __tmp5 = __type;
      // SerializableVector3
      var __val6 = __type.itemRotation;
      var __tok7 = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      var __newobj8 = Read(__val6, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tok7, reader);
      if(__newobj8 is not null) __tmp5.itemRotation = __newobj8;
      break;
    default:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new InPlacePopulation(), reader);
      reader.SkipField();
      break;
  }}
  if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new InPlacePopulation(), reader);
  return __type;
}
/// <summary>
/// IsDefaultPlane is written only when true, so false and absent read back the same way. Each
/// action record becomes its own field-4 sub-message in list order; a null list and an empty list
/// both write nothing, so a reader cannot tell them apart.
/// </summary>
private static void Write(SerializableSurfaceData __type, global::ProtoBuf.ProtoWriter writer) {
  if(__type.GetType() != typeof(SerializableSurfaceData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(SerializableSurfaceData), __type.GetType());
  if(__type.UniqueId is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
    global::ProtoBuf.ProtoWriter.WriteString(__type.UniqueId, writer);
  }
  if(__type.IsDefaultPlane is true) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
    global::ProtoBuf.ProtoWriter.WriteBoolean(__type.IsDefaultPlane, writer);
  }
  global::ProtoBuf.SubItemToken __tmp1;
  // SerializableMatrix
  var __val2 = __type.SurfaceTransformMatrix;
  if(__val2 is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
    __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(__val2, writer);
    Write(__val2, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
  }
  // SketchRecordActionGeneric
  var __val3 = __type.SurfaceActionRecords;
  if(__val3 is not null) {
    foreach(var __obj31 in __val3) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
      __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(__obj31, writer);
      // Dispatches to the SketchRecordActionGeneric Write, which adds a subtype field when the
      // record is one of the four handled subclasses and throws for any other subclass.
      Write(__obj31, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
    }
  }
  // A CurrentActionIndex of 0 is not written, so on reading it keeps the constructor's value.
  if(__type.CurrentActionIndex != default) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, writer);
    global::ProtoBuf.ProtoWriter.WriteInt32(__type.CurrentActionIndex, writer);
  }
  if(__type.MeshUID is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, writer);
    global::ProtoBuf.ProtoWriter.WriteString(__type.MeshUID, writer);
  }
}
/// <summary>
/// Same lazy-allocation loop as the other Reads; strings are assigned only when non-null, the
/// matrix is merged into its current value, and action records are appended to the existing list.
/// </summary>
private static SerializableSurfaceData Read(SerializableSurfaceData __type, global::ProtoBuf.ProtoReader reader) {
  int fieldNumber;
  while((fieldNumber = reader.ReadFieldHeader()) > 0) { switch(fieldNumber) {
    case 1:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      var __tmp2 = __type;
      var __tmp1 = reader.ReadString();
      if(__tmp1 is not null) __tmp2.UniqueId = __tmp1;
      break;
    case 2:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      __type.IsDefaultPlane = reader.ReadBoolean();
      break;
    case 3:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      var __tmp3 = __type;
      // SerializableMatrix
      var __val4 = __type.SurfaceTransformMatrix;
      var __tok5 = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      var __newobj6 = Read(__val4, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tok5, reader);
      if(__newobj6 is not null) __tmp3.SurfaceTransformMatrix = __newobj6;
      break;
    case 4:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      var __tmp7 = __type;
      // SketchRecordActionGeneric
      var __old8 = __type.SurfaceActionRecords;
      // An existing list is reused, so entries from this run are appended to it rather than
      // replacing earlier ones.
      var __arr9 = __old8;
      if(__arr9 is null) __arr9 = new global::System.Collections.Generic.List<SketchRecordActionGeneric>();
      // The field number is kept so the loop below consumes entries only while the next header
      // repeats it; a header with another number is left for the outer switch.
      var __fieldNumber10 = reader.FieldNumber;
      do {
        var __tok11 = global::ProtoBuf.ProtoReader.StartSubItem(reader);
        // Each record starts from default, so the subtype field inside it decides which class gets
        // created.
        var __newobj12 = Read(default(SketchRecordActionGeneric), reader);
        global::ProtoBuf.ProtoReader.EndSubItem(__tok11, reader);
        __arr9.Add(__newobj12);
      } while(reader.TryReadFieldHeader(__fieldNumber10));
      // The list is assigned back only when a new one had to be created; an existing list has
      // already been filled in place. Example: with SurfaceActionRecords null, three consecutive
      // field-4 entries build a new list of three, which is then set on the object.
      var __tmp6 = ReferenceEquals(__old8, __arr9) ? null : __arr9;
      if(__tmp6 is not null) __tmp7.SurfaceActionRecords = __tmp6;
      break;
    case 5:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      __type.CurrentActionIndex = reader.ReadInt32();
      break;
    case 6:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      var __tmp13 = __type;
      var __tmp14 = reader.ReadString();
      if(__tmp14 is not null) __tmp13.MeshUID = __tmp14;
      break;
    default:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
      reader.SkipField();
      break;
  }}
  if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SerializableSurfaceData(), reader);
  return __type;
}
/// <summary>
/// Writes the subtype payload first, as field 3, 4, 5 or 6 depending on the runtime class, and then
/// the base fields 1 and 2 on the outer message. Any runtime class other than those four and
/// SketchRecordActionGeneric itself makes ThrowUnexpectedSubtype throw.
/// </summary>
private static void Write(SketchRecordActionGeneric __type, global::ProtoBuf.ProtoWriter writer) {
  if(__type is SketchRecordNodesMoveAction __typeSketchRecordNodesMoveAction) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
    var __tok = global::ProtoBuf.ProtoWriter.StartSubItem(default(SketchRecordNodesMoveAction), writer);
    Write(__typeSketchRecordNodesMoveAction, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tok, writer);
  } else if(__type is SketchRecordNodesAction __typeSketchRecordNodesAction) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
    var __tok = global::ProtoBuf.ProtoWriter.StartSubItem(default(SketchRecordNodesAction), writer);
    Write(__typeSketchRecordNodesAction, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tok, writer);
  } else if(__type is SketchRecordPointConstraintAction __typeSketchRecordPointConstraintAction) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
    var __tok = global::ProtoBuf.ProtoWriter.StartSubItem(default(SketchRecordPointConstraintAction), writer);
    Write(__typeSketchRecordPointConstraintAction, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tok, writer);
  } else if(__type is SketchRecordGraphNodesAction __typeSketchRecordGraphNodesAction) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, writer);
    var __tok = global::ProtoBuf.ProtoWriter.StartSubItem(default(SketchRecordGraphNodesAction), writer);
    Write(__typeSketchRecordGraphNodesAction, writer);
    global::ProtoBuf.ProtoWriter.EndSubItem(__tok, writer);
  } else {
  // Reached only for instances matching none of the four subclass tests; the exact-type check lets
  // a plain SketchRecordActionGeneric through.
  if(__type.GetType() != typeof(SketchRecordActionGeneric)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(SketchRecordActionGeneric), __type.GetType());}
  if(__type.UniqueActionId != default) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
    global::ProtoBuf.ProtoWriter.WriteInt32(__type.UniqueActionId, writer);
  }
  // A RecordType equal to the enum's default is not written. Each member maps to a fixed wire
  // number listed here rather than to its numeric enum value; for example GRAPH_NODES is written
  // as 4, and any value outside the listed members throws through ThrowEnumException.
  if(__type.RecordType != default) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
    switch(__type.RecordType) {
      case SketchRecordType.NOT_SET:
        global::ProtoBuf.ProtoWriter.WriteInt32(0, writer);
        break;
      case SketchRecordType.NODE_MOVE:
        global::ProtoBuf.ProtoWriter.WriteInt32(1, writer);
        break;
      case SketchRecordType.NODE_MOVE_INFO:
        global::ProtoBuf.ProtoWriter.WriteInt32(2, writer);
        break;
      case SketchRecordType.POINT_CONSTRAINT:
        global::ProtoBuf.ProtoWriter.WriteInt32(3, writer);
        break;
      case SketchRecordType.GRAPH_NODES:
        global::ProtoBuf.ProtoWriter.WriteInt32(4, writer);
        break;
      case SketchRecordType.NODE_SPLINE:
        global::ProtoBuf.ProtoWriter.WriteInt32(5, writer);
        break;
      case SketchRecordType.BUILD_SURFACE:
        global::ProtoBuf.ProtoWriter.WriteInt32(6, writer);
        break;
      case SketchRecordType.INIT_NODE_MOVE:
        global::ProtoBuf.ProtoWriter.WriteInt32(7, writer);
        break;
      default:
        global::ProtoBuf.ProtoWriter.ThrowEnumException(writer, __type.RecordType);
        break;
    }
  }
}
/// <summary>
/// Because Write places the subtype field before fields 1 and 2, __type is still null when field 3
/// to 6 arrives in data it produced; the subclass Read then creates the derived instance, and the
/// base fields that follow are set on it. An empty message yields a plain
/// SketchRecordActionGeneric.
/// </summary>
private static SketchRecordActionGeneric Read(SketchRecordActionGeneric __type, global::ProtoBuf.ProtoReader reader) {
  // Holds the decoded enum value across loop iterations; RecordType is assigned only when field 2
  // is present.
  SketchRecordType __val1 = default;
  int fieldNumber;
  while((fieldNumber = reader.ReadFieldHeader()) > 0) { global::ProtoBuf.SubItemToken __tmp;
  switch(fieldNumber) {
    case 1:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordActionGeneric(), reader);
      __type.UniqueActionId = reader.ReadInt32();
      break;
    case 2:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordActionGeneric(), reader);
      var __tmp2 = __type;
      var __tmp3 = reader.ReadInt32();
      // Wire values 0 to 7 map to the members in the same order Write uses; for example 3 becomes
      // POINT_CONSTRAINT. Any other number throws through ThrowEnumException.
      switch(__tmp3) {
        case 0: __val1 = SketchRecordType.NOT_SET; break;
        case 1: __val1 = SketchRecordType.NODE_MOVE; break;
        case 2: __val1 = SketchRecordType.NODE_MOVE_INFO; break;
        case 3: __val1 = SketchRecordType.POINT_CONSTRAINT; break;
        case 4: __val1 = SketchRecordType.GRAPH_NODES; break;
        case 5: __val1 = SketchRecordType.NODE_SPLINE; break;
        case 6: __val1 = SketchRecordType.BUILD_SURFACE; break;
        case 7: __val1 = SketchRecordType.INIT_NODE_MOVE; break;
        default: reader.ThrowEnumException(typeof(SketchRecordType), __tmp3); break;
      }
      __tmp2.RecordType = __val1;
      break;
    case 3:
    // Casts the current instance to the subclass before calling that subclass's Read; a null
    // instance casts to null, and the subclass Read then allocates one.
    static SketchRecordActionGeneric Read_SketchRecordNodesMoveAction(SketchRecordActionGeneric ____type, global::ProtoBuf.ProtoReader reader)
      => Read((SketchRecordNodesMoveAction)____type, reader);
      __tmp = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      // __type is replaced with the returned instance, so base fields read afterwards land on the
      // subclass object.
      __type = Read_SketchRecordNodesMoveAction(__type, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tmp, reader);
      break;
    case 4:
    static SketchRecordActionGeneric Read_SketchRecordNodesAction(SketchRecordActionGeneric ____type, global::ProtoBuf.ProtoReader reader)
      => Read((SketchRecordNodesAction)____type, reader);
      __tmp = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      __type = Read_SketchRecordNodesAction(__type, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tmp, reader);
      break;
    case 5:
    static SketchRecordActionGeneric Read_SketchRecordPointConstraintAction(SketchRecordActionGeneric ____type, global::ProtoBuf.ProtoReader reader)
      => Read((SketchRecordPointConstraintAction)____type, reader);
      __tmp = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      __type = Read_SketchRecordPointConstraintAction(__type, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tmp, reader);
      break;
    case 6:
    static SketchRecordActionGeneric Read_SketchRecordGraphNodesAction(SketchRecordActionGeneric ____type, global::ProtoBuf.ProtoReader reader)
      => Read((SketchRecordGraphNodesAction)____type, reader);
      __tmp = global::ProtoBuf.ProtoReader.StartSubItem(reader);
      __type = Read_SketchRecordGraphNodesAction(__type, reader);
      global::ProtoBuf.ProtoReader.EndSubItem(__tmp, reader);
      break;
    default:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordActionGeneric(), reader);
      reader.SkipField();
      break;
  }}
  if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordActionGeneric(), reader);
  return __type;
}
/// <summary>
/// Each NodesMoveDict entry becomes its own field-2 sub-message holding one key-value pair, written
/// in the dictionary's enumeration order; a null dictionary writes nothing.
/// </summary>
private static void Write(SketchRecordNodesMoveAction __type, global::ProtoBuf.ProtoWriter writer) {
  if(__type.GetType() != typeof(SketchRecordNodesMoveAction)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(SketchRecordNodesMoveAction), __type.GetType());
  if(__type.RefParentSurfaceId is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
    global::ProtoBuf.ProtoWriter.WriteString(__type.RefParentSurfaceId, writer);
  }
  global::ProtoBuf.SubItemToken __tmp1;
  // KeyValuePair<string, PositionChangeContainer>
  var __val2 = __type.NodesMoveDict;
  if(__val2 is not null) {
    foreach(var __obj30 in __val2) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
      __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
      Write(__obj30, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
    }
  }
}
/// <summary>
/// Reads the parent surface id and the move entries; entries go into the existing NodesMoveDict
/// when there is one, otherwise into a new dictionary.
/// </summary>
private static SketchRecordNodesMoveAction Read(SketchRecordNodesMoveAction __type, global::ProtoBuf.ProtoReader reader) {
  int fieldNumber;
  while((fieldNumber = reader.ReadFieldHeader()) > 0) { switch(fieldNumber) {
    case 1:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordNodesMoveAction(), reader);
      var __tmp2 = __type;
      var __tmp1 = reader.ReadString();
      if(__tmp1 is not null) __tmp2.RefParentSurfaceId = __tmp1;
      break;
    case 2:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordNodesMoveAction(), reader);
      var __tmp3 = __type;
      // KeyValuePair<string, PositionChangeContainer>
      var __old4 = __type.NodesMoveDict;
      var __arr5 = __old4;
      if(__arr5 is null) __arr5 = new global::System.Collections.Generic.Dictionary<string, PositionChangeContainer>();
      var __fieldNumber6 = reader.FieldNumber;
      // Entries go in through ICollection<KeyValuePair>.Add, which on a Dictionary throws when the
      // key already exists, so a key repeated in the data or already present in an existing
      // dictionary makes the read fail.
      do {
        var __tok7 = global::ProtoBuf.ProtoReader.StartSubItem(reader);
        var __newobj8 = Read(default(global::System.Collections.Generic.KeyValuePair<string, PositionChangeContainer>), reader);
        global::ProtoBuf.ProtoReader.EndSubItem(__tok7, reader);
        ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, PositionChangeContainer>>)__arr5).Add(__newobj8);
      } while(reader.TryReadFieldHeader(__fieldNumber6));
      // As with lists, the dictionary is stored only when a new one was allocated; a reused one is
      // already updated.
      var __tmp4 = ReferenceEquals(__old4, __arr5) ? null : __arr5;
      if(__tmp4 is not null) __tmp3.NodesMoveDict = __tmp4;
      break;
    default:
      if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordNodesMoveAction(), reader);
      reader.SkipField();
      break;
  }}
  if(__type is null) global::ProtoBuf.ProtoReader.NoteObject(__type = new SketchRecordNodesMoveAction(), reader);
  return __type;
}
/// <summary>
/// Writes RefParentSurfaceId as field 1, each NodesInfoDict entry as a field-2 sub-message and each
/// SplineStatus entry as a field-3 sub-message; null members are skipped entirely.
/// </summary>
private static void Write(SketchRecordNodesAction __type, global::ProtoBuf.ProtoWriter writer) {
  if(__type.GetType() != typeof(SketchRecordNodesAction)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(SketchRecordNodesAction), __type.GetType());
  if(__type.RefParentSurfaceId is not null) {
    global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
    global::ProtoBuf.ProtoWriter.WriteString(__type.RefParentSurfaceId, writer);
  }
  global::ProtoBuf.SubItemToken __tmp1;
  // KeyValuePair<string, NodeInfoContainer>
  var __val2 = __type.NodesInfoDict;
  if(__val2 is not null) {
    foreach(var __obj30 in __val2) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
      __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
      Write(__obj30, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
    }
  }
  // KeyValuePair<int, bool>
  var __val3 = __type.SplineStatus;
  if(__val3 is not null) {
    foreach(var __obj31 in __val3) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
      __tmp1 = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
      // Each bool-by-int pair is framed as its own sub-message, like the node-info entries above,
      // so the two dictionaries are told apart only by field number.
      Write(__obj31, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(__tmp1, writer);
    }
  }
}
#pragma warning restore CS0169, IDE0049
  }
#pragma warning restore CS1591 // no XML docs
