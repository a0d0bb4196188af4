/*
 * Reads one DataModelDesign from a protobuf stream, either filling in an instance passed by the
 * caller or building a new one. A loop reads each field header and sends its field number to a
 * case that decodes the value with the matching ProtoReader call and stores it on the object.
 * Nested messages go through other Read overloads of this class, and each is bracketed by
 * StartSubItem and EndSubItem so the nested reader stops at the end of its own message. Repeated
 * fields are added to any collection already present rather than replacing it. Field numbers with
 * no case are skipped, and the method never returns null.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using ProtoBuf.Serializers;

public sealed partial class DataModelSerializer : TypeModel {
  /// <summary>
  /// Merges the incoming fields into obj. Fields missing from the stream keep the values obj
  /// already had. A scalar field that appears twice ends up with the value read last. Passing null
  /// makes the method create the instance, and either way it returns the instance it filled.
  /// </summary>
  private static global::DataModel.DataModelDesign Read(global::DataModel.DataModelDesign obj, ProtoBuf.ProtoReader source) {
    int fieldNumber;
    // ReadFieldHeader returns zero or less once the current message or sub-message has no bytes
    // left, which ends the loop. Each case must consume its whole payload, or the next header
    // would be read from the middle of a value.
    while ((fieldNumber = source.ReadFieldHeader()) > 0) {
      switch(fieldNumber) {
        case 1: {
          // Every case begins with the same lazy creation, so the object comes into being on the
          // first field that arrives, whatever its number. NoteObject registers the new instance
          // with the reader for the reader's object tracking, and it has to run before any nested
          // read that might refer back to this object.
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          // The null check keeps the string obj already holds when the reader yields no value. Any
          // string that is returned overwrites the old one.
          if(val != null) obj.globalUID = val;
          break;
        }
        case 2: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // StartSubItem reads the nested message's length and limits the reader to those bytes.
          // The token must go back to EndSubItem once the nested Read returns. Without that
          // pairing, the outer loop would go on reading the nested bytes as if they were its own
          // fields.
          SubItemToken token = ProtoReader.StartSubItem(source);
          // Passing the current obj.data lets the nested reader merge into an existing shape list
          // instead of discarding it.
          DataModel.DataModelShapeBaseList val = Read(obj.data, source);
          ProtoReader.EndSubItem(token, source);
          // Only a non-null result is stored, so a shape list that is already there is never
          // cleared by this field.
          if(val != null) obj.data = val;
          break;
        }
        case 3: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.title = val;
          break;
        }
        case 4: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.description = val;
          break;
        }
        case 6: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // ReadInt32 decodes the value according to the wire type in the header. The result is
          // assigned without a guard, so it always replaces the earlier value.
          obj.authorID = source.ReadInt32();
          break;
        }
        case 7: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.authorName = val;
          break;
        }
        case 8: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // BclHelpers.ReadDateTime decodes protobuf-net's DateTime representation. Field 9 and
          // field 39 are read the same way.
          obj.creationDate = ProtoBuf.BclHelpers.ReadDateTime(source);
          break;
        }
        case 9: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.modificationDate = ProtoBuf.BclHelpers.ReadDateTime(source);
          break;
        }
        case 10: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // The tags array is never grown in place. Each run of field 10 builds a new array made
          // of the old entries followed by the new ones.
          var oldVal = obj.tags;
          List<string> newVal = new List<string>();
          var field = source.FieldNumber;
          // The do-while reads at least one string, because the header for this field has already
          // been consumed. TryReadFieldHeader moves forward only when the next header has this
          // same field number, so adjacent entries are read in one pass. Entries of field 10 that
          // are not adjacent come back into this case and are appended after the earlier ones.
          do {
            newVal.Add(source.ReadString());
          } while (source.TryReadFieldHeader(field));
          // For example, if obj.tags has 2 entries and 3 strings were just read, arr gets length
          // 5. The old entries go to indexes 0 and 1, and the new ones to indexes 2 through 4.
          string[] arr = new string[(oldVal == null ? 0 : oldVal.Length) + newVal.Count];
          var oldValCount = oldVal == null ? 0 : oldVal.Length;
          // The variable field is reused here to hold the copy offset, which is the old length,
          // and no longer holds the field number.
          field = oldValCount;
          if(field != 0) oldVal.CopyTo(arr, 0);
          newVal.CopyTo(arr, field);
          // arr was just allocated and is never null, so tags is always replaced with the combined
          // array.
          if(arr != null) obj.tags = arr;
          break;
        }
        case 11: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // AppendBytes adds the payload to the end of the existing snapshotTexture bytes. If
          // field 11 appears more than once, the pieces are joined in order instead of the last
          // one replacing the others.
          byte[] val = ProtoReader.AppendBytes(obj.snapshotTexture, source);
          if(val != null) obj.snapshotTexture = val;
          break;
        }
        case 12: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // ReadBoolean decodes a varint. Like the other scalars, it replaces the value
          // unconditionally.
          obj.isDeleted = source.ReadBoolean();
          break;
        }
        case 19: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // Fields 19 to 23 are five separate SerializableColor values, each merged into its own
          // existing instance. Each needs its own StartSubItem and EndSubItem pair, because each
          // is a separately length-prefixed message.
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.SerializableColor val = Read(obj.colorWheels, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.colorWheels = val;
          break;
        }
        case 20: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.SerializableColor val = Read(obj.colorBearings, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.colorBearings = val;
          break;
        }
        case 21: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.SerializableColor val = Read(obj.colorTrucks, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.colorTrucks = val;
          break;
        }
        case 22: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.SerializableColor val = Read(obj.colorBushings, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.colorBushings = val;
          break;
        }
        case 23: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.SerializableColor val = Read(obj.colorBase, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.colorBase = val;
          break;
        }
        case 24: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.designType = source.ReadInt32();
          break;
        }
        case 25: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.isShared = source.ReadBoolean();
          break;
        }
        case 26: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.isCustomisable = source.ReadBoolean();
          break;
        }
        case 27: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.otherData = val;
          break;
        }
        case 28: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          // The doodle data is merged like the other single nested objects. A null result leaves
          // the current value in place.
          DataModel.DataModelDoodle val = Read(obj.doodleData, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.doodleData = val;
          break;
        }
        case 29: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          // Field 29 fills oldCameraData and field 36 fills cameraData. Both use the same
          // DataModelCamera reader but write to different members, so a stream can carry either
          // one or both.
          DataModel.DataModelCamera val = Read(obj.oldCameraData, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.oldCameraData = val;
          break;
        }
        case 30: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          // The location is a nested SerializableVector3 message, so it is read inside its own
          // sub-item bounds like the other nested objects.
          DataModel.SerializableVector3 val = Read(obj.location, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.location = val;
          break;
        }
        case 31: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.parentUID = val;
          break;
        }
        case 32: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.appVersion = val;
          break;
        }
        case 33: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.DataModelCharacter val = Read(obj.characterData, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.characterData = val;
          break;
        }
        case 34: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.languageCode = val;
          break;
        }
        case 35: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // Lists are changed in place. If obj already has a tagDatas list, the new items are
          // appended to it and no assignment is needed. If it has none, a new list is created,
          // filled, and assigned at the end.
          List<DataModel.DataModelTag> oldVal = obj.tagDatas;
          List<DataModel.DataModelTag> newVal = oldVal;
          if (newVal == null) newVal = new List<DataModel.DataModelTag>();
          var field = source.FieldNumber;
          do {
            // Each element of this repeated field is its own length-prefixed message, so the
            // StartSubItem and EndSubItem pair is opened and closed once per element inside the
            // loop.
            SubItemToken token = ProtoReader.StartSubItem(source);
            // The type's default is passed so that each element is read into a fresh object
            // instead of being merged into an existing one.
            DataModel.DataModelTag item = Read(default(DataModel.DataModelTag), source);
            ProtoReader.EndSubItem(token, source);
            newVal.Add(item);
          } while (source.TryReadFieldHeader(field));
          // The reference comparison assigns only when a new list was created. For example, if
          // tagDatas was null and two tags arrived, a new two-item list is assigned. If tagDatas
          // already held 3 items, it now holds 5 and is left in place.
          if ((object)oldVal != (object)newVal && newVal != null) obj.tagDatas = newVal;
          break;
        }
        case 36: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          DataModel.DataModelCamera val = Read(obj.cameraData, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.cameraData = val;
          break;
        }
        case 37: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.authorPictureUrl = val;
          break;
        }
        case 38: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.isSyncedWithServer = source.ReadBoolean();
          break;
        }
        case 39: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // hotScore uses the same DateTime decoding as the creation and modification dates, so
          // the writer must encode it as a DateTime too.
          obj.hotScore = ProtoBuf.BclHelpers.ReadDateTime(source);
          break;
        }
        case 40: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.cost = source.ReadInt32();
          break;
        }
        case 41: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          // The hero data goes through the same merge-into-existing pattern. The stored reference
          // changes only when the nested Read returns a non-null object.
          DataModel.DataModelHero val = Read(obj.heroData, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.heroData = val;
          break;
        }
        case 42: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.bgColor = val;
          break;
        }
        case 43: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.linkedId = source.ReadInt32();
          break;
        }
        case 44: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.linkedTitle = val;
          break;
        }
        case 47: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.locked = source.ReadBoolean();
          break;
        }
        case 48: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.parentAuthorName = val;
          break;
        }
        case 49: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.parentTitle = val;
          break;
        }
        case 50: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.hasReplayData = source.ReadBoolean();
          break;
        }
        case 51: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.challengeType = source.ReadInt32();
          break;
        }
        case 53: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          SubItemToken token = ProtoReader.StartSubItem(source);
          // The game data is read inside its own sub-item bounds. Any fields inside it that its
          // reader does not know are dealt with by that reader, not by this loop.
          DataModel.DataModelGameData val = Read(obj.gameData, source);
          ProtoReader.EndSubItem(token, source);
          if(val != null) obj.gameData = val;
          break;
        }
        case 54: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.linkedStatus = val;
          break;
        }
        case 55: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.editCount = source.ReadInt32();
          break;
        }
        case 56: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.editSeconds = source.ReadInt32();
          break;
        }
        case 57: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.hasImportedData = source.ReadBoolean();
          break;
        }
        case 58: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.meshUid = val;
          break;
        }
        case 59: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.originalCost = source.ReadInt32();
          break;
        }
        case 60: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.readOnly = source.ReadBoolean();
          break;
        }
        case 61: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // The sub-design UID strings follow the same in-place list rule as tagDatas. UIDs
          // already present stay at the front, and those read from the stream are appended in
          // order.
          List<string> oldVal = obj.subDesignUIDs;
          List<string> newVal = oldVal;
          if (newVal == null) newVal = new List<string>();
          var field = source.FieldNumber;
          do {
            // Each string is added exactly as the reader returns it, with no null check.
            newVal.Add(source.ReadString());
          } while (source.TryReadFieldHeader(field));
          if ((object)oldVal != (object)newVal && newVal != null) obj.subDesignUIDs = newVal;
          break;
        }
        case 62: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.matcap = source.ReadInt32();
          break;
        }
        case 63: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.parentAuthorId = source.ReadInt32();
          break;
        }
        case 64: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.baseParentUID = val;
          break;
        }
        case 65: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.baseParentAuthorId = source.ReadInt32();
          break;
        }
        case 66: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.baseParentAuthorName = val;
          break;
        }
        case 67: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          List<DataModel.DataModelAnimation> oldVal = obj.animations;
          List<DataModel.DataModelAnimation> newVal = oldVal;
          if (newVal == null) newVal = new List<DataModel.DataModelAnimation>();
          var field = source.FieldNumber;
          do {
            SubItemToken token = ProtoReader.StartSubItem(source);
            // Animations are read one element per loop pass, each inside its own sub-item bounds,
            // and appended to whatever list obj already holds.
            DataModel.DataModelAnimation item = Read(default(DataModel.DataModelAnimation), source);
            ProtoReader.EndSubItem(token, source);
            newVal.Add(item);
          } while (source.TryReadFieldHeader(field));
          if ((object)oldVal != (object)newVal && newVal != null) obj.animations = newVal;
          break;
        }
        case 68: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          List<DataModel.DataModelPresentationItem> oldVal = obj.presentationItems;
          List<DataModel.DataModelPresentationItem> newVal = oldVal;
          if (newVal == null) newVal = new List<DataModel.DataModelPresentationItem>();
          var field = source.FieldNumber;
          do {
            SubItemToken token = ProtoReader.StartSubItem(source);
            // Presentation items use the same per-element pattern. Elements in the list before the
            // read come before the ones decoded here.
            DataModel.DataModelPresentationItem item = Read(default(DataModel.DataModelPresentationItem), source);
            ProtoReader.EndSubItem(token, source);
            newVal.Add(item);
          } while (source.TryReadFieldHeader(field));
          if ((object)oldVal != (object)newVal && newVal != null) obj.presentationItems = newVal;
          break;
        }
        case 69: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          string val = source.ReadString();
          if(val != null) obj.lightColor = val;
          break;
        }
        case 70: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // ReadSingle decodes a 32-bit float.
          obj.lightAngle = source.ReadSingle();
          break;
        }
        case 71: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // The import entries are appended the same way. A list that already exists keeps its
          // identity, so other code holding a reference to it sees the new entries.
          List<DataModel.DesignImportData> oldVal = obj.designImportData;
          List<DataModel.DesignImportData> newVal = oldVal;
          if (newVal == null) newVal = new List<DataModel.DesignImportData>();
          var field = source.FieldNumber;
          do {
            SubItemToken token = ProtoReader.StartSubItem(source);
            DataModel.DesignImportData item = Read(default(DataModel.DesignImportData), source);
            ProtoReader.EndSubItem(token, source);
            newVal.Add(item);
          } while (source.TryReadFieldHeader(field));
          if ((object)oldVal != (object)newVal && newVal != null) obj.designImportData = newVal;
          break;
        }
        case 72: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.isInPrintQueue = source.ReadBoolean();
          break;
        }
        case 73: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          obj.isAnnotated = source.ReadBoolean();
          break;
        }
        // Field numbers with no case, such as 5, 13 to 18, 45, 46 and 52, end up here. The object
        // is still created, so a message made only of unknown fields still gives a non-null
        // result.
        default: {
          if(obj == null) {
            obj = new global::DataModel.DataModelDesign();
            ProtoReader.NoteObject(obj, source);
          }
          // SkipField moves past the payload according to its wire type, so the next header is
          // read from the right position.
          source.SkipField();
          break;
        }
      }
    }
    // A stream or sub-message with no fields leaves obj null after the loop. Creating and noting
    // it here ensures the caller always gets an instance back.
    if(obj == null) {
      obj = new global::DataModel.DataModelDesign();
      ProtoReader.NoteObject(obj, source);
    }
    return obj;
  }
}
