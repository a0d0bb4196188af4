/*
 * Serializes sketch-record actions and their node, edge and position containers with protobuf-net,
 * as overloads of Write and Read on the partial TypeModel. Each Write emits only members that
 * differ from their default (null strings, 0, 0f, false) under a fixed field number and wire type.
 * Each Read loops over field headers until the reader reports 0, creates the target lazily, fills
 * members case by case and skips unknown fields. Nested objects and map entries are wrapped in
 * StartSubItem/EndSubItem token pairs and handed to the overload for their type, so each Write and
 * Read pair must agree on field numbers. The point-constraint action carries its one subtype as
 * nested field 7, which its Write emits before the base fields.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;

public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel {
  
  
  /// <summary>
  /// Rebuilds a SketchRecordNodesAction from the current message, filling the passed value in place
  /// when there is one: field 1 is the surface id, and fields 2 and 3 are repeated map entries. The
  /// result is never null; an empty message still yields a new, registered instance.
  /// </summary>
  private static global::DataModel.SketchRecordNodesAction Read(global::DataModel.SketchRecordNodesAction value, global::ProtoBuf.ProtoReader reader) {
    int field;
    // ReadFieldHeader returns 0 once the current sub-item or the stream is exhausted, which ends
    // the loop. Each known case ends with continue, so only unrecognised field numbers fall
    // through to the skip below the switch.
    while ((field = reader.ReadFieldHeader()) > 0) {
      switch (field) {
        case 1: {
          // The instance is created only when a field actually arrives, so an object supplied by
          // the caller is filled in place rather than replaced.
          if ((value == null)) {
            value = new global::DataModel.SketchRecordNodesAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordNodesAction target = value;
          string surfaceId = reader.ReadString();
          // A null string leaves the property untouched, so whatever the instance already holds
          // survives.
          if ((surfaceId != null)) {
            target.RefParentSurfaceId = surfaceId;
          }
          continue;
        }
        case 2: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordNodesAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordNodesAction target = value;
          global::System.Collections.Generic.Dictionary<string, global::DataModel.NodeInfoContainer> dict;
          global::System.Collections.Generic.Dictionary<string, global::DataModel.NodeInfoContainer> original;
          // Entries go into the dictionary already on the target when there is one; only when the
          // property is null does a fresh dictionary collect them.
          dict = target.NodesInfoDict;
          original = dict;
          if ((dict == null)) {
            dict = new global::System.Collections.Generic.Dictionary<string, global::DataModel.NodeInfoContainer>();
          }
          int fieldNumber;
          // The field number is captured so the do/while can keep consuming consecutive headers
          // with the same number; every map entry arrives as its own repeated field 2 message.
          fieldNumber = reader.FieldNumber;
          do {
            global::System.Collections.Generic.Dictionary<string, global::DataModel.NodeInfoContainer> items;
            items = dict;
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer> empty;
            empty = default(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer>);
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer> seed;
            // The seed is always the default pair, so nothing from the previous entry carries into
            // the next one.
            seed = empty;
            global::ProtoBuf.SubItemToken token;
            // Each entry is a length-delimited sub-message; the token from StartSubItem must be
            // passed back to EndSubItem once the KeyValuePair overload of Read has consumed the
            // entry.
            token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer> pair;
            pair = Read(seed, reader);
            // After the sub-item closes, the pair is added through ICollection.Add, which on a
            // Dictionary throws ArgumentException when the key is already present, whether it came
            // earlier in the stream or was already in a dictionary being filled in place.
            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
            ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, global::DataModel.NodeInfoContainer>>)(items)).Add(pair);
          }
          while (reader.TryReadFieldHeader(fieldNumber));
          global::System.Collections.Generic.Dictionary<string, global::DataModel.NodeInfoContainer> result;
          // result is null when entries were added to the target's own dictionary, because nothing
          // needs reassigning. Example: NodesInfoDict null and three entries read gives a new
          // three-entry dictionary assigned below; an existing one-entry dictionary simply grows
          // to four with no setter call.
          result = ((object)(original) == (object)(dict) ? null : dict);
          if ((result != null)) {
            target.NodesInfoDict = result;
          }
          continue;
        }
        case 3: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordNodesAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordNodesAction target = value;
          global::System.Collections.Generic.Dictionary<int, bool> dict;
          global::System.Collections.Generic.Dictionary<int, bool> original;
          // Same fill-in-place pattern as field 2, here for an int-to-bool map read entry by
          // entry.
          dict = target.SplineStatus;
          original = dict;
          if ((dict == null)) {
            dict = new global::System.Collections.Generic.Dictionary<int, bool>();
          }
          int fieldNumber;
          // Consecutive field 3 headers are drained in one pass. If another field interleaves, a
          // later field 3 header re-enters this case, finds the dictionary assigned on the first
          // pass, and keeps adding to it.
          fieldNumber = reader.FieldNumber;
          do {
            global::System.Collections.Generic.Dictionary<int, bool> items;
            items = dict;
            global::System.Collections.Generic.KeyValuePair<int, bool> empty;
            empty = default(global::System.Collections.Generic.KeyValuePair<int, bool>);
            global::System.Collections.Generic.KeyValuePair<int, bool> seed;
            seed = empty;
            global::ProtoBuf.SubItemToken token;
            token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
            global::System.Collections.Generic.KeyValuePair<int, bool> pair;
            pair = Read(seed, reader);
            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
            ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<int, bool>>)(items)).Add(pair);
          }
          while (reader.TryReadFieldHeader(fieldNumber));
          global::System.Collections.Generic.Dictionary<int, bool> result;
          // Example: SplineStatus null and entries {4: true} and {7: false} give a new two-entry
          // dictionary, assigned on the next line.
          result = ((object)(original) == (object)(dict) ? null : dict);
          if ((result != null)) {
            target.SplineStatus = result;
          }
          continue;
        }
      }
      // Unknown field numbers still force an instance to exist, so a message holding only
      // unrecognised fields returns an empty object rather than null.
      if ((value == null)) {
        value = new global::DataModel.SketchRecordNodesAction();
#pragma warning disable 0612
        global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
      }
      // SkipField discards the unknown field's payload according to its wire type, keeping the
      // reader aligned on the next header.
      reader.SkipField();
    }
    // Reached with value still null only when the message had no fields at all; returning a fresh
    // registered instance keeps callers free of null checks.
    if ((value == null)) {
      value = new global::DataModel.SketchRecordNodesAction();
#pragma warning disable 0612
      global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
    }
    return value;
  }
  
  /// <summary>
  /// Writes a point-constraint action. When the object is the modify subtype, its extra member goes
  /// first as nested field 7, and the six base fields then follow for both types. Any other
  /// subclass is rejected.
  /// </summary>
  private static void Write(global::DataModel.SketchRecordPointConstraintAction value, global::ProtoBuf.ProtoWriter writer) {
    global::DataModel.SketchRecordModifyPointConstraintAction modified = value as global::DataModel.SketchRecordModifyPointConstraintAction;
    if ((modified != null)) {
      // Field 7 is a length-delimited wrapper whose body comes from the subtype overload. Emitting
      // it before fields 1–6 lets Read create the subtype before any base member is assigned.
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, writer);
      ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
      Write(modified, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
    }
    else if ((value.GetType() != typeof(global::DataModel.SketchRecordPointConstraintAction))) {
      // Reached only when value is neither the modify subtype nor exactly the base type;
      // ThrowUnexpectedSubtype throws, so nothing is written for it.
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.SketchRecordPointConstraintAction), value.GetType());
    }
    // Null strings are omitted entirely; an empty string is still written, since only the null
    // test guards it.
    string surfaceId = value.RefParentSurfaceId;
    if ((surfaceId != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteString(surfaceId, writer);
    }
    int visualConstraintId = value.RefVisualConstraintId;
    // A zero id is not written, so Read leaves the member at whatever the instance already holds;
    // for a fresh instance that is the value its constructor leaves.
    if ((visualConstraintId != default(int))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteInt32(visualConstraintId, writer);
    }
    string startPointId = value.StartPointId;
    if ((startPointId != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteString(startPointId, writer);
    }
    string endPointId = value.EndPointId;
    if ((endPointId != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteString(endPointId, writer);
    }
    int constraintType = value.ConstraintType;
    // ConstraintType goes out as a varint only when non-zero; negative values are legal and
    // round-trip through ReadInt32.
    if ((constraintType != default(int))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteInt32(constraintType, writer);
    }
    float constraintValue = value.ConstraintValue;
    // The float test skips 0f and also -0f, because -0f == 0f; NaN compares unequal to 0 and is
    // therefore written. Fixed32 stores the value as four little-endian bytes.
    if ((constraintValue != default(float))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Fixed32, writer);
      global::ProtoBuf.ProtoWriter.WriteSingle(constraintValue, writer);
    }
  }
  
  /// <summary>
  /// Mirrors the Write above: fields 1–6 fill the base members and field 7 switches the result to
  /// the modify subtype.
  /// </summary>
  private static global::DataModel.SketchRecordPointConstraintAction Read(global::DataModel.SketchRecordPointConstraintAction value, global::ProtoBuf.ProtoReader reader) {
    int field;
    while ((field = reader.ReadFieldHeader()) > 0) {
      switch (field) {
        case 1: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordPointConstraintAction target = value;
          string surfaceId = reader.ReadString();
          if ((surfaceId != null)) {
            target.RefParentSurfaceId = surfaceId;
          }
          continue;
        }
        case 2: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // Unlike the string cases there is no null test; the int read always overwrites the
          // member.
          value.RefVisualConstraintId = reader.ReadInt32();
          continue;
        }
        case 3: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordPointConstraintAction target = value;
          string startPointId = reader.ReadString();
          if ((startPointId != null)) {
            target.StartPointId = startPointId;
          }
          continue;
        }
        case 4: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordPointConstraintAction target = value;
          string endPointId = reader.ReadString();
          if ((endPointId != null)) {
            target.EndPointId = endPointId;
          }
          continue;
        }
        case 5: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // Read as a signed varint, matching the WriteInt32 on the writer side.
          value.ConstraintType = reader.ReadInt32();
          continue;
        }
        case 6: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // Floats arrive as Fixed32 and are assigned exactly as read, NaN included.
          value.ConstraintValue = reader.ReadSingle();
          continue;
        }
        case 7: {
          // The cast succeeds only when value is null or already the subtype. The Write above puts
          // field 7 first, so on its output value is still null here and the subtype overload
          // creates the instance that fields 1–6 then fill.
          global::DataModel.SketchRecordModifyPointConstraintAction modified = ((global::DataModel.SketchRecordModifyPointConstraintAction)(value));
          ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          // value is replaced by what the subtype Read returns, which is never null, so later
          // cases skip construction and fill the subtype instance; that overload does its own
          // NoteObject call.
          value = Read(modified, reader);
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          continue;
        }
      }
      // An unrecognised field still makes the base type exist before being skipped.
      if ((value == null)) {
        value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
        global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
      }
      reader.SkipField();
    }
    // A message with no fields returns the base type, not the subtype.
    if ((value == null)) {
      value = new global::DataModel.SketchRecordPointConstraintAction();
#pragma warning disable 0612
      global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
    }
    return value;
  }
  
  /// <summary>
  /// Writes only the member the subtype adds; its base members come from the base-type Write, which
  /// wraps this call in field 7.
  /// </summary>
  private static void Write(global::DataModel.SketchRecordModifyPointConstraintAction value, global::ProtoBuf.ProtoWriter writer) {
    // A further subclass of the subtype is refused here.
    if ((value.GetType() != typeof(global::DataModel.SketchRecordModifyPointConstraintAction))) {
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.SketchRecordModifyPointConstraintAction), value.GetType());
    }
    float modifiedValue = value.ModifiedValue;
    // A ModifiedValue of 0 gives an empty field 7 body; the subtype still comes back on read
    // because its Read always builds an instance.
    if ((modifiedValue != default(float))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
      global::ProtoBuf.ProtoWriter.WriteSingle(modifiedValue, writer);
    }
  }
  
  /// <summary>
  /// Reads the body of field 7. With the base writer's field order, value arrives null from the
  /// base reader, so the subtype is created on the first field or at the end.
  /// </summary>
  private static global::DataModel.SketchRecordModifyPointConstraintAction Read(global::DataModel.SketchRecordModifyPointConstraintAction value, global::ProtoBuf.ProtoReader reader) {
    int field;
    while ((field = reader.ReadFieldHeader()) > 0) {
      switch (field) {
        case 1: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordModifyPointConstraintAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // ModifiedValue is read as a four-byte float and assigned without any check.
          value.ModifiedValue = reader.ReadSingle();
          continue;
        }
      }
      if ((value == null)) {
        value = new global::DataModel.SketchRecordModifyPointConstraintAction();
#pragma warning disable 0612
        global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
      }
      // Field numbers other than 1 inside the wrapper are skipped, so only ModifiedValue is
      // restored by this method.
      reader.SkipField();
    }
    // An empty field 7 body ends up here and still yields the subtype, which is how a zero
    // ModifiedValue round-trips.
    if ((value == null)) {
      value = new global::DataModel.SketchRecordModifyPointConstraintAction();
#pragma warning disable 0612
      global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
    }
    return value;
  }
  
  /// <summary>
  /// Writes a graph-nodes action: the surface id, then one field 2 sub-message per node entry and
  /// one field 3 sub-message per edge entry, in the dictionaries' enumeration order.
  /// </summary>
  private static void Write(global::DataModel.SketchRecordGraphNodesAction value, global::ProtoBuf.ProtoWriter writer) {
    if ((value.GetType() != typeof(global::DataModel.SketchRecordGraphNodesAction))) {
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.SketchRecordGraphNodesAction), value.GetType());
    }
    string surfaceId = value.RefParentSurfaceId;
    if ((surfaceId != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteString(surfaceId, writer);
    }
    System.Collections.Generic.Dictionary<string, global::DataModel.GraphNodeInfoContainer> nodes = value.NodesInfoDict;
    // A null and an empty dictionary both write nothing and read back identically, leaving
    // NodesInfoDict at whatever the receiving instance already holds.
    if ((nodes != null)) {
      foreach (System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> node in nodes) {
        // Each entry repeats the same field number with the length-delimited String wire type;
        // Read's do/while gathers consecutive repeats into one dictionary.
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
        ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
        // The KeyValuePair overload writes the entry's key and value inside the token's bounds;
        // the token must be closed before the next header is written.
        Write(node, writer);
        global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
      }
    }
    System.Collections.Generic.Dictionary<string, global::DataModel.GraphEdgeInfoContainer> edges = value.EdgeInfoDict;
    if ((edges != null)) {
      foreach (System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer> edge in edges) {
        // Edges follow the same entry scheme under field 3, always after every node entry.
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
        ProtoBuf.SubItemToken token0 = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
        Write(edge, writer);
        global::ProtoBuf.ProtoWriter.EndSubItem(token0, writer);
      }
    }
  }
  
  /// <summary>
  /// Reads a graph-nodes action with the same lazy construction and fill-in-place dictionary
  /// pattern as the nodes reader above, for a node map in field 2 and an edge map in field 3.
  /// </summary>
  private static global::DataModel.SketchRecordGraphNodesAction Read(global::DataModel.SketchRecordGraphNodesAction value, global::ProtoBuf.ProtoReader reader) {
    int field;
    while ((field = reader.ReadFieldHeader()) > 0) {
      switch (field) {
        case 1: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordGraphNodesAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordGraphNodesAction target = value;
          // A null string leaves RefParentSurfaceId as it was on the instance.
          string surfaceId = reader.ReadString();
          if ((surfaceId != null)) {
            target.RefParentSurfaceId = surfaceId;
          }
          continue;
        }
        case 2: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordGraphNodesAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordGraphNodesAction target = value;
          global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphNodeInfoContainer> dict;
          global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphNodeInfoContainer> original;
          // Starting from the target's own dictionary means an action that already holds entries
          // is appended to, and any key already present makes Add throw.
          dict = target.NodesInfoDict;
          original = dict;
          if ((dict == null)) {
            dict = new global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphNodeInfoContainer>();
          }
          int fieldNumber;
          // Consecutive field 2 headers are all consumed here before control returns to the outer
          // loop.
          fieldNumber = reader.FieldNumber;
          do {
            global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphNodeInfoContainer> items;
            items = dict;
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> empty;
            empty = default(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer>);
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> seed;
            seed = empty;
            global::ProtoBuf.SubItemToken token;
            token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer> pair;
            pair = Read(seed, reader);
            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
            ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphNodeInfoContainer>>)(items)).Add(pair);
          }
          while (reader.TryReadFieldHeader(fieldNumber));
          global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphNodeInfoContainer> result;
          // Example: three field 2 entries followed by two field 3 entries give a three-entry
          // NodesInfoDict and a two-entry EdgeInfoDict, each assigned only because the property
          // started null.
          result = ((object)(original) == (object)(dict) ? null : dict);
          if ((result != null)) {
            target.NodesInfoDict = result;
          }
          continue;
        }
        case 3: {
          if ((value == null)) {
            value = new global::DataModel.SketchRecordGraphNodesAction();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.SketchRecordGraphNodesAction target = value;
          global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphEdgeInfoContainer> dict;
          global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphEdgeInfoContainer> original;
          dict = target.EdgeInfoDict;
          original = dict;
          if ((dict == null)) {
            dict = new global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphEdgeInfoContainer>();
          }
          int fieldNumber;
          // Edge entries repeat field 3; the loop stops at the first header with another number or
          // at the end of the message.
          fieldNumber = reader.FieldNumber;
          do {
            global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphEdgeInfoContainer> items;
            items = dict;
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer> empty;
            empty = default(global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer>);
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer> seed;
            seed = empty;
            global::ProtoBuf.SubItemToken token;
            token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
            global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer> pair;
            pair = Read(seed, reader);
            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
            ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, global::DataModel.GraphEdgeInfoContainer>>)(items)).Add(pair);
          }
          while (reader.TryReadFieldHeader(fieldNumber));
          global::System.Collections.Generic.Dictionary<string, global::DataModel.GraphEdgeInfoContainer> result;
          // A null result means the edges went into the dictionary already on the target, so no
          // reassignment is needed.
          result = ((object)(original) == (object)(dict) ? null : dict);
          if ((result != null)) {
            target.EdgeInfoDict = result;
          }
          continue;
        }
      }
      // As elsewhere, an unknown field forces an instance before SkipField discards its payload.
      if ((value == null)) {
        value = new global::DataModel.SketchRecordGraphNodesAction();
#pragma warning disable 0612
        global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
      }
      reader.SkipField();
    }
    // A message with no fields still returns an empty, registered action.
    if ((value == null)) {
      value = new global::DataModel.SketchRecordGraphNodesAction();
#pragma warning disable 0612
      global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
    }
    return value;
  }
  
  /// <summary>
  /// Writes a position change as two optional nested vectors; a null position is simply absent from
  /// the output.
  /// </summary>
  private static void Write(global::DataModel.PositionChangeContainer value, global::ProtoBuf.ProtoWriter writer) {
    if ((value.GetType() != typeof(global::DataModel.PositionChangeContainer))) {
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.PositionChangeContainer), value.GetType());
    }
    global::DataModel.SerializableVector2 fromPos = value.FromPos;
    if ((fromPos != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
      // Each vector is a length-delimited sub-message written by the SerializableVector2 overload
      // between its paired tokens.
      ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(fromPos, writer);
      Write(fromPos, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
    }
    global::DataModel.SerializableVector2 toPos = value.ToPos;
    if ((toPos != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
      // ToPos gets its own token pair; the FromPos pair has already been closed, so the two
      // sub-items never overlap.
      ProtoBuf.SubItemToken token0 = global::ProtoBuf.ProtoWriter.StartSubItem(toPos, writer);
      Write(toPos, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(token0, writer);
    }
  }
  
  /// <summary>
  /// Reads a position change; each nested vector is read into the object already on the target, if
  /// any, so a container supplied by the caller is updated in place.
  /// </summary>
  private static global::DataModel.PositionChangeContainer Read(global::DataModel.PositionChangeContainer value, global::ProtoBuf.ProtoReader reader) {
    int field;
    while ((field = reader.ReadFieldHeader()) > 0) {
      switch (field) {
        case 1: {
          if ((value == null)) {
            value = new global::DataModel.PositionChangeContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.PositionChangeContainer target = value;
          global::DataModel.SerializableVector2 existing;
          // Handing the current FromPos to the vector overload lets that overload fill the
          // existing object; its return value is assigned back only when non-null.
          existing = value.FromPos;
          global::ProtoBuf.SubItemToken token;
          token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          global::DataModel.SerializableVector2 read;
          read = Read(existing, reader);
          // EndSubItem must follow the nested Read so the reader moves past the vector's bounds
          // before the next header.
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          if ((read != null)) {
            target.FromPos = read;
          }
          continue;
        }
        case 2: {
          if ((value == null)) {
            value = new global::DataModel.PositionChangeContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.PositionChangeContainer target = value;
          global::DataModel.SerializableVector2 existing;
          // Same fill-in-place approach for ToPos under field 2.
          existing = value.ToPos;
          global::ProtoBuf.SubItemToken token;
          token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          global::DataModel.SerializableVector2 read;
          read = Read(existing, reader);
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          if ((read != null)) {
            target.ToPos = read;
          }
          continue;
        }
      }
      // An unknown field still creates the container before it is skipped.
      if ((value == null)) {
        value = new global::DataModel.PositionChangeContainer();
#pragma warning disable 0612
        global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
      }
      reader.SkipField();
    }
    // A message with no fields returns a container whose positions are whatever a new instance
    // holds.
    if ((value == null)) {
      value = new global::DataModel.PositionChangeContainer();
#pragma warning disable 0612
      global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
    }
    return value;
  }
  
  /// <summary>
  /// Writes a node container: ids as strings, spline index, knot index and control-point id as
  /// varints, three optional nested vectors under fields 4–6, and a clone flag under field 7.
  /// </summary>
  private static void Write(global::DataModel.NodeInfoContainer value, global::ProtoBuf.ProtoWriter writer) {
    if ((value.GetType() != typeof(global::DataModel.NodeInfoContainer))) {
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.NodeInfoContainer), value.GetType());
    }
    string nodeId = value.RefNodeId;
    if ((nodeId != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteString(nodeId, writer);
    }
    int splineIndex = value.SplineIndex;
    // Index 0 is omitted and costs no bytes; the reader then leaves SplineIndex as the instance
    // already had it.
    if ((splineIndex != default(int))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteInt32(splineIndex, writer);
    }
    int knotIndex = value.KnotIndex;
    if ((knotIndex != default(int))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteInt32(knotIndex, writer);
    }
    global::DataModel.SerializableVector3 worldPos = value.WorldPos;
    // World position and the two tangents are each a nested SerializableVector3; a null vector is
    // left out.
    if ((worldPos != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
      ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(worldPos, writer);
      Write(worldPos, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
    }
    global::DataModel.SerializableVector3 tangentIn = value.TangentInValue;
    if ((tangentIn != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
      ProtoBuf.SubItemToken token0 = global::ProtoBuf.ProtoWriter.StartSubItem(tangentIn, writer);
      Write(tangentIn, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(token0, writer);
    }
    global::DataModel.SerializableVector3 tangentOut = value.TangentOutValue;
    if ((tangentOut != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, writer);
      ProtoBuf.SubItemToken token1 = global::ProtoBuf.ProtoWriter.StartSubItem(tangentOut, writer);
      Write(tangentOut, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(token1, writer);
    }
    bool isClone = value.IsClone;
    // Only true is written, as varint 1; false produces no field at all.
    if ((isClone != default(bool))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteBoolean(isClone, writer);
    }
    int cPointId = value.RefCPointId;
    // A zero control-point id is omitted like the other ints.
    if ((cPointId != default(int))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteInt32(cPointId, writer);
    }
    string parentNodeId = value.ParentNodeId;
    // ParentNodeId goes out as field 9 only when non-null.
    if ((parentNodeId != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteString(parentNodeId, writer);
    }
  }
  
  /// <summary>
  /// Reads a node container, one case per field written above; the vector fields fill the vectors
  /// already on the instance.
  /// </summary>
  private static global::DataModel.NodeInfoContainer Read(global::DataModel.NodeInfoContainer value, global::ProtoBuf.ProtoReader reader) {
    int field;
    while ((field = reader.ReadFieldHeader()) > 0) {
      switch (field) {
        case 1: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.NodeInfoContainer target = value;
          // A null string keeps the existing RefNodeId.
          string nodeId = reader.ReadString();
          if ((nodeId != null)) {
            target.RefNodeId = nodeId;
          }
          continue;
        }
        case 2: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // Index fields are assigned from the varint without any null or range check.
          value.SplineIndex = reader.ReadInt32();
          continue;
        }
        case 3: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          value.KnotIndex = reader.ReadInt32();
          continue;
        }
        case 4: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.NodeInfoContainer target = value;
          global::DataModel.SerializableVector3 existing;
          // The vector cases pass the existing WorldPos, TangentInValue or TangentOutValue so the
          // vector overload can update it in place; the result is assigned back only if non-null.
          existing = value.WorldPos;
          global::ProtoBuf.SubItemToken token;
          token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          global::DataModel.SerializableVector3 read;
          read = Read(existing, reader);
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          if ((read != null)) {
            target.WorldPos = read;
          }
          continue;
        }
        case 5: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.NodeInfoContainer target = value;
          global::DataModel.SerializableVector3 existing;
          existing = value.TangentInValue;
          global::ProtoBuf.SubItemToken token;
          token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          global::DataModel.SerializableVector3 read;
          read = Read(existing, reader);
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          if ((read != null)) {
            target.TangentInValue = read;
          }
          continue;
        }
        case 6: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.NodeInfoContainer target = value;
          global::DataModel.SerializableVector3 existing;
          existing = value.TangentOutValue;
          global::ProtoBuf.SubItemToken token;
          token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          global::DataModel.SerializableVector3 read;
          read = Read(existing, reader);
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          if ((read != null)) {
            target.TangentOutValue = read;
          }
          continue;
        }
        case 7: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // ReadBoolean turns the varint into IsClone; when the field is absent the member is left
          // untouched.
          value.IsClone = reader.ReadBoolean();
          continue;
        }
        case 8: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          // The control-point id is a plain int read, matching WriteInt32 on the writer side.
          value.RefCPointId = reader.ReadInt32();
          continue;
        }
        case 9: {
          if ((value == null)) {
            value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
            global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
          }
          global::DataModel.NodeInfoContainer target = value;
          // A null ParentNodeId keeps whatever was already there.
          string parentNodeId = reader.ReadString();
          if ((parentNodeId != null)) {
            target.ParentNodeId = parentNodeId;
          }
          continue;
        }
      }
      // An unknown field still creates the container before SkipField discards it.
      if ((value == null)) {
        value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
        global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
      }
      reader.SkipField();
    }
    // An empty message returns a new container with its members as construction left them.
    if ((value == null)) {
      value = new global::DataModel.NodeInfoContainer();
#pragma warning disable 0612
      global::ProtoBuf.ProtoReader.NoteObject(value, reader);
#pragma warning restore 0612
    }
    return value;
  }
  
  /// <summary>
  /// Writes a three-float vector, leaving out each component equal to zero. Example: (0, 2.5, 0)
  /// produces only field 2, a tag plus four bytes; (0, 0, 0) gives an empty body while the caller
  /// still writes the enclosing header.
  /// </summary>
  private static void Write(global::DataModel.SerializableVector3 value, global::ProtoBuf.ProtoWriter writer) {
    // Subclasses of SerializableVector3 are refused rather than written as the base type.
    if ((value.GetType() != typeof(global::DataModel.SerializableVector3))) {
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::DataModel.SerializableVector3), value.GetType());
    }
    float x = value.x;
    // x goes out as field 1 only when non-zero, so -0f is dropped too, since it equals 0f.
    if ((x != default(float))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
      global::ProtoBuf.ProtoWriter.WriteSingle(x, writer);
    }
    float y = value.y;
    if ((y != default(float))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, writer);
      global::ProtoBuf.ProtoWriter.WriteSingle(y, writer);
    }
    float z = value.z;
    // z mirrors x and y under field 3.
    if ((z != default(float))) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, writer);
      global::ProtoBuf.ProtoWriter.WriteSingle(z, writer);
    }
  }
}
