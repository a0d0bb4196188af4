/*
 * Maps integer keys to concrete model types, so the serializer's untyped Serialize and Deserialize
 * entry points can reach the typed Write and Read overloads. The constructor fills knownTypes, and
 * a key is simply a position in that array. The two switches do not read the array; they restate
 * its order by hand as case labels, so key 17 means DataModelMeshMetadata in all three places.
 * Serialize casts or unboxes the incoming object and calls Write. Deserialize casts the existing
 * instance and returns what Read produces, except for the keys routed through the static helpers
 * at the end, which replace a null existing value with default(T) before calling Read.
 */
using DataModel;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;

public sealed partial class DataModelSerializer : TypeModel
{
    /// <summary>
    /// One entry per key, from 0 to 82. The switches below never consult it, so nothing in them
    /// notices if the array and the case labels drift apart. A drift shows up only as casts to the
    /// wrong type at run time.
    /// </summary>
    private readonly Type[] knownTypes;

    /// <summary>
    /// Builds the type table that the key-based Serialize and Deserialize overrides dispatch on. A
    /// type's position in knownTypes is the same number as its case label in both switches, so the
    /// three lists must stay in the same order. Add a new type only at the end of the array and
    /// give it the next case number in both switches. Inserting, removing or reordering entries
    /// shifts every later index, so each later key would be cast to the wrong type.
    /// </summary>
    public DataModelSerializer()
    {
        // The array has 83 entries, indexed 0 to 82, matching the case labels 0 to 82 below. The
        // object entry at index 5 is part of that numbering, so it must keep its place even though
        // it is not a DataModel type.
        knownTypes = new Type[] {
            typeof(DataModel.SketchRecordNodesMoveAction),
            typeof(DataModel.SketchRecordNodesAction),
            typeof(DataModel.SketchRecordPointConstraintAction),
            typeof(DataModel.SketchRecordModifyPointConstraintAction),
            typeof(DataModel.SketchRecordGraphNodesAction),
            typeof(object),
            typeof(DataModel.DataModelCurve3),
            typeof(DataModel.DataModelDoodle),
            typeof(DataModel.DataModelCharacter),
            typeof(DataModel.DataModelShapeBase),
            typeof(DataModel.DataModelShapeBaseList),
            typeof(DataModel.DataModelUndoHistory),
            typeof(DataModel.DataModelUndoHistoryList),
            typeof(DataModel.DataKeyframe),
            typeof(DataModel.SerializableColor),
            typeof(DataModel.DataModelDesign),
            typeof(DataModel.DataModelMeshBase),
            typeof(DataModel.DataModelMeshMetadata),
            typeof(DataModel.DataModelTextureMetadata),
            typeof(DataModel.DataModelVideoMetadata),
            typeof(DataModel.DataModelGroupBase),
            typeof(DataModel.DataModelSwatch),
            typeof(DataModel.DataModelTag),
            typeof(DataModel.Item),
            typeof(DataModel.ItemState),
            typeof(DataModel.ItemType),
            typeof(DataModel.DataModelAssessment),
            typeof(DataModel.DataModelUser),
            typeof(DataModel.DataModelChallenge),
            typeof(DataModel.DataModelUserChallenge),
            typeof(DataModel.ChallengeCurriculumInfo),
            typeof(DataModel.DataModelTask),
            typeof(DataModel.DataModelUserTask),
            typeof(DataModel.PresentationItemType),
            typeof(DataModel.DataModelPresentationItem),
            typeof(DataModel.DataModelAnimation),
            typeof(DataModel.DataModelIntVector3),
            typeof(DataModel.DataModelIntAABB),
            typeof(DataModel.DataModelVoxel),
            typeof(DataModel.DataModelBlockerEditedBox),
            typeof(DataModel.DataModelBlockerUndoData),
            typeof(DataModel.DataModelGhostFrame),
            typeof(DataModel.DataModelGhostRun),
            typeof(DataModel.MEPlanet),
            typeof(DataModel.MEPlanetOcean),
            typeof(DataModel.MEPlanetPopulation),
            typeof(DataModel.MEPlanetStars),
            typeof(DataModel.ShaderColourOption),
            typeof(DataModel.InPlacePopulation),
            typeof(DataModel.SerializableSurfaceData),
            typeof(DataModel.SketchRecordActionGeneric),
            typeof(DataModel.PositionChangeContainer),
            typeof(DataModel.NodeInfoContainer),
            typeof(DataModel.SerializableVector3),
            typeof(DataModel.GradientType),
            typeof(DataModel.GradientOrientation),
            typeof(DataModel.ModifierType),
            typeof(DataModel.StableEdgeHandleProto),
            typeof(KeyValuePair<string, DataModel.SerializableSurfaceData>),
            typeof(DataModel.DataModelUndoRedoState),
            typeof(DataModel.UndoRedoType),
            typeof(DataModel.PrecisionType),
            typeof(DataModel.SerializableMatrix),
            typeof(DataModel.DataModelCamera),
            typeof(DataModel.DataModelHero),
            typeof(DataModel.DataModelGameData),
            typeof(DataModel.DesignImportData),
            typeof(DataModel.SerializableVector2),
            typeof(DataModel.MeshType),
            typeof(KeyValuePair<string, string>),
            typeof(DataModel.DataModelGameKitAtom),
            typeof(DataModel.SketchRecordType),
            typeof(KeyValuePair<string, DataModel.PositionChangeContainer>),
            typeof(KeyValuePair<string, DataModel.NodeInfoContainer>),
            typeof(KeyValuePair<int, bool>),
            typeof(KeyValuePair<string, DataModel.GraphNodeInfoContainer>),
            typeof(KeyValuePair<string, DataModel.GraphEdgeInfoContainer>),
            typeof(DataModel.FaceAnchorProto),
            typeof(DataModel.DataHeroPartSetup),
            typeof(DataModel.DataModelGameKitDataType),
            typeof(DataModel.GraphNodeInfoContainer),
            typeof(DataModel.GraphEdgeInfoContainer),
            typeof(DataModel.DataColorReplacement)
        };
    }

