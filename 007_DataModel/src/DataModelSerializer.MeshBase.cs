/*
 * Converts a DataModel.DataModelMeshBase to and from the protobuf wire format using protobuf-net's
 * ProtoWriter and ProtoReader directly. Write emits each non-null array one element at a time
 * under fixed field numbers (1 to 13, then 20, 21, 30 and 40); vectors and surface data are nested
 * as length-prefixed sub-items through their own Write overloads, and the three scalars are sent
 * only when they differ from their default. Read loops over field headers until the current
 * message ends and creates the target the first time any field arrives. For array fields it
 * appends the decoded items to whatever array the object already holds rather than replacing it.
 * The field numbers and wire types in the two methods must stay paired, or data written by one is
 * skipped or misread by the other.
 */
#pragma warning disable 1591

public sealed partial class DataModelSerializer : global::ProtoBuf.Meta.TypeModel {
  
  /// <summary>
  /// Writes every populated member of obj into the current message of writer; the caller must
  /// already have opened that message (for example with its own StartSubItem). Fields go out in
  /// ascending field-number order, each array element under its own header.
  /// </summary>
  private static void Write(DataModel.DataModelMeshBase obj, global::ProtoBuf.ProtoWriter writer) {
    // Only an exact DataModelMeshBase is accepted; an instance of any derived type makes
    // ThrowUnexpectedSubtype throw before anything is written, so no partial message is produced
    // for it.
    if (object.ReferenceEquals(obj.GetType(), typeof(DataModel.DataModelMeshBase)) == false) {
      global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelMeshBase), obj.GetType());
    }
    // Field 1 is written unpacked: one header plus one length-prefixed sub-message per vertex.
    // Null entries are skipped with no placeholder, so [a, null, b] is read back as the
    // two-element array [a, b] and later indices shift down by one.
    if ((obj.vertices != null)) {
      DataModel.SerializableVector3[] vertices = obj.vertices;
      // A single token variable serves the whole loop because each StartSubItem/EndSubItem pair is
      // closed before the next element starts.
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < vertices.Length); i = (i + 1)) {
        DataModel.SerializableVector3 vertex = vertices[i];
        if ((vertex != null)) {
          // WireType.String marks a length-delimited value. The header must come first, then
          // StartSubItem reserves the length prefix, the nested Write fills the body, and
          // EndSubItem backfills the length; changing this order corrupts the framing for
          // everything after it.
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(vertex, writer);
          Write(vertex, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 2 uses the same per-element sub-message pattern as field 1, with SerializableVector2
    // bodies; null entries are dropped in the same way.
    if ((obj.uv != null)) {
      DataModel.SerializableVector2[] uvs = obj.uv;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < uvs.Length); i = (i + 1)) {
        DataModel.SerializableVector2 uv = uvs[i];
        if ((uv != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(uv, writer);
          Write(uv, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 3 is written as unpacked varints, one header per index. For example, [0, 1, 2] becomes
    // three header/value pairs, each taking two bytes. A negative int is sign-extended to ten
    // bytes by the protobuf varint rules, so indices are expected to be non-negative if size
    // matters.
    if ((obj.triangles != null)) {
      int[] triangles = obj.triangles;
      for (int i = 0; (i < triangles.Length); i = (i + 1)) {
        int index = triangles[i];
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(index, writer);
      }
    }
    // Field 4 stores points with the same null-skipping, per-element sub-message layout as
    // vertices.
    if ((obj.points != null)) {
      DataModel.SerializableVector3[] points = obj.points;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < points.Length); i = (i + 1)) {
        DataModel.SerializableVector3 point = points[i];
        if ((point != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(point, writer);
          Write(point, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 5 holds inControls. Because nulls are skipped here and in fields 4 and 6 separately,
    // positional alignment between points and their controls survives a round trip only when none
    // of the three arrays contains null.
    if ((obj.inControls != null)) {
      DataModel.SerializableVector3[] inControls = obj.inControls;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < inControls.Length); i = (i + 1)) {
        DataModel.SerializableVector3 control = inControls[i];
        if ((control != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(control, writer);
          Write(control, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 6 holds outControls, encoded exactly like field 5.
    if ((obj.outControls != null)) {
      DataModel.SerializableVector3[] outControls = obj.outControls;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < outControls.Length); i = (i + 1)) {
        DataModel.SerializableVector3 control = outControls[i];
        if ((control != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(control, writer);
          Write(control, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 7 writes each flag as a one-byte varint, 0 or 1, under its own header. No null check
    // is needed because a bool array cannot hold null, so its length is always kept.
    if ((obj.natural != null)) {
      bool[] natural = obj.natural;
      for (int i = 0; (i < natural.Length); i = (i + 1)) {
        bool flag = natural[i];
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteBoolean(flag, writer);
      }
    }
    // Field 8 is omitted when zero. On read the member then keeps whatever value the receiving
    // instance already had, so a non-zero initial value set elsewhere would survive in place of a
    // written zero.
    int vertexCount = obj.vertexCount;
    if ((vertexCount != 0)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteInt32(vertexCount, writer);
    }
    // Field 9 is written only when true; false is carried by absence, in the same way as the zero
    // test above.
    bool isFilled = obj.isFilled;
    if (isFilled) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.Variant, writer);
      global::ProtoBuf.ProtoWriter.WriteBoolean(isFilled, writer);
    }
    // Field 10 uses Fixed32, four raw bytes after the header. The test is a float comparison: 0
    // and -0 both compare equal to 0 and are omitted, while NaN compares unequal and is written.
    float initialScale = obj.initialScale;
    if ((initialScale != 0)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.Fixed32, writer);
      global::ProtoBuf.ProtoWriter.WriteSingle(initialScale, writer);
    }
    // Field 11 writes normals with the same per-element sub-message layout as the other vector
    // arrays.
    if ((obj.normals != null)) {
      DataModel.SerializableVector3[] normals = obj.normals;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < normals.Length); i = (i + 1)) {
        DataModel.SerializableVector3 normal = normals[i];
        if ((normal != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(11, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(normal, writer);
          Write(normal, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 12 uses the same unpacked varint layout as field 3; Read accepts it packed or
    // unpacked.
    if ((obj.flattenedPolygonTris != null)) {
      int[] tris = obj.flattenedPolygonTris;
      for (int i = 0; (i < tris.Length); i = (i + 1)) {
        int index = tris[i];
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(12, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(index, writer);
      }
    }
    // Field 13 stores each double as Fixed64. With a one-byte header that is nine bytes per
    // coordinate, so three coordinates take 27 bytes. The values are read back in the same order,
    // with no grouping into vectors.
    if ((obj.doublePrecisionVerts != null)) {
      double[] verts = obj.doublePrecisionVerts;
      for (int i = 0; (i < verts.Length); i = (i + 1)) {
        double coordinate = verts[i];
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(13, global::ProtoBuf.WireType.Fixed64, writer);
        global::ProtoBuf.ProtoWriter.WriteDouble(coordinate, writer);
      }
    }
    // Field 20 skips the numbers 14 to 19. Field numbers above 15 need a two-byte key: (20 << 3) |
    // 2 = 162, which does not fit in one varint byte.
    if ((obj.attachmentPoints != null)) {
      DataModel.SerializableVector3[] attachmentPoints = obj.attachmentPoints;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < attachmentPoints.Length); i = (i + 1)) {
        DataModel.SerializableVector3 attachmentPoint = attachmentPoints[i];
        if ((attachmentPoint != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(20, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(attachmentPoint, writer);
          Write(attachmentPoint, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 21 holds attachmentRotations, encoded like field 20. Read rebuilds the two arrays
    // separately, so they stay index-aligned only when neither contains nulls.
    if ((obj.attachmentRotations != null)) {
      DataModel.SerializableVector3[] attachmentRotations = obj.attachmentRotations;
      global::ProtoBuf.SubItemToken token;
      for (int i = 0; (i < attachmentRotations.Length); i = (i + 1)) {
        DataModel.SerializableVector3 attachmentRotation = attachmentRotations[i];
        if ((attachmentRotation != null)) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(21, global::ProtoBuf.WireType.String, writer);
          token = global::ProtoBuf.ProtoWriter.StartSubItem(attachmentRotation, writer);
          Write(attachmentRotation, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
      }
    }
    // Field 30 is a single length-delimited byte blob. Only null suppresses it, so an empty array
    // is still written as a header followed by a zero length.
    if ((obj.voxelData != null)) {
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(30, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.ProtoWriter.WriteBytes(obj.voxelData, writer);
    }
    // Field 40 is one embedded message rather than a repeated one. It gets its own token variable
    // because it sits outside any loop.
    if ((obj.SerializableSurfaceData != null)) {
      DataModel.SerializableSurfaceData surfaceData = obj.SerializableSurfaceData;
      global::ProtoBuf.ProtoWriter.WriteFieldHeader(40, global::ProtoBuf.WireType.String, writer);
      global::ProtoBuf.SubItemToken surfaceToken = global::ProtoBuf.ProtoWriter.StartSubItem(surfaceData, writer);
      Write(surfaceData, writer);
      global::ProtoBuf.ProtoWriter.EndSubItem(surfaceToken, writer);
    }
  }
  
  /// <summary>
  /// Reads fields until the current message ends and returns the populated instance. obj may be
  /// null, in which case a new instance is created. When obj is given, scalars are overwritten,
  /// array fields are appended to and field 40 is merged into, following protobuf merge rules.
  /// </summary>
  private static DataModel.DataModelMeshBase Read(DataModel.DataModelMeshBase obj, global::ProtoBuf.ProtoReader reader) {
    int field = default(int);
    // ReadFieldHeader returns 0 at the end of the enclosing message or sub-item, which ends the
    // loop; each branch must consume exactly its own value so the next header lines up.
    while (((field = reader.ReadFieldHeader()) > 0)) {
      if ((1 == field)) {
        // The instance is created lazily in every branch, so it exists before any member is
        // assigned. NoteObject records it with the reader as the object being built.
        if ((obj == null)) {
          DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
          global::ProtoBuf.ProtoReader.NoteObject(created, reader);
          obj = created;
        }
        DataModel.DataModelMeshBase target = obj;
        // The current array is captured before decoding so that new elements are appended after it
        // instead of replacing it.
        DataModel.SerializableVector3[] existing = target.vertices;
        System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
        // The field number is saved so that TryReadFieldHeader keeps consuming headers only while
        // the next field is also 1. A different header is left unread for the outer
        // ReadFieldHeader to pick up.
        int fieldNumber = reader.FieldNumber;
        do {
          global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
          // A null seed makes every element a fresh SerializableVector3, so no element is ever
          // merged into another.
          items.Add(Read((DataModel.SerializableVector3)null, reader));
          global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
        }
        while (reader.TryReadFieldHeader(fieldNumber));
        // The new length is the old length plus the items just read. For example, 2 existing
        // vertices and 3 incoming give a 5-element array with the new ones at indices 2 to 4. If
        // field 1 appears again later, non-contiguously, this branch runs again and appends once
        // more.
        DataModel.SerializableVector3[] current = existing;
        int length;
        if ((existing == null)) {
          length = 0;
        }
        else {
          length = current.Length;
        }
        int offset = length;
        DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
        // With nothing existing there is nothing to copy, and the incoming items fill the array
        // from index 0.
        if ((offset != 0)) {
          existing.CopyTo(combined, 0);
        }
        // List.CopyTo places the decoded items after the preserved prefix, keeping their order
        // from the stream.
        items.CopyTo(combined, offset);
        DataModel.SerializableVector3[] value = combined;
        if ((combined != null)) {
          target.vertices = value;
        }
      }
      else {
        // Field 2 runs the same gather-then-append sequence for uv, using SerializableVector2
        // elements.
        if ((2 == field)) {
          if ((obj == null)) {
            DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
            global::ProtoBuf.ProtoReader.NoteObject(created, reader);
            obj = created;
          }
          DataModel.DataModelMeshBase target = obj;
          DataModel.SerializableVector2[] existing = target.uv;
          System.Collections.Generic.List<DataModel.SerializableVector2> items = new System.Collections.Generic.List<DataModel.SerializableVector2>();
          int fieldNumber = reader.FieldNumber;
          do {
            global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
            items.Add(Read((DataModel.SerializableVector2)null, reader));
            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
          }
          while (reader.TryReadFieldHeader(fieldNumber));
          DataModel.SerializableVector2[] current = existing;
          int length;
          if ((existing == null)) {
            length = 0;
          }
          else {
            length = current.Length;
          }
          int offset = length;
          DataModel.SerializableVector2[] combined = new DataModel.SerializableVector2[(offset + items.Count)];
          if ((offset != 0)) {
            existing.CopyTo(combined, 0);
          }
          items.CopyTo(combined, offset);
          DataModel.SerializableVector2[] value = combined;
          if ((combined != null)) {
            target.uv = value;
          }
        }
        else {
          // Field 3 accepts either encoding. Any wire type other than String is treated as
          // unpacked, with one header per value; String means a packed block of varints inside a
          // single length prefix.
          if ((3 == field)) {
            if ((obj == null)) {
              DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
              global::ProtoBuf.ProtoReader.NoteObject(created, reader);
              obj = created;
            }
            DataModel.DataModelMeshBase target = obj;
            int[] existing = target.triangles;
            System.Collections.Generic.List<int> items = new System.Collections.Generic.List<int>();
            // Unpacked case: each ReadInt32 consumes one varint, and TryReadFieldHeader continues
            // only while the next header is also field 3.
            if ((reader.WireType != global::ProtoBuf.WireType.String)) {
              int fieldNumber = reader.FieldNumber;
              do {
                items.Add(reader.ReadInt32());
              }
              while (reader.TryReadFieldHeader(fieldNumber));
            }
            else {
              // Packed case: StartSubItem limits reading to the block's length, so the loop below
              // cannot run past it.
              global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
              for (;;) {
                // HasSubValue returns false once the packed block is exhausted. An empty block
                // therefore adds no items but still leaves the existing array in place.
                if ((global::ProtoBuf.ProtoReader.HasSubValue(global::ProtoBuf.WireType.Variant, reader) == false)) {
                  break;
                }
                items.Add(reader.ReadInt32());
              }
              // EndSubItem closes the packed block and returns the reader to the enclosing
              // message.
              global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
            }
            // Both encodings converge here, and the append logic is the same as for the vector
            // fields. For example, existing [0, 1, 2] plus packed [2, 3, 0] gives [0, 1, 2, 2, 3,
            // 0].
            int[] current = existing;
            int length;
            if ((existing == null)) {
              length = 0;
            }
            else {
              length = current.Length;
            }
            int offset = length;
            int[] combined = new int[(offset + items.Count)];
            if ((offset != 0)) {
              existing.CopyTo(combined, 0);
            }
            items.CopyTo(combined, offset);
            int[] value = combined;
            if ((combined != null)) {
              target.triangles = value;
            }
          }
          else {
            // Field 4 appends decoded points to the existing points array, reading each element as
            // a fresh sub-message.
            if ((4 == field)) {
              if ((obj == null)) {
                DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                obj = created;
              }
              DataModel.DataModelMeshBase target = obj;
              DataModel.SerializableVector3[] existing = target.points;
              System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
              int fieldNumber = reader.FieldNumber;
              do {
                global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                items.Add(Read((DataModel.SerializableVector3)null, reader));
                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
              }
              while (reader.TryReadFieldHeader(fieldNumber));
              DataModel.SerializableVector3[] current = existing;
              int length;
              if ((existing == null)) {
                length = 0;
              }
              else {
                length = current.Length;
              }
              int offset = length;
              DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
              if ((offset != 0)) {
                existing.CopyTo(combined, 0);
              }
              items.CopyTo(combined, offset);
              DataModel.SerializableVector3[] value = combined;
              if ((combined != null)) {
                target.points = value;
              }
            }
            else {
              // Field 5 appends to inControls in the same way.
              if ((5 == field)) {
                if ((obj == null)) {
                  DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                  global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                  obj = created;
                }
                DataModel.DataModelMeshBase target = obj;
                DataModel.SerializableVector3[] existing = target.inControls;
                System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
                int fieldNumber = reader.FieldNumber;
                do {
                  global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                  items.Add(Read((DataModel.SerializableVector3)null, reader));
                  global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                }
                while (reader.TryReadFieldHeader(fieldNumber));
                DataModel.SerializableVector3[] current = existing;
                int length;
                if ((existing == null)) {
                  length = 0;
                }
                else {
                  length = current.Length;
                }
                int offset = length;
                DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
                if ((offset != 0)) {
                  existing.CopyTo(combined, 0);
                }
                items.CopyTo(combined, offset);
                DataModel.SerializableVector3[] value = combined;
                if ((combined != null)) {
                  target.inControls = value;
                }
              }
              else {
                // Field 6 appends to outControls in the same way.
                if ((6 == field)) {
                  if ((obj == null)) {
                    DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                    global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                    obj = created;
                  }
                  DataModel.DataModelMeshBase target = obj;
                  DataModel.SerializableVector3[] existing = target.outControls;
                  System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
                  int fieldNumber = reader.FieldNumber;
                  do {
                    global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                    items.Add(Read((DataModel.SerializableVector3)null, reader));
                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                  }
                  while (reader.TryReadFieldHeader(fieldNumber));
                  DataModel.SerializableVector3[] current = existing;
                  int length;
                  if ((existing == null)) {
                    length = 0;
                  }
                  else {
                    length = current.Length;
                  }
                  int offset = length;
                  DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
                  if ((offset != 0)) {
                    existing.CopyTo(combined, 0);
                  }
                  items.CopyTo(combined, offset);
                  DataModel.SerializableVector3[] value = combined;
                  if ((combined != null)) {
                    target.outControls = value;
                  }
                }
                else {
                  // Field 7 reads bools packed or unpacked, mirroring the int handling of field 3.
                  // ReadBoolean turns any non-zero varint into true.
                  if ((7 == field)) {
                    if ((obj == null)) {
                      DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                      global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                      obj = created;
                    }
                    DataModel.DataModelMeshBase target = obj;
                    bool[] existing = target.natural;
                    System.Collections.Generic.List<bool> items = new System.Collections.Generic.List<bool>();
                    if ((reader.WireType != global::ProtoBuf.WireType.String)) {
                      int fieldNumber = reader.FieldNumber;
                      do {
                        items.Add(reader.ReadBoolean());
                      }
                      while (reader.TryReadFieldHeader(fieldNumber));
                    }
                    else {
                      // In the packed form each bool occupies one varint, so HasSubValue is
                      // checked with WireType.Variant.
                      global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                      for (;;) {
                        if ((global::ProtoBuf.ProtoReader.HasSubValue(global::ProtoBuf.WireType.Variant, reader) == false)) {
                          break;
                        }
                        items.Add(reader.ReadBoolean());
                      }
                      global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                    }
                    // Decoded flags are appended after any existing ones. For example, an existing
                    // [true] plus incoming [false, true] gives [true, false, true].
                    bool[] current = existing;
                    int length;
                    if ((existing == null)) {
                      length = 0;
                    }
                    else {
                      length = current.Length;
                    }
                    int offset = length;
                    bool[] combined = new bool[(offset + items.Count)];
                    if ((offset != 0)) {
                      existing.CopyTo(combined, 0);
                    }
                    items.CopyTo(combined, offset);
                    bool[] value = combined;
                    if ((combined != null)) {
                      target.natural = value;
                    }
                  }
                  else {
                    // Field 8 is a scalar, so if it appears more than once the last value read
                    // wins; nothing accumulates.
                    if ((8 == field)) {
                      if ((obj == null)) {
                        DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                        global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                        obj = created;
                      }
                      obj.vertexCount = reader.ReadInt32();
                    }
                    else {
                      // Field 9 overwrites isFilled. Since Write never emits false, this branch
                      // only ever sets true for data that came from Write.
                      if ((9 == field)) {
                        if ((obj == null)) {
                          DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                          global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                          obj = created;
                        }
                        obj.isFilled = reader.ReadBoolean();
                      }
                      else {
                        // Field 10 reads four bytes as a float, matching the Fixed32 encoding used
                        // by Write.
                        if ((10 == field)) {
                          if ((obj == null)) {
                            DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                            global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                            obj = created;
                          }
                          obj.initialScale = reader.ReadSingle();
                        }
                        else {
                          // Field 11 appends decoded normals to any existing normals array.
                          if ((11 == field)) {
                            if ((obj == null)) {
                              DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                              global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                              obj = created;
                            }
                            DataModel.DataModelMeshBase target = obj;
                            DataModel.SerializableVector3[] existing = target.normals;
                            System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
                            int fieldNumber = reader.FieldNumber;
                            do {
                              global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                              items.Add(Read((DataModel.SerializableVector3)null, reader));
                              global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            }
                            while (reader.TryReadFieldHeader(fieldNumber));
                            DataModel.SerializableVector3[] current = existing;
                            int length;
                            if ((existing == null)) {
                              length = 0;
                            }
                            else {
                              length = current.Length;
                            }
                            int offset = length;
                            DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
                            if ((offset != 0)) {
                              existing.CopyTo(combined, 0);
                            }
                            items.CopyTo(combined, offset);
                            DataModel.SerializableVector3[] value = combined;
                            if ((combined != null)) {
                              target.normals = value;
                            }
                          }
                          else {
                            // Field 12 mirrors field 3, accepting packed or unpacked int32 values
                            // and appending them to flattenedPolygonTris.
                            if ((12 == field)) {
                              if ((obj == null)) {
                                DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                obj = created;
                              }
                              DataModel.DataModelMeshBase target = obj;
                              int[] existing = target.flattenedPolygonTris;
                              System.Collections.Generic.List<int> items = new System.Collections.Generic.List<int>();
                              if ((reader.WireType != global::ProtoBuf.WireType.String)) {
                                int fieldNumber = reader.FieldNumber;
                                do {
                                  items.Add(reader.ReadInt32());
                                }
                                while (reader.TryReadFieldHeader(fieldNumber));
                              }
                              else {
                                global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                for (;;) {
                                  if ((global::ProtoBuf.ProtoReader.HasSubValue(global::ProtoBuf.WireType.Variant, reader) == false)) {
                                    break;
                                  }
                                  items.Add(reader.ReadInt32());
                                }
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                              }
                              int[] current = existing;
                              int length;
                              if ((existing == null)) {
                                length = 0;
                              }
                              else {
                                length = current.Length;
                              }
                              int offset = length;
                              int[] combined = new int[(offset + items.Count)];
                              if ((offset != 0)) {
                                existing.CopyTo(combined, 0);
                              }
                              items.CopyTo(combined, offset);
                              int[] value = combined;
                              if ((combined != null)) {
                                target.flattenedPolygonTris = value;
                              }
                            }
                            else {
                              // Field 13 also accepts both forms. In the packed form each element
                              // is eight fixed bytes, so HasSubValue checks for WireType.Fixed64
                              // rather than Variant.
                              if ((13 == field)) {
                                if ((obj == null)) {
                                  DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                  global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                  obj = created;
                                }
                                DataModel.DataModelMeshBase target = obj;
                                double[] existing = target.doublePrecisionVerts;
                                System.Collections.Generic.List<double> items = new System.Collections.Generic.List<double>();
                                if ((reader.WireType != global::ProtoBuf.WireType.String)) {
                                  int fieldNumber = reader.FieldNumber;
                                  do {
                                    items.Add(reader.ReadDouble());
                                  }
                                  while (reader.TryReadFieldHeader(fieldNumber));
                                }
                                else {
                                  global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                  for (;;) {
                                    if ((global::ProtoBuf.ProtoReader.HasSubValue(global::ProtoBuf.WireType.Fixed64, reader) == false)) {
                                      break;
                                    }
                                    items.Add(reader.ReadDouble());
                                  }
                                  global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                }
                                // Coordinates are appended flat. Keeping their count a multiple of
                                // three, or of any other grouping, depends entirely on what the
                                // stream supplies.
                                double[] current = existing;
                                int length;
                                if ((existing == null)) {
                                  length = 0;
                                }
                                else {
                                  length = current.Length;
                                }
                                int offset = length;
                                double[] combined = new double[(offset + items.Count)];
                                if ((offset != 0)) {
                                  existing.CopyTo(combined, 0);
                                }
                                items.CopyTo(combined, offset);
                                double[] value = combined;
                                if ((combined != null)) {
                                  target.doublePrecisionVerts = value;
                                }
                              }
                              else {
                                // Field 20 appends decoded attachment points as fresh
                                // SerializableVector3 instances.
                                if ((20 == field)) {
                                  if ((obj == null)) {
                                    DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                    global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                    obj = created;
                                  }
                                  DataModel.DataModelMeshBase target = obj;
                                  DataModel.SerializableVector3[] existing = target.attachmentPoints;
                                  System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
                                  int fieldNumber = reader.FieldNumber;
                                  do {
                                    global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                    items.Add(Read((DataModel.SerializableVector3)null, reader));
                                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                  }
                                  while (reader.TryReadFieldHeader(fieldNumber));
                                  DataModel.SerializableVector3[] current = existing;
                                  int length;
                                  if ((existing == null)) {
                                    length = 0;
                                  }
                                  else {
                                    length = current.Length;
                                  }
                                  int offset = length;
                                  DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
                                  if ((offset != 0)) {
                                    existing.CopyTo(combined, 0);
                                  }
                                  items.CopyTo(combined, offset);
                                  DataModel.SerializableVector3[] value = combined;
                                  if ((combined != null)) {
                                    target.attachmentPoints = value;
                                  }
                                }
                                else {
                                  // Field 21 appends attachment rotations, read independently of
                                  // field 20.
                                  if ((21 == field)) {
                                    if ((obj == null)) {
                                      DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                      global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                      obj = created;
                                    }
                                    DataModel.DataModelMeshBase target = obj;
                                    DataModel.SerializableVector3[] existing = target.attachmentRotations;
                                    System.Collections.Generic.List<DataModel.SerializableVector3> items = new System.Collections.Generic.List<DataModel.SerializableVector3>();
                                    int fieldNumber = reader.FieldNumber;
                                    do {
                                      global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                      items.Add(Read((DataModel.SerializableVector3)null, reader));
                                      global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                    }
                                    while (reader.TryReadFieldHeader(fieldNumber));
                                    DataModel.SerializableVector3[] current = existing;
                                    int length;
                                    if ((existing == null)) {
                                      length = 0;
                                    }
                                    else {
                                      length = current.Length;
                                    }
                                    int offset = length;
                                    DataModel.SerializableVector3[] combined = new DataModel.SerializableVector3[(offset + items.Count)];
                                    if ((offset != 0)) {
                                      existing.CopyTo(combined, 0);
                                    }
                                    items.CopyTo(combined, offset);
                                    DataModel.SerializableVector3[] value = combined;
                                    if ((combined != null)) {
                                      target.attachmentRotations = value;
                                    }
                                  }
                                  else {
                                    if ((30 == field)) {
                                      if ((obj == null)) {
                                        DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                        global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                        obj = created;
                                      }
                                      DataModel.DataModelMeshBase target = obj;
                                      // AppendBytes reads the length-delimited payload and
                                      // concatenates it onto the existing voxelData (which may be
                                      // null). For example, 4 existing bytes followed by a 6-byte
                                      // field give 10 bytes, so repeated field-30 entries are
                                      // joined rather than replaced.
                                      byte[] value = global::ProtoBuf.ProtoReader.AppendBytes(obj.voxelData, reader);
                                      if ((value != null)) {
                                        target.voxelData = value;
                                      }
                                    }
                                    else {
                                      if ((40 == field)) {
                                        if ((obj == null)) {
                                          DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                          global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                          obj = created;
                                        }
                                        DataModel.DataModelMeshBase target = obj;
                                        // The surface data is read inside its own sub-item so its
                                        // fields stay within its length prefix.
                                        global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                        // The existing SerializableSurfaceData is passed in as the
                                        // seed, so a second field-40 entry merges into the first
                                        // instead of replacing it.
                                        DataModel.SerializableSurfaceData surfaceData = Read(obj.SerializableSurfaceData, reader);
                                        global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                        // The member is updated only when the nested read returns
                                        // an instance; a null result leaves the current value
                                        // untouched.
                                        if ((surfaceData != null)) {
                                          target.SerializableSurfaceData = surfaceData;
                                        }
                                      }
                                      else {
                                        // Any other field number, including 14 to 19 and 22 to 29,
                                        // lands here. The target is still created, so a message
                                        // made only of unknown fields yields an instance, and
                                        // SkipField discards the value according to its wire type
                                        // so the next header is aligned.
                                        if ((obj == null)) {
                                          DataModel.DataModelMeshBase created = new DataModel.DataModelMeshBase();
                                          global::ProtoBuf.ProtoReader.NoteObject(created, reader);
                                          obj = created;
                                        }
                                        reader.SkipField();
                                      }
                                    }
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }
    // If the loop saw no fields at all (an empty message) and no obj was passed, a default
    // instance is created and noted, so Read never returns null.
    if ((obj == null)) {
      DataModel.DataModelMeshBase result = new DataModel.DataModelMeshBase();
      global::ProtoBuf.ProtoReader.NoteObject(result, reader);
      return result;
    }
    return obj;
  }
}

#pragma warning restore 1591
