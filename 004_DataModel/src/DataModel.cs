/*
 * Defines the protobuf-net contracts used to save and exchange a scene: shapes with their
 * keyframes, undo history, animations, presentation items, mesh geometry, mesh and texture
 * metadata, game items and ghost runs. Each class is a plain data holder, and its numbered
 * ProtoMember tags, not its field names, identify values in the encoded bytes, so a tag must never
 * be renumbered or reused once data has been written. The only behaviour is a few constructors,
 * FaceAnchorProto.NullAnchor and DataModelMeshMetadata.ContainsTag. DataKeyframe's copy
 * constructor relies on SerializableColor's copy constructor, so that a copied keyframe shares no
 * colour, list or matrix object with its source.
 */
using System.Collections.Generic;
using System;
using ProtoBuf;


namespace DataModel
{
	/// <summary>
	/// A plain x, y, z float triple under tags 1 to 3, so it can be encoded by protobuf-net in the
	/// places where vectors are stored.
	/// </summary>
	[ProtoContract]
	public class SerializableVector3
	{
		[ProtoMember (1)]
		public float x;
		[ProtoMember (2)]
		public float y;
		[ProtoMember (3)]
		public float z;

		/// <summary>
		/// Sets all three components to zero explicitly, which gives the same values the fields
		/// would get by default.
		/// </summary>
		public SerializableVector3() {
			x = 0f;
			y = 0f;
			z = 0f;
		}

		public SerializableVector3(float ix, float iy, float iz) {
			x = ix;

			y = iy;

			z = iz;

		}
	}

    /// <summary>
    /// Two-component counterpart of SerializableVector3. DataModelMeshBase stores its uv array with
    /// this type.
    /// </summary>
    [ProtoContract]
    public class SerializableVector2
    {
        [ProtoMember(1)]
        public float x;
        [ProtoMember(2)]
        public float y;

        public SerializableVector2()
        {
            x = 0f;
            y = 0f;
        }

        public SerializableVector2(float ix, float iy)
        {
            x = ix;

            y = iy;
        }
    }


	/// <summary>
	/// RGBA colour with each channel held as a byte, so every channel ranges from 0 to 255.
	/// </summary>
	[ProtoContract]
	public class SerializableColor{

		[ProtoMember (1)]
		public byte r;

		[ProtoMember (2)]
		public byte g;

		[ProtoMember (3)]
		public byte b;

		[ProtoMember (4)]
		public byte a;

		// Required empty constructor for protobuf
        public SerializableColor() {}

		public SerializableColor(byte red, byte green, byte blue, byte alpha)
		{
			r = red;
			g = green;
			b = blue;
			a = alpha;
		}

		/// <summary>
		/// Copies the four channels into a new instance, so later changes to either colour leave
		/// the other unchanged. other must not be null, because its fields are read directly.
		/// </summary>
		public SerializableColor(SerializableColor other)
		{
			r = other.r;
			g = other.g;
			b = other.b;
			a = other.a;
		}
    }


	/// <summary>
	/// One sampled frame of a ghost run: a position, a direction, a time value and a jump flag.
	/// </summary>
	[ProtoContract]
	public class DataModelGhostFrame
	{
		[ProtoMember(1)]
		public SerializableVector3 points;

		[ProtoMember(2)]
		public SerializableVector3 directions;

		[ProtoMember(3)]
		public float time;	

		[ProtoMember(4)]
        public bool jump;		            
	}

	/// <summary>
	/// Holds a challenge id and its frames. ghostFrames has no initializer, so it stays null until
	/// assigned or filled by deserialization.
	/// </summary>
	[ProtoContract]
	public class DataModelGhostRun
	{
		[ProtoMember(1)]
		public int challengeId;

		[ProtoMember(2)]
		public List<DataModelGhostFrame> ghostFrames;
	}