    /// <summary>
    /// Writes value as the type stored at knownTypes[key]. The cast in each case follows that
    /// mapping, so a value of any other type makes the cast throw InvalidCastException. Enum and
    /// KeyValuePair cases unbox the value, so a null value there throws NullReferenceException;
    /// nothing here guards against that. A key outside 0 to 82 matches no case and writes nothing,
    /// with no error.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        // Each case casts to the type at the same index of knownTypes. For example, key 17 casts
        // to DataModelMeshMetadata and calls the Write that emits that record's fields 1 to 39. A
        // subclass instance passes this cast but is then rejected by that Write's exact-type check
        // through ThrowUnexpectedSubtype.
        switch (key)
        {
            // The cast runs before Write is called. A value of the wrong type therefore throws
            // InvalidCastException before this call writes anything to dest.
            case 0:
                Write((DataModel.SketchRecordNodesMoveAction)value, dest);
                break;
            case 1:
                Write((DataModel.SketchRecordNodesAction)value, dest);
                break;
            case 2:
                Write((DataModel.SketchRecordPointConstraintAction)value, dest);
                break;
            case 3:
                Write((DataModel.SketchRecordModifyPointConstraintAction)value, dest);
                break;
            case 4:
                Write((DataModel.SketchRecordGraphNodesAction)value, dest);
                break;
            // Index 5 is typeof(object), so the value is passed on uncast to the object overload
            // of Write rather than to a typed one.
            case 5:
                // No cast is applied, so unlike every other case no InvalidCastException can arise
                // here, and whatever object arrives is handed over as it is.
                Write(value, dest);
                break;
            case 6:
                Write((DataModel.DataModelCurve3)value, dest);
                break;
            case 7:
                Write((DataModel.DataModelDoodle)value, dest);
                break;
            case 8:
                Write((DataModel.DataModelCharacter)value, dest);
                break;
            case 9:
                Write((DataModel.DataModelShapeBase)value, dest);
                break;
            case 10:
                Write((DataModel.DataModelShapeBaseList)value, dest);
                break;
            case 11:
                Write((DataModel.DataModelUndoHistory)value, dest);
                break;
            case 12:
                Write((DataModel.DataModelUndoHistoryList)value, dest);
                break;
            case 13:
                Write((DataModel.DataKeyframe)value, dest);
                break;
            case 14:
                Write((DataModel.SerializableColor)value, dest);
                break;
            case 15:
                Write((DataModel.DataModelDesign)value, dest);
                break;
            case 16:
                Write((DataModel.DataModelMeshBase)value, dest);
                break;
            case 17:
                // The mesh metadata writer skips null strings, zero integers and false flags, but
                // it always writes fields 8 and 28. A freshly defaulted record therefore still
                // produces output for its two DateTime fields.
                Write((DataModel.DataModelMeshMetadata)value, dest);
                break;
            case 18:
                Write((DataModel.DataModelTextureMetadata)value, dest);
                break;
            case 19:
                Write((DataModel.DataModelVideoMetadata)value, dest);
                break;
            case 20:
                Write((DataModel.DataModelGroupBase)value, dest);
                break;
            case 21:
                Write((DataModel.DataModelSwatch)value, dest);
                break;
            case 22:
                Write((DataModel.DataModelTag)value, dest);
                break;
            case 23:
                Write((DataModel.Item)value, dest);
                break;
            case 24:
                Write((DataModel.ItemState)value, dest);
                break;
            case 25:
                Write((DataModel.ItemType)value, dest);
                break;
            case 26:
                Write((DataModel.DataModelAssessment)value, dest);
                break;
            case 27:
                Write((DataModel.DataModelUser)value, dest);
                break;
            case 28:
                Write((DataModel.DataModelChallenge)value, dest);
                break;
            case 29:
                Write((DataModel.DataModelUserChallenge)value, dest);
                break;
            case 30:
                Write((DataModel.ChallengeCurriculumInfo)value, dest);
                break;
            case 31:
                Write((DataModel.DataModelTask)value, dest);
                break;
            case 32:
                Write((DataModel.DataModelUserTask)value, dest);
                break;
            case 33:
                Write((DataModel.PresentationItemType)value, dest);
                break;
            case 34:
                Write((DataModel.DataModelPresentationItem)value, dest);
                break;
            case 35:
                Write((DataModel.DataModelAnimation)value, dest);
                break;
            case 36:
                Write((DataModel.DataModelIntVector3)value, dest);
                break;
            case 37:
                Write((DataModel.DataModelIntAABB)value, dest);
                break;
            case 38:
                Write((DataModel.DataModelVoxel)value, dest);
                break;
            case 39:
                Write((DataModel.DataModelBlockerEditedBox)value, dest);
                break;
            case 40:
                Write((DataModel.DataModelBlockerUndoData)value, dest);
                break;
            case 41:
                Write((DataModel.DataModelGhostFrame)value, dest);
                break;
            case 42:
                Write((DataModel.DataModelGhostRun)value, dest);
                break;
            case 43:
                Write((DataModel.MEPlanet)value, dest);
                break;
            case 44:
                Write((DataModel.MEPlanetOcean)value, dest);
                break;
            case 45:
                Write((DataModel.MEPlanetPopulation)value, dest);
                break;
            case 46:
                Write((DataModel.MEPlanetStars)value, dest);
                break;
            case 47:
                Write((DataModel.ShaderColourOption)value, dest);
                break;
            case 48:
                Write((DataModel.InPlacePopulation)value, dest);
                break;
            case 49:
                Write((DataModel.SerializableSurfaceData)value, dest);
                break;
            case 50:
                // Key 50 sits far from the other sketch record types at 0 to 4. Keys follow array
                // position, not any grouping by kind, so a new sketch type still goes at the end
                // of the array.
                Write((DataModel.SketchRecordActionGeneric)value, dest);
                break;
            case 51:
                Write((DataModel.PositionChangeContainer)value, dest);
                break;
            case 52:
                Write((DataModel.NodeInfoContainer)value, dest);
                break;
            case 53:
                Write((DataModel.SerializableVector3)value, dest);
                break;
            case 54:
                Write((DataModel.GradientType)value, dest);
                break;
            case 55:
                Write((DataModel.GradientOrientation)value, dest);
                break;
            case 56:
                Write((DataModel.ModifierType)value, dest);
                break;
            case 57:
                Write((DataModel.StableEdgeHandleProto)value, dest);
                break;
            case 58:
                // The unbox needs the exact closed generic type. A boxed KeyValuePair<string,
                // object> holding surface data does not unbox to this pair and throws
                // InvalidCastException.
                Write((KeyValuePair<string, DataModel.SerializableSurfaceData>)value, dest);
                break;
            case 59:
                Write((DataModel.DataModelUndoRedoState)value, dest);
                break;
            case 60:
                Write((DataModel.UndoRedoType)value, dest);
                break;
            case 61:
                Write((DataModel.PrecisionType)value, dest);
                break;
            case 62:
                Write((DataModel.SerializableMatrix)value, dest);
                break;
            case 63:
                Write((DataModel.DataModelCamera)value, dest);
                break;
            case 64:
                Write((DataModel.DataModelHero)value, dest);
                break;
            case 65:
                Write((DataModel.DataModelGameData)value, dest);
                break;
            case 66:
                Write((DataModel.DesignImportData)value, dest);
                break;
            case 67:
                Write((DataModel.SerializableVector2)value, dest);
                break;
            case 68:
                // Writes a standalone MeshType value. The mesh metadata writer does not come
                // through here for its field 10; it maps the enum to wire numbers inline with its
                // own switch, so the two paths are kept separately.
                Write((DataModel.MeshType)value, dest);
                break;
            case 69:
                Write((KeyValuePair<string, string>)value, dest);
                break;
            case 70:
                Write((DataModel.DataModelGameKitAtom)value, dest);
                break;
            case 71:
                Write((DataModel.SketchRecordType)value, dest);
                break;
            case 72:
                Write((KeyValuePair<string, DataModel.PositionChangeContainer>)value, dest);
                break;
            case 73:
                Write((KeyValuePair<string, DataModel.NodeInfoContainer>)value, dest);
                break;
            case 74:
                // Both type arguments are value types, so this is the only pair in the table whose
                // key cannot be null after unboxing. Every other pair has a string key.
                Write((KeyValuePair<int, bool>)value, dest);
                break;
            case 75:
                Write((KeyValuePair<string, DataModel.GraphNodeInfoContainer>)value, dest);
                break;
            case 76:
                Write((KeyValuePair<string, DataModel.GraphEdgeInfoContainer>)value, dest);
                break;
            case 77:
                Write((DataModel.FaceAnchorProto)value, dest);
                break;
            case 78:
                Write((DataModel.DataHeroPartSetup)value, dest);
                break;
            case 79:
                Write((DataModel.DataModelGameKitDataType)value, dest);
                break;
            case 80:
                // The containers at 80 and 81 come after the pairs at 75 and 76 that hold them. A
                // type may sit later than a type that contains it, because its key is only its
                // position.
                Write((DataModel.GraphNodeInfoContainer)value, dest);
                break;
            case 81:
                Write((DataModel.GraphEdgeInfoContainer)value, dest);
                break;
            case 82:
                // Last valid key. A new type needs index 83 appended to knownTypes and a case 83
                // here and in Deserialize. Without both cases, this switch writes nothing for it
                // and Deserialize returns null.
                Write((DataModel.DataColorReplacement)value, dest);
                break;
        }
    }
    /// <summary>
    /// Reads the type stored at knownTypes[key]. value is the existing instance to merge into, or
    /// null when there is none. Class types can be cast from null directly. Enum and KeyValuePair
    /// types cannot be unboxed from null, so those keys go through the Read... helpers below
    /// instead of an inline cast.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        // Each case returns directly, so there is no fall-through. For key 17 with a null value,
        // the cast yields a null DataModelMeshMetadata, and Read gets no existing instance to
        // merge into.
        switch (key)
        {
            // A non-null value of a different type throws InvalidCastException in the cast, before
            // anything is read from source.
            case 0:
                return Read((DataModel.SketchRecordNodesMoveAction)value, source);
            case 1:
                return Read((DataModel.SketchRecordNodesAction)value, source);
            case 2:
                return Read((DataModel.SketchRecordPointConstraintAction)value, source);
            case 3:
                return Read((DataModel.SketchRecordModifyPointConstraintAction)value, source);
            case 4:
                return Read((DataModel.SketchRecordGraphNodesAction)value, source);
            // Mirrors case 5 in Serialize: the object entry is read through the untyped overload.
            case 5:
                // Because nothing is cast, a null existing value passes straight through to the
                // untyped Read.
                return Read(value, source);
            case 6:
                return Read((DataModel.DataModelCurve3)value, source);
            case 7:
                return Read((DataModel.DataModelDoodle)value, source);
            case 8:
                return Read((DataModel.DataModelCharacter)value, source);
            case 9:
                return Read((DataModel.DataModelShapeBase)value, source);
            case 10:
                return Read((DataModel.DataModelShapeBaseList)value, source);
            case 11:
                return Read((DataModel.DataModelUndoHistory)value, source);
            case 12:
                return Read((DataModel.DataModelUndoHistoryList)value, source);
            case 13:
                return Read((DataModel.DataKeyframe)value, source);
            case 14:
                return Read((DataModel.SerializableColor)value, source);
            case 15:
                return Read((DataModel.DataModelDesign)value, source);
            case 16:
                return Read((DataModel.DataModelMeshBase)value, source);
            case 17:
                return Read((DataModel.DataModelMeshMetadata)value, source);
            case 18:
                return Read((DataModel.DataModelTextureMetadata)value, source);
            case 19:
                return Read((DataModel.DataModelVideoMetadata)value, source);
            case 20:
                return Read((DataModel.DataModelGroupBase)value, source);
            case 21:
                return Read((DataModel.DataModelSwatch)value, source);
            case 22:
                return Read((DataModel.DataModelTag)value, source);
            case 23:
                return Read((DataModel.Item)value, source);
            case 24:
                // ItemState is cast inline, while its neighbour ItemType at 25 goes through a
                // helper. The route a case takes decides how a null value is handled, so a new
                // entry that cannot be cast from null needs a helper of the same shape.
                return Read((DataModel.ItemState)value, source);
            // ItemType is one of the value types in the table. Unboxing a null value would throw,
            // so the helper supplies a default when there is no existing value.
            case 25:
                return ReadItemType(value, source);
            case 26:
                return Read((DataModel.DataModelAssessment)value, source);
            case 27:
                return Read((DataModel.DataModelUser)value, source);
            case 28:
                return Read((DataModel.DataModelChallenge)value, source);
            case 29:
                return Read((DataModel.DataModelUserChallenge)value, source);
            case 30:
                return Read((DataModel.ChallengeCurriculumInfo)value, source);
            case 31:
                return Read((DataModel.DataModelTask)value, source);
            case 32:
                return Read((DataModel.DataModelUserTask)value, source);
            case 33:
                // PresentationItemType goes through a helper, while DataModelPresentationItem at
                // 34 is cast inline, so these two neighbouring keys treat a null value
                // differently.
                return ReadPresentationItemType(value, source);
            case 34:
                return Read((DataModel.DataModelPresentationItem)value, source);
            case 35:
                return Read((DataModel.DataModelAnimation)value, source);
            case 36:
                return Read((DataModel.DataModelIntVector3)value, source);
            case 37:
                return Read((DataModel.DataModelIntAABB)value, source);
            case 38:
                return Read((DataModel.DataModelVoxel)value, source);
            case 39:
                return Read((DataModel.DataModelBlockerEditedBox)value, source);
            case 40:
                return Read((DataModel.DataModelBlockerUndoData)value, source);
            case 41:
                return Read((DataModel.DataModelGhostFrame)value, source);
            case 42:
                return Read((DataModel.DataModelGhostRun)value, source);
            case 43:
                return Read((DataModel.MEPlanet)value, source);
            case 44:
                return Read((DataModel.MEPlanetOcean)value, source);
            case 45:
                return Read((DataModel.MEPlanetPopulation)value, source);
            case 46:
                return Read((DataModel.MEPlanetStars)value, source);
            case 47:
                return Read((DataModel.ShaderColourOption)value, source);
            case 48:
                return Read((DataModel.InPlacePopulation)value, source);
            case 49:
                return Read((DataModel.SerializableSurfaceData)value, source);
            case 50:
                return Read((DataModel.SketchRecordActionGeneric)value, source);
            case 51:
                return Read((DataModel.PositionChangeContainer)value, source);
            case 52:
                return Read((DataModel.NodeInfoContainer)value, source);
            case 53:
                return Read((DataModel.SerializableVector3)value, source);
            case 54:
                // Keys 54, 55 and 56 are three consecutive helper cases. Each one unboxes a
                // non-null value or starts from the type's default.
                return ReadGradientType(value, source);
            case 55:
                return ReadGradientOrientation(value, source);
            case 56:
                return ReadModifierType(value, source);
            case 57:
                return Read((DataModel.StableEdgeHandleProto)value, source);
            // KeyValuePair is a struct, so a null existing value cannot be cast here either. The
            // helper starts from a pair whose key and value are both default (null for the string
            // key).
            case 58:
                return ReadSurfaceDataPair(value, source);
            case 59:
                return Read((DataModel.DataModelUndoRedoState)value, source);
            case 60:
                return ReadUndoRedoType(value, source);
            case 61:
                return ReadPrecisionType(value, source);
            case 62:
                return Read((DataModel.SerializableMatrix)value, source);
            case 63:
                return Read((DataModel.DataModelCamera)value, source);
            case 64:
                return Read((DataModel.DataModelHero)value, source);
            case 65:
                return Read((DataModel.DataModelGameData)value, source);
            case 66:
                return Read((DataModel.DesignImportData)value, source);
            case 67:
                return Read((DataModel.SerializableVector2)value, source);
            case 68:
                // With no existing value, the read starts from default(MeshType), the enum value
                // whose number is 0.
                return ReadMeshType(value, source);
            case 69:
                // With no existing pair, the read starts with both the key and the value null,
                // since both are strings.
                return ReadStringPair(value, source);
            case 70:
                return Read((DataModel.DataModelGameKitAtom)value, source);
            case 71:
                return ReadSketchRecordType(value, source);
            case 72:
                return ReadPositionChangePair(value, source);
            case 73:
                return ReadNodeInfoPair(value, source);
            // For KeyValuePair<int, bool> the default pair is (0, false).
            case 74:
                return ReadIntBoolPair(value, source);
            case 75:
                return ReadGraphNodeInfoPair(value, source);
            case 76:
                return ReadGraphEdgeInfoPair(value, source);
            case 77:
                return Read((DataModel.FaceAnchorProto)value, source);
            case 78:
                return Read((DataModel.DataHeroPartSetup)value, source);
            case 79:
                // Sits among inline-cast keys 77, 78, 80, 81 and 82. Only its route through a
                // helper sets it apart as needing a default start value.
                return ReadGameKitDataType(value, source);
            case 80:
                return Read((DataModel.GraphNodeInfoContainer)value, source);
            case 81:
                return Read((DataModel.GraphEdgeInfoContainer)value, source);
            case 82:
                return Read((DataModel.DataColorReplacement)value, source);
        }
        // Reached only when key is outside 0 to 82. Callers get null instead of an exception, so a
        // missing case for a newly added type fails quietly here.
        return null;
    }

    /// <summary>
    /// Each helper below has the same shape. A boxed existing value is unboxed and merged into. A
    /// null value is replaced by default(T), which for an enum is the member whose numeric value is
    /// 0. That is still the default even when the enum declares no member with value 0. The result
    /// is returned boxed as object.
    /// </summary>
    internal static object ReadItemType(object value, ProtoReader source)
    {
        // A non-null value is unboxed to ItemType. A boxed value of an unrelated type throws
        // InvalidCastException here, not inside Read.
        if (value != null)
        {
            // Unboxing copies the value, so Read works on that copy. The caller sees the result
            // only through the returned object, never through the box it passed in.
            return Read((DataModel.ItemType)value, source);
        }
        // The start value is default(ItemType), the same value an unassigned ItemType field holds.
        return Read(default(DataModel.ItemType), source);
    }

    /// <summary>
    /// Serves key 33, with the same two branches as ReadItemType; only the target type differs.
    /// </summary>
    internal static object ReadPresentationItemType(object value, ProtoReader source)
    {
        // The null test must come before the unbox, because unboxing null to a value type throws
        // NullReferenceException.
        if (value != null)
        {
            return Read((DataModel.PresentationItemType)value, source);
        }
        return Read(default(DataModel.PresentationItemType), source);
    }

    /// <summary>
    /// Serves key 54. A non-null argument must be a boxed GradientType, or the unbox throws
    /// InvalidCastException.
    /// </summary>
    internal static object ReadGradientType(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.GradientType)value, source);
        }
        return Read(default(DataModel.GradientType), source);
    }

    /// <summary>
    /// Serves key 55, with the same null-to-default shape for GradientOrientation.
    /// </summary>
    internal static object ReadGradientOrientation(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.GradientOrientation)value, source);
        }
        return Read(default(DataModel.GradientOrientation), source);
    }

    /// <summary>
    /// Serves key 56, with the same null-to-default shape for ModifierType.
    /// </summary>
    internal static object ReadModifierType(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.ModifierType)value, source);
        }
        return Read(default(DataModel.ModifierType), source);
    }

    /// <summary>
    /// Same pattern for a pair type. Without this guard, reading a pair with no existing instance
    /// would throw while unboxing, before any data is read.
    /// </summary>
    internal static object ReadSurfaceDataPair(object value, ProtoReader source)
    {
        // A boxed pair is unboxed as a copy. Changes that Read makes come back only through the
        // returned object, not through the box passed in as value.
        if (value != null)
        {
            return Read((KeyValuePair<string, DataModel.SerializableSurfaceData>)value, source);
        }
        // The start pair has a null string key and default(SerializableSurfaceData) as its value.
        return Read(default(KeyValuePair<string, DataModel.SerializableSurfaceData>), source);
    }

    /// <summary>
    /// Serves key 60. UndoRedoType is routed here, while DataModelUndoRedoState at 59 is cast
    /// inline in Deserialize.
    /// </summary>
    internal static object ReadUndoRedoType(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.UndoRedoType)value, source);
        }
        return Read(default(DataModel.UndoRedoType), source);
    }

    /// <summary>
    /// Serves key 61, with the same null-to-default shape for PrecisionType.
    /// </summary>
    internal static object ReadPrecisionType(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.PrecisionType)value, source);
        }
        return Read(default(DataModel.PrecisionType), source);
    }

    /// <summary>
    /// Serves key 68. This path handles a standalone MeshType, separate from field 10 inside a mesh
    /// metadata record.
    /// </summary>
    internal static object ReadMeshType(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.MeshType)value, source);
        }
        return Read(default(DataModel.MeshType), source);
    }

    /// <summary>
    /// Serves key 69. Unboxing needs exactly KeyValuePair&lt;string, string&gt;; a pair with any
    /// other type arguments throws InvalidCastException.
    /// </summary>
    internal static object ReadStringPair(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((KeyValuePair<string, string>)value, source);
        }
        return Read(default(KeyValuePair<string, string>), source);
    }

    /// <summary>
    /// Serves key 71, with the same null-to-default shape for SketchRecordType.
    /// </summary>
    internal static object ReadSketchRecordType(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((DataModel.SketchRecordType)value, source);
        }
        return Read(default(DataModel.SketchRecordType), source);
    }

    /// <summary>
    /// Serves key 72. With no existing pair, the key starts as null and the value as
    /// default(PositionChangeContainer).
    /// </summary>
    internal static object ReadPositionChangePair(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((KeyValuePair<string, DataModel.PositionChangeContainer>)value, source);
        }
        return Read(default(KeyValuePair<string, DataModel.PositionChangeContainer>), source);
    }

    /// <summary>
    /// Serves key 73. With no existing pair, the key starts as null and the value as
    /// default(NodeInfoContainer).
    /// </summary>
    internal static object ReadNodeInfoPair(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((KeyValuePair<string, DataModel.NodeInfoContainer>)value, source);
        }
        return Read(default(KeyValuePair<string, DataModel.NodeInfoContainer>), source);
    }

    /// <summary>
    /// Both parts of this pair are value types, so the default starts from key 0 and value false,
    /// not from nulls.
    /// </summary>
    internal static object ReadIntBoolPair(object value, ProtoReader source)
    {
        if (value != null)
        {
            // The unbox needs exactly KeyValuePair<int, bool>. A boxed pair with other type
            // arguments, such as long and bool, throws InvalidCastException.
            return Read((KeyValuePair<int, bool>)value, source);
        }
        return Read(default(KeyValuePair<int, bool>), source);
    }

    /// <summary>
    /// Serves key 75. The container type of its value also has its own key, 80, cast inline in
    /// Deserialize.
    /// </summary>
    internal static object ReadGraphNodeInfoPair(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((KeyValuePair<string, DataModel.GraphNodeInfoContainer>)value, source);
        }
        return Read(default(KeyValuePair<string, DataModel.GraphNodeInfoContainer>), source);
    }

    /// <summary>
    /// Serves key 76. The container type of its value also has its own key, 81, cast inline in
    /// Deserialize.
    /// </summary>
    internal static object ReadGraphEdgeInfoPair(object value, ProtoReader source)
    {
        if (value != null)
        {
            return Read((KeyValuePair<string, DataModel.GraphEdgeInfoContainer>)value, source);
        }
        return Read(default(KeyValuePair<string, DataModel.GraphEdgeInfoContainer>), source);
    }

    /// <summary>
    /// DataModelGameKitDataType goes through a helper because case 79 needs one, which means it is
    /// a value type. Like the other enum-style helpers, it falls back to its zero value when value
    /// is null.
    /// </summary>
    internal static object ReadGameKitDataType(object value, ProtoReader source)
    {
        // Serves key 79, the last key in the table that goes through a helper. Keys 80 to 82 are
        // all cast inline.
        if (value != null)
        {
            return Read((DataModel.DataModelGameKitDataType)value, source);
        }
        return Read(default(DataModel.DataModelGameKitDataType), source);
    }
}