    /// <summary>
    /// A named and coloured set of atoms. Item holds a list of these in itemStates, next to its own
    /// itemAtoms list.
    /// </summary>
    [ProtoContract]
    public class ItemState
    {
        [ProtoMember(1)]
        public string title;

        [ProtoMember(2)]
        public string description;

        [ProtoMember(3)]
        public SerializableColor colour;

        [ProtoMember(4)]
        public List<DataModelGameKitAtom> itemAtoms;
    }

    /// <summary>
    /// Game item with position, rotation, type, a byte of data, an integer value, atom lists and
    /// identifying strings under tags 1 to 10. None of its lists is initialized here.
    /// </summary>
    [ProtoContract]
    public class Item
    {
        [ProtoMember(1)]
        public SerializableVector3 itemPosition;

        [ProtoMember(2)]
        public ItemType itemType;

        [ProtoMember(3)]
        public byte itemData;

        [ProtoMember(4)]
        public int itemValue;

        [ProtoMember(5)]
        public List<DataModelGameKitAtom> itemAtoms;

        [ProtoMember(6)]
        public List<ItemState> itemStates;

        [ProtoMember(7)]
        public SerializableVector3 itemRotation;

        [ProtoMember(8)]
        public int id;

        [ProtoMember(9)]
        public string name;

        [ProtoMember(10)]
        public string lookUID;
    }

    /// <summary>
    /// name and username start as empty strings rather than null, while the atoms and cameraStates
    /// lists start as null.
    /// </summary>
    [ProtoContract]
    public class DataModelPresentationItem
    {

        [ProtoMember(1)]
        public PresentationItemType itemType;

        [ProtoMember(2)]
        public string name = "";

        [ProtoMember(3)]
        public int shapeID;

        [ProtoMember(4)]
        public int userID;

        [ProtoMember(5)]
        public DataModelGameKitAtom rootAtom;

        [ProtoMember(6)]
        public List<DataModelGameKitAtom> atoms;

        [ProtoMember(7)]
        public List<DataModelCamera> cameraStates;

        [ProtoMember(8)]
        public string username = "";
    }

    /// <summary>
    /// Serialized form of one shape, under tags 1 to 55. Of its lists, only createdByNodeIds is
    /// created by an initializer; keyframes, modifiers, visibilityFlags, createdByShapes and
    /// bevelEdgeHandles stay null until assigned.
    /// </summary>
    [ProtoContract]
    public class DataModelShapeBase {

        [ProtoMember(1)]
        public List<DataKeyframe> keyframes;

        [ProtoMember(2)]
        public string meshUID = "";

        [ProtoMember(3)]
        public string textureUID = "";

        [ProtoMember(4)]
        public bool isText ;

        [ProtoMember(5)]
        public string text;

        [ProtoMember(6)]
        public string fontName ;

        [ProtoMember(7)]
        public GradientType baseGradient;

        [ProtoMember(8)]
        public GradientType textureGradient;

        [ProtoMember(9)]
        public bool isVideo;

        [ProtoMember(10)]
        public string groupUID = "";

        [ProtoMember(11)]
        public int groupCreatorID;

        [ProtoMember(12)]
        public GradientOrientation baseGradientOrientation;

        [ProtoMember(13)]
        public GradientOrientation textureGradientOrientation;

        [ProtoMember(14)]
        public List<ModifierType> modifiers;

        [ProtoMember(15)]
        public bool isSnapping;

        [ProtoMember(16)]
        public bool isIgnoringBoolean;

        /// <summary>
        /// shapeID and parentShapeID start at -1 rather than 0 on a newly constructed instance.
        /// </summary>
        [ProtoMember(17)]
        public int shapeID = -1;

        [ProtoMember(18)]
        public int parentShapeID = -1;

        [ProtoMember(19)]
        public List<string> visibilityFlags;
        [ProtoMember(20)]
        public bool isFlipped;

        [ProtoMember(21)]
        public float gearRadius;

        [ProtoMember(22)]
        public float gearThickness;

        [ProtoMember(23)]
        public int toothCount;

        [ProtoMember(24)]
        public float toothLength;

        [ProtoMember(25)]
        public float toothWidth;

        [ProtoMember(26)]
        public float toothAngleOffset;

        [ProtoMember(27)]
        public float toothValleySize;

        [ProtoMember(28)]
        public float toothValleyAngleOffset;

        [ProtoMember(29)]
        public float toothSkew;

        [ProtoMember(30)]
        public float twistAngle;

        [ProtoMember(31)]
        public bool hasPower;

        [ProtoMember(32)]
        public bool isJoined;

        [ProtoMember(33)]
        public int joinedGearID;

        [ProtoMember(34)]
        public int joinedPinIndex;

        [ProtoMember(35)]
        public int groupID;

        [ProtoMember(36)]
        public bool isGroupKing;

        [ProtoMember(37)]
        public bool isFlippedY;

        [ProtoMember(38)]
        public bool isFlippedZ;

        [ProtoMember(39)]
        public bool wasMergedByBoolean;

        [ProtoMember(40)]
        public List<int> createdByShapes;

        [ProtoMember(41)]
        public int booleanMaster;

        [ProtoMember(42)]
        public int booleanStyleMaster;

        [ProtoMember(43)]
        public bool isLocked;

        [ProtoMember(44)]
        public bool isAnnotation;

        [ProtoMember(45)]
        public bool facesCamera;

        [ProtoMember(46)]
        public int orderBy;

        [ProtoMember(47)]
        public string username;

        [ProtoMember(48)]
        public int userID;

        [ProtoMember(49)]
        public string audioID;

        [ProtoMember(50)]
        public bool isAudioUploaded;
        /// <summary>
        /// This list is created empty at construction, so code can add to it without a null check.
        /// </summary>
        [ProtoMember(51)]
        public List<string> createdByNodeIds = new List<string>();

        [ProtoMember(52)]
        public float extrudedHeight;

        [ProtoMember(53)]
        public float actionFloatValue;

        [ProtoMember(54)]
        public int actionIntValue;

        /// <summary>
        /// Edge handles stored as StableEdgeHandleProto records, defined below.
        /// </summary>
        [ProtoMember(55)]
        public List<StableEdgeHandleProto> bevelEdgeHandles;
    }

    /// <summary>
    /// Describes a face by its centroid, normal and vertex count. isNull marks an absent face
    /// explicitly, so a placeholder can still be stored as an object rather than as a null
    /// reference.
    /// </summary>
    [ProtoContract]
    public class FaceAnchorProto
    {
        [ProtoMember(1)]
        public SerializableVector3 centroid;

        [ProtoMember(2)]
        public SerializableVector3 normal;

        [ProtoMember(3)]
        public int vertexCount;

        [ProtoMember(4)]
        public bool isNull;

        /// <summary>
        /// Returns an instance with only isNull set; centroid and normal stay null and vertexCount
        /// stays 0, so readers should check isNull before using them.
        /// </summary>
        public static FaceAnchorProto NullAnchor()
        {
            return new FaceAnchorProto { isNull = true };
        }
    }

    /// <summary>
    /// Identifies an edge by its two endpoint positions, the faces on either side and the two
    /// original indices. Each record carries its own schemaVersion value.
    /// </summary>
    [ProtoContract]
    public class StableEdgeHandleProto
    {
        [ProtoMember(1)]
        public uint schemaVersion;

        [ProtoMember(2)]
        public SerializableVector3 positionA;

        [ProtoMember(3)]
        public SerializableVector3 positionB;

        [ProtoMember(4)]
        public FaceAnchorProto faceLeft;

        [ProtoMember(5)]
        public FaceAnchorProto faceRight;

        [ProtoMember(6)]
        public int originalIndexA;

        [ProtoMember(7)]
        public int originalIndexB;
    }


	/// <summary>
	/// One undo step: the affected shape states, an action type, related shape ids, the camera
	/// position and direction, and the username. serializedShapes and relatedShapeIDs are created
	/// empty at construction.
	/// </summary>
	[ProtoContract]
	public class DataModelUndoHistory{

		[ProtoMember(1)]
		public List<DataModelUndoRedoState> serializedShapes = new List<DataModelUndoRedoState>();

		[ProtoMember(2)]
		public UndoRedoType actionType;

		[ProtoMember(3)]
		public DateTime modificationDate;

		[ProtoMember(4)]
		public string parentUID;

		[ProtoMember(5)]
		public List<int> relatedShapeIDs = new List<int>();

		[ProtoMember(6)]
		public SerializableVector3 cameraPos;

		[ProtoMember(7)]
		public SerializableVector3 cameraDir;

		[ProtoMember(8)]
		public string username;

		[ProtoMember(9)]
		public bool resizeMode;

		/// <summary>
		/// Tag 10 is not used; precisionType is carried under tag 11.
		/// </summary>
		[ProtoMember(11)]
		public PrecisionType precisionType;
	}

	/// <summary>
	/// Undo state for one shape. The tags do not follow field order (shapeID is 7, the others 2 to
	/// 6) and tag 1 is unused; the numbers are what must be kept stable.
	/// </summary>
	[ProtoContract]
	public class DataModelUndoRedoState{
		[ProtoMember(7)]
		public int shapeID;

		[ProtoMember(2)]
		public SerializableVector3 _pos;

		[ProtoMember(3)]
		public SerializableVector3 _rot;

		[ProtoMember(4)]
		public SerializableVector3 _scale;

		[ProtoMember(5)]
		public float zValue;

		/// <summary>
		/// The shape's data is held as an opaque byte array instead of a nested contract.
		/// </summary>
		[ProtoMember(6)]
		public byte[] bufferDataModelShape;
	}

	/// <summary>
	/// Top-level container holding shapes, undo history, animations, presentation items and sketch
	/// meshes. Every collection starts empty, so a fresh instance can be filled or encoded without
	/// null checks. Undo history has two fields: a list under tag 2 and a byte array under tag 3.
	/// </summary>
	[ProtoContract]
	public class DataModelShapeBaseList{

		[ProtoMember(1)]
		public List<DataModelShapeBase> serializedShapes = new List<DataModelShapeBase>();

		[ProtoMember(2)]
		public List<DataModelUndoHistory> undoHistory = new List<DataModelUndoHistory>();

		[ProtoMember(3)]
		public byte[] compressedUndoHistory;

		[ProtoMember(4)]
		public List<DataModelAnimation> animations = new List<DataModelAnimation>();

		[ProtoMember(5)]
		public List<DataModelPresentationItem> presentationItems = new List<DataModelPresentationItem>();

        /// <summary>
        /// An auto-property with an initializer, so the dictionary exists from construction.
        /// protobuf-net encodes a dictionary as repeated key and value pairs.
        /// </summary>
        [ProtoMember(6)]
        public Dictionary<string, SerializableSurfaceData> SketchMeshes { get; set; } = new Dictionary<string, SerializableSurfaceData>();
	}

	/// <summary>
	/// Wraps a list of undo steps so that the history can be encoded as a message of its own.
	/// </summary>
	[ProtoContract]
	public class DataModelUndoHistoryList{
		[ProtoMember(1)]
		public List<DataModelUndoHistory> undoHistory = new List<DataModelUndoHistory>();
	}

	/// <summary>
	/// Names a keyframe range, given by start and end indices, and the ids of the shapes it applies
	/// to. shapeIDs starts empty.
	/// </summary>
	[ProtoContract]
	public class DataModelAnimation{
		[ProtoMember(1)]
		public string name;

		[ProtoMember(2)]
		public int keyframeStartIndex;

		[ProtoMember(3)]
		public int keyframeEndIndex;

		[ProtoMember(4)]
		public List<int> shapeIDs = new List<int>();
	}

	/// <summary>
	/// Full transform and appearance state of a shape at one time value: position, rotation, scale,
	/// shear, five colours, texture and gradient settings, modifier parameters, snap values,
	/// material values and two matrices.
	/// </summary>
	[ProtoContract]
	public class DataKeyframe
	{
		[ProtoMember(1)]
		public float time;

		[ProtoMember(2)]
		public float positionX;

		[ProtoMember(3)]
		public float positionY;

		[ProtoMember(4)]
		public float rotation;

		[ProtoMember(5)]
		public float scaleX;

		[ProtoMember(6)]
		public float scaleY;

		[ProtoMember(7)]
		public float shearX;

		[ProtoMember(8)]
		public float shearY;

		[ProtoMember(9)]
		public SerializableColor colorPrimary;

		[ProtoMember(10)]
		public SerializableColor colorSecondary;

		[ProtoMember(11)]
		public SerializableColor colorOutline;

		[ProtoMember(12)]
		public SerializableColor colorGradient;

		[ProtoMember(13)]
		public SerializableColor colorTexGradient;

		[ProtoMember(14)]
		public float texScaleX;

		[ProtoMember(15)]
		public float texScaleY;

		[ProtoMember(16)]
		public float gradRamp;

		[ProtoMember(17)]
		public float gradTexRamp;

        /// <summary>
        /// The field order here differs from the tag order; positionZ and scaleZ (21, 22) come
        /// after the texture offsets (19, 20).
        /// </summary>
        [ProtoMember(18)]
        public float outlineWidth;

		[ProtoMember(19)]
		public float texOffsetX;

		[ProtoMember(20)]
		public float texOffsetY;

		[ProtoMember(21)]
		public float positionZ;

		[ProtoMember(22)]
		public float scaleZ;

		[ProtoMember(23)]
		public List<float> modifierParams;

        [ProtoMember(24)]
        public float snapRotationX;

        [ProtoMember(25)]
        public float snapRotationY;

        [ProtoMember(26)]
        public float snapRotationZ;

        [ProtoMember(27)]
        public float snapOffsetZ;

        [ProtoMember(28)]
        public float metallic;

        [ProtoMember(29)]
        public float smoothness;

        [ProtoMember(30)]
        public float normalStrength;

        [ProtoMember(31)]
        public SerializableMatrix extraTransformMatrix;

        [ProtoMember(32)]
        public SerializableMatrix totalTransformMatrix;

        [ProtoMember(33)]
        public int matcap;

		/// <summary>
		/// Creates every reference field, so a new keyframe has five colours with all channels 0,
		/// an empty modifierParams list and two new matrices. The copy constructor below depends on
		/// these being non-null in its source.
		/// </summary>
		public DataKeyframe()
		{
			colorPrimary = new SerializableColor();
			colorSecondary = new SerializableColor();
			colorOutline = new SerializableColor();
			colorGradient = new SerializableColor();
			colorTexGradient = new SerializableColor();
			modifierParams = new List<float>();
            extraTransformMatrix = new SerializableMatrix();
            totalTransformMatrix = new SerializableMatrix();
        }

		/// <summary>
		/// Deep copy: each colour, the modifier list and both matrices are new objects, so editing
		/// the copy never changes other. other and all of its reference fields must be non-null. A
		/// field added to this class must also be copied here, or copies will silently lose its
		/// value.
		/// </summary>
		public DataKeyframe(DataKeyframe other)
		{
			time = other.time;
			positionX = other.positionX;
			positionY = other.positionY;
			rotation = other.rotation;
			scaleX = other.scaleX;
			scaleY = other.scaleY;
			shearX = other.shearX;
			shearY = other.shearY;
			colorPrimary = new SerializableColor(other.colorPrimary);
			colorSecondary = new SerializableColor(other.colorSecondary);
			colorOutline = new SerializableColor(other.colorOutline);
			colorGradient = new SerializableColor(other.colorGradient);
			colorTexGradient = new SerializableColor(other.colorTexGradient);
			texScaleX = other.texScaleX;
			texScaleY = other.texScaleY;
			texOffsetX = other.texOffsetX;
			texOffsetY = other.texOffsetY;
			gradRamp = other.gradRamp;
			gradTexRamp = other.gradTexRamp;
			outlineWidth = other.outlineWidth;
			positionZ = other.positionZ;
			scaleZ = other.scaleZ;
			// Copies the values one by one into a new list, so the two keyframes do not share a
			// list.
			modifierParams = new List<float>();
			foreach (float f in other.modifierParams)
			{
				modifierParams.Add(f);
			}
            snapRotationX = other.snapRotationX;
            snapRotationY = other.snapRotationY;
            snapRotationZ = other.snapRotationZ;
            snapOffsetZ = other.snapOffsetZ;
            metallic = other.metallic;
            smoothness = other.smoothness;
            normalStrength = other.normalStrength;
            extraTransformMatrix =  new SerializableMatrix(other.extraTransformMatrix);
            totalTransformMatrix = new SerializableMatrix(other.totalTransformMatrix);
            matcap = other.matcap;
        }
	}

	/// <summary>
	/// Mesh geometry as parallel arrays of vertices, uvs, triangles, control points and normals,
	/// plus voxel and surface data. The tags jump from 13 to 20, 30 and 40. None of the arrays is
	/// initialized here.
	/// </summary>
	[ProtoContract]
	public class DataModelMeshBase{

		[ProtoMember(1)]
		public SerializableVector3[] vertices;

		[ProtoMember(2)]
		public SerializableVector2[] uv;

		[ProtoMember(3)]
		public int[] triangles;

		[ProtoMember(4)]
		public SerializableVector3[] points;

		[ProtoMember(5)]
		public SerializableVector3[] inControls;

		[ProtoMember(6)]
		public SerializableVector3[] outControls;

		[ProtoMember(7)]
		public bool[] natural;

		[ProtoMember(8)]
		public int vertexCount;

		[ProtoMember(9)]
		public bool isFilled;

		[ProtoMember(10)]
		public float initialScale;

		[ProtoMember(11)]
		public SerializableVector3[] normals;

		[ProtoMember(12)]
		public int[] flattenedPolygonTris;

		[ProtoMember(13)]
		public double[] doublePrecisionVerts;

		[ProtoMember(20)]
		public SerializableVector3[] attachmentPoints;

		[ProtoMember(21)]
		public SerializableVector3[] attachmentRotations;

        [ProtoMember(30)]
        public byte[] voxelData;

        /// <summary>
        /// A property rather than a field, stored under tag 40.
        /// </summary>
        [ProtoMember(40)]
        public SerializableSurfaceData SerializableSurfaceData { get; set; }
	}

	/// <summary>
	/// Descriptive and bookkeeping data for a stored mesh: owner, visibility and drawer flags,
	/// tags, picture links, localisations and cost.
	/// </summary>
	[ProtoContract]
	public class DataModelMeshMetadata{
		[ProtoMember(1)]
		public string meshName;

		[ProtoMember(2)]
		public string uniqueID;

		[ProtoMember(3)]
		public int ownerID;

		[ProtoMember(4)]
		public bool isPublic;

		[ProtoMember(5)]
		public bool isInDrawer;

		[ProtoMember(6)]
		public int useCount;

		[ProtoMember(7)]
		public bool isTemplate;

		[ProtoMember(8)]
		public DateTime modificationDate;

		[ProtoMember(9)]
		public string[] tags;

		[ProtoMember(10)]
		public MeshType meshType;

		[ProtoMember(11)]
		public string pictureUrl;

		[ProtoMember(12)]
		public bool isInToyDesignerDrawer;

		[ProtoMember(13)]
		public string largePictureUrl;

		[ProtoMember(14)]
		public string languageCode;

		[ProtoMember(15)]
		public List<DataModelTag> tagDatas;

		[ProtoMember(16)]
		public string source_link;

		[ProtoMember(17)]
		public bool unlocked;

		[ProtoMember(18)]
		public string localisedDescription;

		/// <summary>
		/// cost starts at 1 rather than 0.
		/// </summary>
		[ProtoMember(19)]
		public int cost = 1;

		[ProtoMember(20)]
		public string ownerName;

		[ProtoMember(21)]
		public bool isOnServer;

		[ProtoMember(22)]
		public bool isModifiedLocally;

		[ProtoMember(23)]
		public bool isInVoxelDrawer;

		[ProtoMember(24)]
		public string category;

		[ProtoMember(25)]
		public string localisedName;

		[ProtoMember(26)]
		public int assetVersion;

		[ProtoMember(27)]
		public int drawerID;

		[ProtoMember(28)]
		public DateTime unlockedOn;

		[ProtoMember(29)]
		public string extraTextureUrl;

		/// <summary>
		/// Tag 30 is not used; designUid takes tag 31.
		/// </summary>
		[ProtoMember(31)]
		public string designUid;

		[ProtoMember(32)]
		public bool isInHeroDrawer;

		[ProtoMember(33)]
		public bool wasDeleted;

		[ProtoMember(34)]
		public bool isGenerated;

		[ProtoMember(35)]
		public int originalCost;

		[ProtoMember(36)]
		public string parentUID;

		[ProtoMember(37)]
		public bool readOnly;

		[ProtoMember(38)]
		public Dictionary<string, string> localisationsName;

		[ProtoMember(39)]
		public Dictionary<string, string> localisationsDescription;

		/// <summary>
		/// The boolean and drawerID assignments repeat the default values. Creating tagDatas is
		/// what lets ContainsTag run on a new instance without a null check.
		/// </summary>
		public DataModelMeshMetadata()
		{
			isPublic = false;
			isInDrawer = false;
			isTemplate = false;
			isInToyDesignerDrawer = false;
			isInVoxelDrawer = false;
			unlocked = false;
			drawerID = 0;

			tagDatas = new List<DataModelTag>();
		}

		/// <summary>
		/// Returns true if any tag's text matches keyword, ignoring case: both sides are lowercased
		/// and compared for equality during a linear scan. For example, "Car" matches a tag whose
		/// text is "car", but does not match "cars". A null keyword, a null tagDatas list or a tag
		/// with null text throws.
		/// </summary>
		public bool ContainsTag(string keyword)
		{
			string s = keyword.ToLower();
			foreach (DataModelTag dmt in tagDatas)
			{
				if (dmt.text.ToLower() == s)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Holds the list of game items, which starts empty at construction.
	/// </summary>
	[ProtoContract]
	public class DataModelGameData
	{
		[ProtoMember(1)]
		public List<Item> items = new List<Item>();
	}

	/// <summary>
	/// Texture counterpart of the first fields of the mesh metadata. modificationDate starts at
	/// DateTime.MinValue.
	/// </summary>
	[ProtoContract]
	public class DataModelTextureMetadata{

		[ProtoMember(1)]
		public string textureName;
	
		[ProtoMember(2)]
		public string uniqueID;
	
		[ProtoMember(3)]
		public int ownerID;
	
		[ProtoMember(4)]
		public bool isPublic;
	
		[ProtoMember(5)]
		public bool isInDrawer;

		[ProtoMember(6)]
		public int useCount;
	
		[ProtoMember(7)]
		public DateTime modificationDate = DateTime.MinValue;
	
		[ProtoMember(8)]
		public string[] tags;
	}
}
