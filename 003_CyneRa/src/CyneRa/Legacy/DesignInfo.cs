/*
 * Holds one user design (identity, lineage, author and social metadata, shapes with their undo
 * history, hero, voxel game or doodle data, camera, colours and snapshot images) and moves it
 * between memory, byte arrays and files on disk. Serialize and Deserialize carry the metadata
 * through a DataModelDesign transfer object. ShapesToByteArray and ReadShapesFromByteArray carry
 * the shape list, compressed undo history, animations and sketch surface meshes as a separate
 * DataModelShapeBaseList payload, and hero and game data have their own byte converters. Save
 * writes the metadata file, then the image files, then pending note audio, and marks the design as
 * saved. Snapshot getters load images lazily from the design folder or, for default designs, from
 * Resources, and Clone rebuilds content through the byte round trips to make a new design owned by
 * the current user.
 */
using System.Collections.Generic;
using UnityEngine;
using DataModel;
using ProtoBuf.Meta;
using System;
using System.IO;
using System.Linq;
using GardaZo;
using CyneRa.Helper;
using CyneRa.Legacy;
using CyneRa.Utilities;

namespace CyneRa.Legacy
{
    /// <summary>
    /// User designs are the base unit of information in the Design Tool, and can be imported/exported/shared with others.
    /// </summary>
    [Serializable]
    public class DesignInfo : ISearchable
    {
        /// <summary>
        /// Identity of the design: GetId returns it, snapshot and metadata file names are built
        /// from it, and ListContains and the other lookups match designs by it.
        /// </summary>
        public string globalUID = "";

        /// <summary>
        /// The global unique identifier of the parent if this design was created via "Edit a Copy" from the Community Tab.
        /// </summary>
        public string parentUID = "";

        /// <summary>
        /// Root of the copy chain; Clone passes it on unchanged along with baseParentAuthorID and
        /// baseParentAuthorName, and Deserialize turns a null stored value into "".
        /// </summary>
        public string baseParentUID = "";

        /// <summary>
        /// a design can store up to 255 DataModelShapeBase shapes (game will crash if 255+)
        /// </summary>
        public List<DataModelShape> shapeList = new List<DataModelShape>();

        /// <summary>
        /// Triangle net (.Net library) meshes that store information for shapes like spokes, wings and levels
        /// This is because these surfaces can't be represented by a simple SnapMesh for physics and rendering.
        /// </summary>
        public Dictionary<string, DataModelMesh> SketchSurfaceMeshes { get; set; } = new Dictionary<string, DataModelMesh>();

        /// <summary>
        /// Edit history; ShapesToByteArray writes it as a compressed blob and
        /// ReadShapesFromByteArray restores it. A non-empty history raises hasReplayData when
        /// linkedId is -1 or challengeType is non-zero.
        /// </summary>
        public List<DataModel.DataModelUndoHistory> undoList = new List<DataModelUndoHistory>();

        /// <summary>
        /// used by drawn by others to know how to delete uniqueMesh
        /// </summary>
        public List<string> meshUIDList = new List<string>();

        /// <summary>
        /// Both loaders reset this to false whenever they rebuild meshUIDList.
        /// </summary>
        public bool meshUIDListContainsUndo = false;

        /// <summary>
        /// Parameterless callback type for onDesignChangedE.
        /// </summary>
        public delegate void DesignChangeHandler();

        /// <summary>
        /// Raised by OnDesignChanged; the invocation is skipped when nothing is subscribed.
        /// </summary>
        public event DesignChangeHandler onDesignChangedE;

        /// <summary>
        /// this should be removed
        /// </summary>
        [Obsolete("this should be removed")]
        public Vector2 location = new Vector2(float.PositiveInfinity, float.PositiveInfinity);

        /// <summary>
        /// Compared with the signed-in user id (SocialManager.m_nUserID) to decide ownership in
        /// GetThumbnailSnapshot and Clone, and overwritten with that id in every clone.
        /// </summary>
        public int authorID = 0;

        /// <summary>
        /// In "Edit a Copy", parentUID is set to globalUID of the design that was copied. Older versions of Shaper simply set parentAuthorID and left parentUID empty.
        /// </summary>
        public int parentAuthorID = 0;

        public int buyerID = 0;

        public string title = "";
        public string parentTitle = "";
        public string parentLanguageCode = "";
        public string description = "";
        public string fileName = "";
        public string authorName = "";
        public string parentAuthorName = "";
        public string authorPictureUrl = "";
        public string languageCode = "";
        public DateTime creationDate;
        public DateTime modificationDate;
        /// <summary>
        /// Clone sets this to DateTime.Now.Ticks; it is not part of the serialized metadata built
        /// in ToDataModelDesign.
        /// </summary>
        public long lastChange;
        /// <summary>
        /// When true, ToDataModelDesign recomputes hasReplayData from undoList; when false it
        /// passes the stored hasReplayData through. Save sets it back to true.
        /// </summary>
        public bool isDataLoaded = true;
        public bool isShared = true;
        public bool isCustomisable = true;
        public List<DataModelTag> tagDatas = new List<DataModelTag>();
        /// <summary>
        /// Background and light colours are kept as strings and copied unchanged in and out of
        /// DataModelDesign.
        /// </summary>
        public string bgColor = "70C1BE";
        public string lightColor = "FFFFFF";
        public float lightAngle = 232;

        /// <summary>
        /// Part colours are stored as Color but saved through
        /// DataModelShape.Color32ToSerializableColor and restored only when the loaded design has a
        /// wheel colour.
        /// </summary>
        public Color colorWheels = new Color32(128, 128, 128, 255);
        public Color colorBearings = new Color32(29, 29, 29, 255);
        public Color colorTrucks = new Color32(150, 150, 150, 255);
        public Color colorBushings = new Color32(95, 95, 95, 255);
        public Color colorBase = new Color32(10, 10, 10, 255);

        /// <summary>
        /// Full-size snapshot image. It is filled by Deserialize from embedded bytes or lazily by
        /// GetFullResSnapshot, and written to disk by SaveImages; ToDataModelDesign does not
        /// include it.
        /// </summary>
        public Texture2D snapshotTexture;

        /// <summary>
        /// Small snapshot, built from snapshotTexture by CreateThumbnailSnapshot or loaded by
        /// GetThumbnailSnapshot; DestroyTextures may keep it while dropping the full image.
        /// </summary>
        public Texture2D snapshotThumbnail;
        public List<Comment.CommentData> commentList = new List<Comment.CommentData>();
        /// <summary>
        /// Stored as a DateTime and copied in and out unchanged; Clone stamps it with DateTime.Now.
        /// </summary>
        public DateTime hotScore;
        public int likes = 0, views = 0, comments = 0, cost = 0, originalCost = 0;
        public bool isDeleted = false;
        public bool isSynced = false;
        public bool isFavorited = false;
        public bool isLikedByMe = false;
        /// <summary>
        /// Selects which content Clone copies (hero data, game data or shapes), and IsShaperEditor
        /// tested on the stored type decides whether Deserialize reads shapes and history.
        /// </summary>
        public EnuDesignType designType = EnuDesignType.Shaper;
        public string snapshotUrl = "";
        public string thumbnailUrl = "";
        public string otherData = "";
        public bool isInPrintQueue = false;
        public bool isAnnotated = false;
        /// <summary>
        /// After Deserialize, a non-null doodle always has a non-null curves array, empty if none
        /// were stored.
        /// </summary>
        public DataModelDoodle doodleData = null;
        public DataModelCharacter characterBoneData = null;
        public DataModelHero heroData = null;
        public DataModelGameData gameData = null;
        public int baseParentAuthorID;
        public string baseParentAuthorName = "";
        public List<DesignImportData> designImportData = new List<DesignImportData>();
        public DateTime lastGetCommentDate;
        public bool locked = false; //This is if the blocks should be locked together
        public int challengeType = 0; //This is a challenge type. (0 -> default normal design, 1-> challenge image, 2 -> other challenge types)
        /// <summary>
        /// True when the design has stored edit history that counts as replay data, meaning
        /// linkedId is -1 or challengeType is non-zero. Deserialize, ToDataModelDesign,
        /// ReadShapesFromByteArray and ShapesToByteArray each apply that rule.
        /// </summary>
        public bool hasReplayData = false;
        public bool waitingForResponse = false; // Used when design exists on device but not on remote

        /// <summary>
        /// Clone sets this to true and Save clears it.
        /// </summary>
        public bool neverSaved = false;
        public bool isFavoritedRequestRunning = false, isLikedRequestRunning = false, isSharedRequestRunning = false;

        public Dictionary<string, float> editTimeMetrics = new Dictionary<string, float>();
        public List<DataModel.Item> editingItems = new List<DataModel.Item>();
        public List<DataModelAnimation> animations = new List<DataModelAnimation>();
        public List<DataModelPresentationItem> presentationItems = new List<DataModelPresentationItem>();

        public string appVersion = "";
        /// <summary>
        /// -1 means the design is not linked; that value, or a non-zero challengeType, is what lets
        /// edit history count as replay data.
        /// </summary>
        public int linkedId = -1;
        public string linkedTitle = "";
        public string linkedStatus = "";


        /// <summary>
        /// Backing field for HasAIReview; the three AI review properties only read and write their
        /// fields.
        /// </summary>
        private bool _hasAIReview = false;

        public bool HasAIReview
        {
            get { return _hasAIReview; }
            set { _hasAIReview = value; }
        }

        private string _aiReviewBody;

        public string AIReviewBody
        {
            get { return _aiReviewBody; }
            set { _aiReviewBody = value; }
        }

        private string _aiReviewTime;

        public string AIReviewTime
        {
            get { return _aiReviewTime; }
            set { _aiReviewTime = value; }
        }

        //Designs pulled in this session aren't registered as new anymore
        public bool isNew = true;
        public bool hasCSGUsed = false;
        public bool hasValidatedBoolean = false;

        /// <summary>
        /// Only declared here; no method in this class reads or writes it.
        /// </summary>
        public Texture2D currentPhotoTexture;
        public bool hasImportedData = false;
        /// <summary>
        /// Edit counters are saved as editCount and editSeconds; editingTime is rounded to whole
        /// seconds on save.
        /// </summary>
        public int editCount = 0;
        public float editingTime = 0;
        /// <summary>
        /// Copied in and out of the metadata unchanged; no method here checks it.
        /// </summary>
        public bool readOnly = false;

        //Camera default positions shaper, game, blocker, heroes
        public static Vector3 defaultCameraPosition = new Vector3(4, -29580, -34566);
        public static Vector3 defaultCameraRotation = new Vector3(320, 0, 0);

        /// <summary>
        /// A design starts with the shaper camera defaults; Deserialize and SetCameraData replace
        /// them only when stored camera data is present.
        /// </summary>
        public Vector3 cameraPosition = defaultCameraPosition;
        public Vector3 cameraRotation = defaultCameraRotation;
        public float cameraFOV = 60;

        /// <summary>
        /// The game, blocker and hero camera defaults and the hero picture settings below are only
        /// declared in this class; none of its methods read them.
        /// </summary>
        public static Vector3 defaultGameCameraPosition = new Vector3(-3469, -4543, -5773);
        public static Vector3 defaultGameCameraRotation = new Vector3(326, 31, 313);
        public static float defaultGameCameraFOV = 60;

        public static Vector3 defaultBlockerCameraPosition = new Vector3(-9002, -11790, -14983);
        public static Vector3 defaultBlockerCameraRotation = new Vector3(326, 31, 313);
        public static float defaultBlockerCameraFOV = 60f;

        public static Vector3 defaultHeroCameraPosition = new Vector3(-14416, -42972, -10366);
        public static Vector3 defaultHeroCameraRotation = new Vector3(-72, 81, -81);
        public static float defaultHeroCameraFOV = 60f;

        public static Quaternion heroPictureAngleTweak = Quaternion.Euler(-10, -5, 15);
        public static Quaternion heroCostumePictureAngleTweak = Quaternion.Euler(0, 0, 0);
        public static float heroCostumeForwardDistance = 60f;
        public static float heroPictureCameraFOV = 34f;
        public static float heroPartForwardDistance = 70f;
        public static float heroPartCameraFOV = 30f;

        /// <summary>
        /// Copied in and out of the metadata unchanged and distinct from meshUIDList.
        /// </summary>
        public string meshUid;

        /// <summary>
        /// Searched by photoUID in RefreshGalleryItem.
        /// </summary>
        public List<PhotoInfo> photoList = new List<PhotoInfo>();

        #region SCellSearchEverythingDataSource methods

        /// <summary>
        /// Search id for ISearchable; designs without a UID return "".
        /// </summary>
        public string GetId()
        {
            return globalUID;
        }


        /// <summary>
        /// Search result payload is the design itself.
        /// </summary>
        public object GetValue()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// True for Shaper and for every design type whose numeric value is 100 or more; for
        /// example, a type value of 100 counts as a shaper editor, while Hero does unless its value
        /// is below 100.
        /// </summary>
        public static bool IsShaperEditor(EnuDesignType designType)
        {
            return designType == EnuDesignType.Shaper || (int)designType >= 100;
        }

        public override string ToString()
        {
            // Debug description including the current shape count.
            return "DesignInfo GlobalID: " + globalUID + ", Title: \"" + title + "\", parent " + parentUID + ", it's got " + shapeList.Count.ToString() + " DataModelShapes in it.";
        }

        /// <summary>
        /// Rebuilds this design from metadata bytes made by Serialize. It returns false on null
        /// input, a serializer exception or a null result, and true otherwise. Fields are
        /// overwritten in place, so an early false can leave the previous values untouched.
        /// </summary>
        public bool Deserialize(byte[] data)
        {
            if (data == null)
            {
                Debug.LogError("Data is null in DesignInfo.Deserialize");
                return false;
            }

            DataModelSerializer dataModelSerializer = new DataModelSerializer();

            // The stream wraps the whole array; it is closed on both the error path and the
            // success path.
            MemoryStream memoryStream = new MemoryStream(data, 0, data.Length);

            DataModelDesign dataModelDesign = new DataModelDesign();

            try
            {
                dataModelSerializer.Deserialize(memoryStream, dataModelDesign, typeof(DataModelDesign));
            }
            catch (Exception e)
            {
                Debug.LogError("Deserialize error Code: " + e);
                memoryStream.Close();
                return false;
            }

            memoryStream.Close();

            // Guards against a serializer result of null before any field is touched.
            if (dataModelDesign == null)
            {
                Debug.LogError("Deserialized dataModelDesign is null in DesignInfo.Deserialize");
                return false;
            }

            globalUID = dataModelDesign.globalUID;
            parentUID = dataModelDesign.parentUID;
            // Missing UIDs become empty strings so later comparisons and path building see ""
            // rather than null.
            if (parentUID == null)
                parentUID = "";

            baseParentUID = dataModelDesign.baseParentUID;
            if (baseParentUID == null)
                baseParentUID = "";

            // The mesh list is rebuilt for every loaded design, even when no shapes are read
            // below.
            meshUIDList.Clear();
            meshUIDListContainsUndo = false;

            // Shapes and history are read only for shaper-type designs that carry shape data;
            // other types keep their current shapeList and undoList.
            if (IsShaperEditor((EnuDesignType)dataModelDesign.designType) && dataModelDesign.data != null && dataModelDesign.data.serializedShapes != null)
            {
                // The largest stored shape id is found first, and maxShapeId + 1 is passed to
                // every DataModelShape built from this data. For ids 2, 7 and 4 that argument is
                // 8.
                int maxShapeId = 0;
                foreach (DataModelShapeBase shapeBase in dataModelDesign.data.serializedShapes)
                {
                    if (shapeBase.shapeID > maxShapeId)
                        maxShapeId = shapeBase.shapeID;
                }

                shapeList.Clear();
                undoList.Clear();

                foreach (DataModelShapeBase shapeBase in dataModelDesign.data.serializedShapes)
                {
                    DataModelShape shape = new DataModelShape(shapeBase, maxShapeId + 1);

                    // A shape whose first keyframe has NaN in any position, rotation, snap
                    // rotation or scale component is logged and dropped; all other shapes are
                    // kept.
                    if (!(float.IsNaN(shape.modelBase.keyframes[0].positionX) || float.IsNaN(shape.modelBase.keyframes[0].positionY) || float.IsNaN(shape.modelBase.keyframes[0].positionZ) ||
                        float.IsNaN(shape.modelBase.keyframes[0].rotation) ||
                        float.IsNaN(shape.modelBase.keyframes[0].snapRotationX) || float.IsNaN(shape.modelBase.keyframes[0].snapRotationY) || float.IsNaN(shape.modelBase.keyframes[0].snapRotationZ) ||
                        float.IsNaN(shape.modelBase.keyframes[0].scaleX) || float.IsNaN(shape.modelBase.keyframes[0].scaleY) || float.IsNaN(shape.modelBase.keyframes[0].scaleZ)))
                    {
                        if (shape.modelBase != null && shape.modelBase.keyframes[0] != null)
                        {
                            // A zero Z scale is filled from the stored outline width, and the
                            // outline width is then set to 1. For example, scaleZ 0 and
                            // outlineWidth 3 become scaleZ 3 and outlineWidth 1.
                            if (shape.modelBase.keyframes[0].scaleZ == 0)
                                shape.modelBase.keyframes[0].scaleZ = shape.modelBase.keyframes[0].outlineWidth;

                            shape.modelBase.keyframes[0].outlineWidth = 1f;
                        }

                        shapeList.Add(shape);
                        // Each mesh UID is listed once, even when several shapes share a mesh.
                        if (!meshUIDList.Contains(shape.modelBase.meshUID))
                            meshUIDList.Add(shape.modelBase.meshUID);
                    }
                    else
                    {
                        Debug.LogWarning("Ignoring shape " + shape.ToString() + " in design " + dataModelDesign.globalUID + " due to invalid data");
                    }
                }

                // Every history entry is copied. hasReplayData becomes true only when there is at
                // least one entry and the design is unlinked or a challenge.
                foreach (DataModelUndoHistory undo in dataModelDesign.data.undoHistory)
                {
                    if (dataModelDesign.linkedId == -1 || dataModelDesign.challengeType != 0)
                    {
                        hasReplayData = true;
                    }

                    undoList.Add(undo);
                }
            }
            else if (dataModelDesign.linkedId == -1 || dataModelDesign.challengeType != 0)
            {
                hasReplayData = dataModelDesign.hasReplayData;
            }

            title = dataModelDesign.title;
            description = dataModelDesign.description;
            authorID = dataModelDesign.authorID;
            authorName = dataModelDesign.authorName;
            authorPictureUrl = dataModelDesign.authorPictureUrl;
            parentAuthorName = dataModelDesign.parentAuthorName;
            parentAuthorID = dataModelDesign.parentAuthorId;
            parentTitle = dataModelDesign.parentTitle;

            baseParentAuthorID = dataModelDesign.baseParentAuthorId;
            baseParentAuthorName = dataModelDesign.baseParentAuthorName;

            // Each date is formatted to milliseconds, parsed back and marked Local, which drops
            // any sub-millisecond ticks and the stored DateTimeKind. If parsing fails, TryParse
            // leaves the field at DateTime.MinValue.
            bool dateValid = DateTime.TryParse(dataModelDesign.creationDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), out creationDate);
            if (dateValid)
                creationDate = DateTime.SpecifyKind(creationDate, DateTimeKind.Local);
            dateValid = DateTime.TryParse(dataModelDesign.modificationDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), out modificationDate);
            if (dateValid)
                modificationDate = DateTime.SpecifyKind(modificationDate, DateTimeKind.Local);

            tagDatas.Clear();
            // Tags are deduplicated with DesignActionHelper.TagExists while being copied.
            foreach (DataModelTag tagData in dataModelDesign.tagDatas)
            {
                if (!DesignActionHelper.TagExists(tagDatas, tagData))
                {
                    tagDatas.Add(tagData);
                }
            }

            isShared = dataModelDesign.isShared;
            isCustomisable = dataModelDesign.isCustomisable;
            isDeleted = dataModelDesign.isDeleted;
            designType = (EnuDesignType)dataModelDesign.designType;
            otherData = dataModelDesign.otherData;
            doodleData = dataModelDesign.doodleData;

            hotScore = dataModelDesign.hotScore;
            bgColor = dataModelDesign.bgColor;
            lightColor = dataModelDesign.lightColor;
            lightAngle = dataModelDesign.lightAngle;
            linkedId = dataModelDesign.linkedId;
            linkedStatus = dataModelDesign.linkedStatus;
            linkedTitle = dataModelDesign.linkedTitle;
            locked = dataModelDesign.locked;
            challengeType = dataModelDesign.challengeType;
            editCount = dataModelDesign.editCount;
            editingTime = dataModelDesign.editSeconds;
            hasImportedData = dataModelDesign.hasImportedData;
            meshUid = dataModelDesign.meshUid;
            originalCost = dataModelDesign.originalCost;
            readOnly = dataModelDesign.readOnly;

            // The import list is taken by reference from the transfer object.
            designImportData = dataModelDesign.designImportData;

            isInPrintQueue = dataModelDesign.isInPrintQueue;
            isAnnotated = dataModelDesign.isAnnotated;

            if (doodleData != null && doodleData.curves == null)
            {
                doodleData.curves = new DataModelCurve3[0];
            }

            characterBoneData = dataModelDesign.characterData;
            heroData = dataModelDesign.heroData;
            gameData = dataModelDesign.gameData;

            // Camera position and rotation are replaced only when present, but FOV is taken
            // whenever camera data exists.
            if (dataModelDesign.cameraData != null)
            {
                if (dataModelDesign.cameraData.position != null)
                {
                    cameraPosition = new Vector3(dataModelDesign.cameraData.position.x, dataModelDesign.cameraData.position.y, dataModelDesign.cameraData.position.z);
                }

                if (dataModelDesign.cameraData.rotation != null)
                {
                    cameraRotation = new Vector3(dataModelDesign.cameraData.rotation.x, dataModelDesign.cameraData.rotation.y, dataModelDesign.cameraData.rotation.z);
                }

                cameraFOV = dataModelDesign.cameraData.fov;
            }

            // The other four part colours are assumed present whenever the wheel colour is
            // present.
            if (dataModelDesign.colorWheels != null)
            {
                colorWheels = DataModelShape.SerializableColorToColor32(dataModelDesign.colorWheels);
                colorBearings = DataModelShape.SerializableColorToColor32(dataModelDesign.colorBearings);
                colorTrucks = DataModelShape.SerializableColorToColor32(dataModelDesign.colorTrucks);
                colorBushings = DataModelShape.SerializableColorToColor32(dataModelDesign.colorBushings);
                colorBase = DataModelShape.SerializableColorToColor32(dataModelDesign.colorBase);
            }

            if (dataModelDesign.snapshotTexture != null)
            {
                // LoadImage resizes the 1x1 placeholder to the decoded image's size, which the
                // texture name then records.
                snapshotTexture = new Texture2D(1, 1);
                snapshotTexture.LoadImage(dataModelDesign.snapshotTexture);
                snapshotTexture.name = "DesignInfo " + title + ":" + globalUID + " size: " + snapshotTexture.width + "x" + snapshotTexture.height;
            }

            // Animations are appended to whatever the list already holds.
            if (dataModelDesign.animations != null)
            {
                foreach (DataModelAnimation animation in dataModelDesign.animations)
                {
                    animations.Add(animation);
                }
            }

            languageCode = dataModelDesign.languageCode;

            // A missing app version becomes "" so version checks see an empty string rather than
            // null.
            appVersion = dataModelDesign.appVersion == null ? "" : dataModelDesign.appVersion;
            isSynced = dataModelDesign.isSyncedWithServer;
            return true;
        }

        /// <summary>
        /// Builds the transfer object that Serialize writes. It carries the shapes, sketch surface
        /// data, metadata, colours and camera, and it also resets hasReplayData on this instance as
        /// a side effect when isDataLoaded is true.
        /// </summary>
        private DataModelDesign ToDataModelDesign()
        {
            DataModelDesign dataModelDesign = new DataModelDesign();
            dataModelDesign.data = new DataModelShapeBaseList();
            dataModelDesign.globalUID = globalUID;
            dataModelDesign.parentUID = parentUID;
            dataModelDesign.baseParentUID = baseParentUID;
            dataModelDesign.baseParentAuthorId = baseParentAuthorID;
            dataModelDesign.baseParentAuthorName = baseParentAuthorName;

            // Shape bases are added by reference; only the DataModelShape wrappers are left
            // behind.
            foreach (DataModelShape dataModelShape in shapeList)
            {
                dataModelDesign.data.serializedShapes.Add(dataModelShape.modelBase);
            }

            Dictionary<string, SerializableSurfaceData> sketchMeshes = new Dictionary<string, SerializableSurfaceData>();

            foreach (KeyValuePair<string, DataModelMesh> surfaceMesh in SketchSurfaceMeshes)
            {
                // Each sketch surface contributes its SerializableSurfaceData under its key.
                sketchMeshes.Add(surfaceMesh.Key, surfaceMesh.Value.SerializableSurfaceData);
            }

            dataModelDesign.data.SketchMeshes = sketchMeshes;

            dataModelDesign.title = title;
            dataModelDesign.description = description;
            dataModelDesign.authorID = authorID;
            dataModelDesign.authorName = authorName;
            dataModelDesign.authorPictureUrl = authorPictureUrl;
            dataModelDesign.parentAuthorName = parentAuthorName;
            dataModelDesign.parentAuthorId = parentAuthorID;
            dataModelDesign.parentTitle = parentTitle;
            dataModelDesign.creationDate = creationDate;
            dataModelDesign.modificationDate = modificationDate;

            // Tags are deduplicated again on the way out, so repeated tags in tagDatas are written
            // once.
            foreach (DataModelTag tagData in tagDatas)
            {
                if (!DesignActionHelper.TagExists(dataModelDesign.tagDatas, tagData))
                {
                    dataModelDesign.tagDatas.Add(tagData);
                }
            }

            dataModelDesign.isShared = isShared;
            dataModelDesign.isCustomisable = isCustomisable;
            dataModelDesign.isDeleted = isDeleted;
            dataModelDesign.designType = (int)designType;
            dataModelDesign.otherData = otherData;

            dataModelDesign.colorWheels = DataModelShape.Color32ToSerializableColor(colorWheels);
            dataModelDesign.colorBearings = DataModelShape.Color32ToSerializableColor(colorBearings);
            dataModelDesign.colorTrucks = DataModelShape.Color32ToSerializableColor(colorTrucks);
            dataModelDesign.colorBushings = DataModelShape.Color32ToSerializableColor(colorBushings);
            dataModelDesign.colorBase = DataModelShape.Color32ToSerializableColor(colorBase);

            dataModelDesign.doodleData = doodleData;
            dataModelDesign.characterData = characterBoneData;
            dataModelDesign.heroData = heroData;
            dataModelDesign.gameData = gameData;
            // A camera block is always written, so a later Deserialize always applies position,
            // rotation and FOV from it.
            dataModelDesign.cameraData = new DataModelCamera();
            dataModelDesign.cameraData.position = new SerializableVector3(cameraPosition.x, cameraPosition.y, cameraPosition.z);
            dataModelDesign.cameraData.rotation = new SerializableVector3(cameraRotation.x, cameraRotation.y, cameraRotation.z);
            dataModelDesign.cameraData.fov = cameraFOV;
            dataModelDesign.hotScore = hotScore;
            dataModelDesign.bgColor = bgColor;
            dataModelDesign.lightColor = lightColor;
            dataModelDesign.lightAngle = lightAngle;
            dataModelDesign.linkedId = linkedId;
            dataModelDesign.linkedTitle = linkedTitle;
            dataModelDesign.linkedStatus = linkedStatus;
            dataModelDesign.locked = locked;
            dataModelDesign.challengeType = challengeType;
            dataModelDesign.editCount = editCount;
            // Editing time is rounded to whole seconds; for example, 90.6 becomes 91.
            dataModelDesign.editSeconds = Mathf.RoundToInt(editingTime);
            dataModelDesign.hasImportedData = hasImportedData;
            dataModelDesign.meshUid = meshUid;
            dataModelDesign.originalCost = originalCost;
            dataModelDesign.readOnly = readOnly;


            // The transfer object's own animations list decides whether the design's animations
            // are copied.
            if (dataModelDesign.animations != null)
            {
                foreach (DataModelAnimation animation in animations)
                {
                    dataModelDesign.animations.Add(animation);
                }
            }

            dataModelDesign.designImportData = designImportData;

            dataModelDesign.isInPrintQueue = isInPrintQueue;
            dataModelDesign.isAnnotated = isAnnotated;

            dataModelDesign.appVersion = appVersion;
            dataModelDesign.isSyncedWithServer = isSynced;

            // With data loaded, hasReplayData is recomputed from undoList, so an empty history
            // clears it. Otherwise the stored flag is written only for unlinked or challenge
            // designs.
            if (isDataLoaded)
            {
                hasReplayData = false;
                foreach (DataModelUndoHistory undo in undoList)
                {
                    dataModelDesign.data.undoHistory.Add(undo);

                    if (dataModelDesign.linkedId == -1 || dataModelDesign.challengeType != 0)
                    {
                        hasReplayData = true;
                    }
                }

                if (hasReplayData)
                {
                    dataModelDesign.hasReplayData = true;
                }
            }
            else
            {
                if (dataModelDesign.linkedId == -1 || dataModelDesign.challengeType != 0)
                {
                    dataModelDesign.hasReplayData = hasReplayData;
                }
            }

            return dataModelDesign;
        }

        /// <summary>
        /// Metadata bytes for SaveMetadata, readable by Deserialize. Shape content goes through
        /// ShapesToByteArray instead.
        /// </summary>
        public byte[] Serialize()
        {
            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryStream = new MemoryStream();
            DataModelDesign dataModel = ToDataModelDesign();

            dataModelSerializer.Serialize(memoryStream, dataModel);
            byte[] result = memoryStream.ToArray();
            memoryStream.Close();

            return result;
        }

        /// <summary>
        /// Replaces shapeList, undoList and meshUIDList with the content of a payload written by
        /// ShapesToByteArray. A payload that fails to deserialize is logged, and the method then
        /// continues with whatever the serializer filled in.
        /// </summary>
        public void ReadShapesFromByteArray(byte[] data)
        {
            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryDataStream = new MemoryStream(data, 0, data.Length);
            DataModelShapeBaseList dataModelShapeList = new DataModelShapeBaseList();

            try
            {
                dataModelSerializer.Deserialize(memoryDataStream, dataModelShapeList, typeof(DataModelShapeBaseList));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to deserialise ReadShapesFromByteArray - exception " + e);
            }

            memoryDataStream.Close();
            // Clearing happens after deserialization, so even a failed read leaves an empty shape
            // list rather than the old shapes.
            shapeList.Clear();
            meshUIDList.Clear();
            meshUIDListContainsUndo = false;

            int maxShapeId = 0;

            foreach (DataModelShapeBase shapeBase in dataModelShapeList.serializedShapes)
            {
                DataModelShape shape = new DataModelShape(shapeBase, maxShapeId + 1);

                // Text shapes are kept only when they have both non-empty text and a font name;
                // non-text shapes pass this test.
                if ((!shape.modelBase.isText || (shape.modelBase.text != "" && shape.modelBase.fontName != "")))
                {
                    // Besides the NaN test on the first keyframe, the shape must have at least one
                    // keyframe to be kept.
                    if (!(float.IsNaN(shape.modelBase.keyframes[0].positionX) || float.IsNaN(shape.modelBase.keyframes[0].positionY) || float.IsNaN(shape.modelBase.keyframes[0].positionZ) ||
                        float.IsNaN(shape.modelBase.keyframes[0].rotation) ||
                        float.IsNaN(shape.modelBase.keyframes[0].snapRotationX) || float.IsNaN(shape.modelBase.keyframes[0].snapRotationY) || float.IsNaN(shape.modelBase.keyframes[0].snapRotationZ) ||
                        float.IsNaN(shape.modelBase.keyframes[0].scaleX) || float.IsNaN(shape.modelBase.keyframes[0].scaleY) || float.IsNaN(shape.modelBase.keyframes[0].scaleZ)) &&
                        shape.modelBase.keyframes != null && shape.modelBase.keyframes.Count > 0)
                    {
                        // Same migration as in Deserialize: a zero Z scale takes the outline
                        // width, and the outline width becomes 1.
                        if (shape.modelBase.keyframes[0].scaleZ == 0)
                            shape.modelBase.keyframes[0].scaleZ = shape.modelBase.keyframes[0].outlineWidth;

                        shape.modelBase.keyframes[0].outlineWidth = 1f;

                        // A stored Z snap offset is folded into the Z position of every keyframe.
                        // For example, positionZ 2 with snapOffsetZ 0.5 becomes positionZ 2.5 with
                        // snapOffsetZ 0.
                        for (int k = 0; k < shape.modelBase.keyframes.Count; k++)
                        {
                            if (shape.modelBase.keyframes[k].snapOffsetZ != 0)
                            {
                                shape.modelBase.keyframes[k].positionZ += shape.modelBase.keyframes[k].snapOffsetZ;
                                shape.modelBase.keyframes[k].snapOffsetZ = 0;
                            }
                        }

                        //Skip shapes that are so far away in the world, this is to filter out bad datat that did happen due to a bug.
                        if (shape.GetPosition(0).magnitude < 1000)
                        {
                            // maxShapeId tracks only kept shapes and is the starting point for
                            // renumbering duplicates below.
                            if (maxShapeId < shape.modelBase.shapeID)
                                maxShapeId = shape.modelBase.shapeID;
                            shapeList.Add(shape);
                            if (!meshUIDList.Contains(shape.modelBase.meshUID))
                                meshUIDList.Add(shape.modelBase.meshUID);
                        }
                        else
                        {
                            Debug.LogWarning("Ignoring distant shape at " + shape.GetPosition(0).ToString() + " mesh " + shape.modelBase.meshUID);
                        }
                    }
                }
            }

            // Later duplicates of a shape id get fresh ids above the maximum. For ids 3, 5, 3 the
            // maximum is 5, so the second 3 becomes 6, and a further duplicate would become 7.
            for (int i = 0; i < shapeList.Count; i++)
            {
                for (int j = i + 1; j < shapeList.Count; j++)
                {
                    if (shapeList[i].modelBase.shapeID == shapeList[j].modelBase.shapeID)
                        shapeList[j].modelBase.shapeID = ++maxShapeId;
                }
            }
            // History is reset before the optional blob is read, so a payload without history
            // leaves no replay data.
            undoList.Clear();
            hasReplayData = false;

            DataModelUndoHistoryList undoHistoryList = new DataModelUndoHistoryList();

            if (dataModelShapeList.compressedUndoHistory != null && dataModelShapeList.compressedUndoHistory.Length > 0)
            {

                // The blob is decompressed and then deserialized as a DataModelUndoHistoryList. A
                // failure there is logged, and undoList stays empty.
                byte[] cdat = GzipUtil.Decompress(dataModelShapeList.compressedUndoHistory, 0);

                MemoryStream memoryUndoStream = new MemoryStream(cdat, 0, cdat.Length);
                try
                {
                    dataModelSerializer.Deserialize(memoryUndoStream, undoHistoryList, typeof(DataModelUndoHistoryList));
                    undoList.AddRange(undoHistoryList.undoHistory);

                    // Any successfully read history blob marks replay data for unlinked or
                    // challenge designs.
                    if(linkedId == -1 || challengeType != 0)
                    {
                        hasReplayData = true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Failed to deserialise design history - exception " + e);
                }
            }

            // Animations are appended to the existing list.
            if (dataModelShapeList.animations != null)
            {
                foreach (DataModelAnimation animation in dataModelShapeList.animations)
                {
                    animations.Add(animation);
                }
            }

            if (dataModelShapeList.SketchMeshes != null && dataModelShapeList.SketchMeshes.Count > 0)
            {
                foreach (KeyValuePair<string, SerializableSurfaceData> surfaceDatum in dataModelShapeList.SketchMeshes)
                {
                    // A surface mesh already known to MeshManager is reused. Otherwise a generated
                    // mesh named after the key is created and registered, so every key ends up
                    // with mesh data.
                    DataModelMesh meshData = MeshManager.Instance.GetMeshData(surfaceDatum.Key);

                    if (meshData == null)
                    {
                        meshData = new DataModelMesh();
                        meshData.initialScale = 1f;
                        meshData.meshType = MeshType.generated;
                        meshData.meshName = surfaceDatum.Key;
                        meshData.SetLocalisedName("Surface_" + surfaceDatum.Key);
                        meshData.uniqueID = surfaceDatum.Key;
                        meshData.isGenerated = true;
                        MeshManager.Instance.AddMeshData(meshData);
                    }

                    // The loaded surface data replaces the mesh's surface and is saved through
                    // DataModelMesh.Save before the design records it.
                    meshData.SerializableSurfaceData = surfaceDatum.Value;
                    meshData.Save(true, true, true, false, false);

                    if (SketchSurfaceMeshes == null)
                    {
                        SketchSurfaceMeshes = new Dictionary<string, DataModelMesh>();
                    }
                    else
                    {
                        // A key already present in SketchSurfaceMeshes keeps its existing entry.
                        if (!SketchSurfaceMeshes.ContainsKey(surfaceDatum.Key))
                        {
                            SketchSurfaceMeshes.Add(surfaceDatum.Key, meshData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the shape payload that ReadShapesFromByteArray reads: shape bases, compressed
        /// undo history, animations and sketch surface data. As a side effect, it raises
        /// hasReplayData when history exists and the design is unlinked or a challenge.
        /// </summary>
        public byte[] ShapesToByteArray()
        {
            DataModelUndoHistoryList undoHistoryList = new DataModelUndoHistoryList();
            undoHistoryList.undoHistory.AddRange(undoList);

            if(undoList.Count > 0)
            {
                if (linkedId == -1 || challengeType != 0)
                {
                    hasReplayData = true;
                }
            }

            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryStreamUndo = new MemoryStream();
            // History is serialized on its own and then compressed, and the compressed bytes
            // travel inside the shape list.
            dataModelSerializer.Serialize(memoryStreamUndo, undoHistoryList);
            byte[] udata = memoryStreamUndo.ToArray();
            memoryStreamUndo.Dispose();

            byte[] cdata = GzipUtil.Compress(udata);

            MemoryStream memoryStreamShapes = new MemoryStream();
            DataModelShapeBaseList dataModelShapeList = new DataModelShapeBaseList();

            foreach (DataModelShape djm in shapeList)
            {
                dataModelShapeList.serializedShapes.Add(djm.modelBase);
            }

            //This was required to stop firebase saving the undo data twice.
            dataModelShapeList.undoHistory = null;
            // Only the compressed form of the history is written, so each history entry appears
            // once in the output.
            dataModelShapeList.compressedUndoHistory = cdata;
            if (animations != null)
            {
                foreach (DataModelAnimation animation in animations)
                {
                    dataModelShapeList.animations.Add(animation);
                }
            }

            // Sketch meshes are written only when there is at least one, leaving the field at its
            // default otherwise.
            if (SketchSurfaceMeshes != null && SketchSurfaceMeshes.Count > 0)
            {
                Dictionary<string, SerializableSurfaceData> sketchMeshes = new Dictionary<string, SerializableSurfaceData>();

                foreach (KeyValuePair<string, DataModelMesh> surfaceMesh in SketchSurfaceMeshes)
                {
                    sketchMeshes.Add(surfaceMesh.Key, surfaceMesh.Value.SerializableSurfaceData);
                }

                dataModelShapeList.SketchMeshes = sketchMeshes;
            }

            dataModelSerializer.Serialize(memoryStreamShapes, dataModelShapeList);

            byte[] outputStreamUndoData = memoryStreamShapes.ToArray();
            memoryStreamShapes.Close();

            return outputStreamUndoData;
        }

        /// <summary>
        /// Replaces heroData with a new object read from bytes; serializer exceptions propagate to
        /// the caller.
        /// </summary>
        public void HeroDataFromByteArray(byte[] data)
        {
            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryDataStream = new MemoryStream(data, 0, data.Length);

            heroData = new DataModelHero();
            dataModelSerializer.Deserialize(memoryDataStream, heroData, typeof(DataModelHero));

            memoryDataStream.Close();
        }

        /// <summary>
        /// Replaces gameData with a new object read from bytes; serializer exceptions propagate.
        /// </summary>
        public void ItemsFromGameData(byte[] data)
        {
            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryDataStream = new MemoryStream(data, 0, data.Length);

            gameData = new DataModelGameData();
            dataModelSerializer.Deserialize(memoryDataStream, gameData, typeof(DataModelGameData));
            memoryDataStream.Close();
        }

        /// <summary>
        /// An absent hero returns an empty array rather than null.
        /// </summary>
        public byte[] HeroDataToByteArray()
        {
            if (heroData == null)
            {
                return new byte[0];
            }
            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryStream = new MemoryStream();

            dataModelSerializer.Serialize(memoryStream, heroData);

            byte[] outputStream = memoryStream.ToArray();
            memoryStream.Close();

            return outputStream;
        }

        /// <summary>
        /// An absent gameData returns an empty array rather than null.
        /// </summary>
        public byte[] ItemsToGameData()
        {
            if (gameData == null)
            {
                return new byte[0];
            }

            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryStream = new MemoryStream();

            dataModelSerializer.Serialize(memoryStream, gameData);

            byte[] outputStream = memoryStream.ToArray();
            memoryStream.Close();
            return outputStream;
        }

        /// <summary>
        /// For Hero Quests, where an item already exists.
        /// </summary>
        public DataModel.Item GetItemOfType(ItemType itemType)
        {
            // Returns the first item of the given type, or null. gameData must be non-null.
            foreach (var item in gameData.items)
            {
                if (item.itemType == itemType)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches an item whose stored position equals the point on all three axes using exact ==,
        /// so only exact coordinates are found; null when none match.
        /// </summary>
        public DataModel.Item GetItemAt(PicaVoxel.PicaVoxelPoint point)
        {
            foreach (var item in gameData.items)
            {
                if (item.itemPosition.x == point.X && item.itemPosition.y == point.Y && item.itemPosition.z == point.Z)
                {
                    return item;
                }
            }
            return null;
        }

        public void RemoveItem(DataModel.Item item)
        {
            // Removes the given item instance from gameData.items.
            gameData.items.Remove(item);
        }

        /// <summary>
        /// Stores the position as a SerializableVector3 so the item serializes with gameData.
        /// </summary>
        public void AddItem(ItemType itemType, Vector3 itemPosition)
        {
            DataModel.Item newItem = new DataModel.Item();
            newItem.itemType = itemType;

            newItem.itemPosition = new SerializableVector3(itemPosition.x, itemPosition.y, itemPosition.z);
            gameData.items.Add(newItem);
        }

        /// <summary>
        /// Records the design an import came from. A null list is created first, a designUid
        /// already recorded is ignored, and imports from the signed-in user's own designs are not
        /// recorded.
        /// </summary>
        public void AddDesignImportData(string designUid, string username, int authorId)
        {
            if (designImportData == null)
            {
                designImportData = new List<DesignImportData>();
            }

            if (designImportData.Exists(x => x.designUid == designUid))
            {
                return;
            }

            if (authorId == SocialManager.Instance.m_nUserID)
            {
                return;
            }

            designImportData.Add(new DesignImportData {designUid = designUid, username = username, userId = authorId});
        }

        /// <summary>
        /// Builds a 256-pixel thumbnail from the full snapshot into snapshotThumbnail; transparent
        /// keeps an alpha channel.
        /// </summary>
        public void CreateThumbnailSnapshot(bool transparent = false)
        {
            CreateThumbnail(ref snapshotTexture, ref snapshotThumbnail, 256, transparent);
        }

        /// <summary>
        /// Takes a texture and shrinks it to 256x256 for the community tab.
        /// Mega texture created in DesignAPI.SaveImages()
        /// </summary>
        public void CreateThumbnail(ref Texture2D src, ref Texture2D dst, int size, bool transparent = false)
        {
            // With no source, dst is left unchanged. Otherwise dst becomes a square of the smaller
            // source side, capped at 512, taken from the source's lower-left corner. For a
            // 1024x768 source, 512x512 pixels are copied and then passed to TextureScale.Bilinear
            // with the target size.
            if (src != null)
            {
                int sizeTrim = Mathf.Min(src.width, src.height);
                sizeTrim = Mathf.Min(sizeTrim, 512);

                if (transparent)
                {
                    dst = new Texture2D(sizeTrim, sizeTrim, TextureFormat.ARGB32, false);
                }
                else
                {
                    dst = new Texture2D(sizeTrim, sizeTrim, TextureFormat.RGB24, false);
                }

                try
                {
                    Color[] colors = src.GetPixels(0, 0, sizeTrim, sizeTrim);
                    dst.SetPixels(colors);

                    TextureScale.Bilinear(dst, size, size);
                }
                catch (Exception e)
                {
                    // On failure dst still exists but may hold unscaled or unset pixels; only the
                    // exception is logged.
                    Debug.LogWarning("Failed to CreateThumbnail - exception " + e);
                }

                dst.name = "DesignInfo CreateThumbnail";
            }
        }

        /// <summary>
        /// Length of the longest shape animation; 0 for an empty design.
        /// </summary>
        public float GetAnimationLength()
        {
            float maxTime = 0;
            foreach (DataModelShape dsh in shapeList)
            {
                float shapeTime = dsh.GetShapeAnimationLength();
                if (shapeTime > maxTime)
                {
                    maxTime = shapeTime;
                }
            }

            return maxTime;
        }

        public Texture2D GetThumbnailSnapshot()
        {
            // The thumbnail is loaded at most once: only when none is cached and the design has a
            // UID.
            if (snapshotThumbnail == null && !string.IsNullOrEmpty(globalUID))
            {
                bool loadedFromFulResImages = false;
                FileInfo infoFile = null;

                // Disk lookup tries "<uid>_thumb.png" and then "<uid>_thumb.jpg" in the designs
                // folder, and is skipped entirely when that folder path is empty.
                string pngFile = MakerAssets.PATH_DESIGNS + globalUID + "_thumb.png";
                bool isPVR = false;

                if (!string.IsNullOrEmpty(MakerAssets.PATH_DESIGNS))
                {
                    if (infoFile == null || !infoFile.Exists)
                        infoFile = new FileInfo(pngFile);
                    if (!infoFile.Exists)
                        infoFile = new FileInfo(pngFile.Replace(".png", ".jpg"));
                }

                if (infoFile != null && infoFile.Exists)
                {
                    FileStream imageThumbnailStream = infoFile.OpenRead();
                    byte[] imageThumbnailBytes = new byte[infoFile.Length];
                    imageThumbnailStream.Read(imageThumbnailBytes, 0, (int)infoFile.Length);
                    imageThumbnailStream.Close();

                    if (isPVR)
                    {
                        if (imageThumbnailBytes.Length == 32768)
                        {
                            snapshotThumbnail = new Texture2D(256, 256, TextureFormat.PVRTC_RGB4, false, true);
                            snapshotThumbnail.LoadRawTextureData(imageThumbnailBytes);
                            snapshotThumbnail.Apply();
                        }
                        else
                            Debug.LogError("Incorrect size of pvr data");
                    }
                    else
                    {
                        snapshotThumbnail = new Texture2D(4, 4);
                    }

                    // Images that fail to decode or are 8 pixels or less on either side are
                    // destroyed and treated as missing.
                    if ((!isPVR && !snapshotThumbnail.LoadImage(imageThumbnailBytes)) || (snapshotThumbnail.width <= 8 || snapshotThumbnail.height <= 8))
                    {
                        UnityEngine.Object.Destroy(snapshotThumbnail);
                        snapshotThumbnail = null;
                    }
                    else
                    {
                        snapshotThumbnail.name = "Local thumb: " + globalUID + " " + snapshotThumbnail.width + "x" + snapshotThumbnail.height;
                    }
                }
                else
                {
                    // With no file on disk, default designs fall back to a thumbnail shipped in
                    // Resources under DefaultAssets/Designs.
                    if (ListContains(MakerAssets.Instance.defaultDesigns, this))
                    {
                        Texture2D defaultThumbnail = (Texture2D)Resources.Load("DefaultAssets/Designs/" + globalUID + "_thumb");
                        if (defaultThumbnail)
                        {
                            snapshotThumbnail = defaultThumbnail;
                        }
                    }
                }

                // With nothing cached at all, the full-res image is loaded so a thumbnail can be
                // made from it; loadedFromFulResImages marks it for release afterwards.
                if (snapshotThumbnail == null && snapshotTexture == null)
                {
                    GetFullResSnapshot();
                    loadedFromFulResImages = true;
                }

                if (snapshotThumbnail == null)
                {
                    // Hero designs get a transparent thumbnail; all others get an opaque one.
                    CreateThumbnailSnapshot(designType == EnuDesignType.Hero);
                }

                // A full image loaded only to make the thumbnail is destroyed, so it does not stay
                // in memory.
                if (loadedFromFulResImages && snapshotTexture != null)
                {
                    UnityEngine.Object.Destroy(snapshotTexture);
                    snapshotTexture = null;
                }

                if (snapshotThumbnail != null)
                {
                    if (authorID == SocialManager.Instance.m_nUserID || authorID == 0 || authorID == SocialManager.Instance.m_nDefaultUserID || authorID == -1)
                    {
                        //Make sure this doesn't resave full res image if it's a thumbnail
                        Texture2D snapshotTextureTemp = snapshotTexture;
                        snapshotTexture = null;
                        SaveImages();
                        snapshotTexture = snapshotTextureTemp;
                    }
                }
            }

            return snapshotThumbnail;
        }

        /// <summary>
        /// Used in gallery when swapping between thumbnails and fullRes
        /// </summary>
        public Texture2D GetFullResSnapshot(bool transparent = false)
        {
            // Loads the full snapshot once: "<uid>.png", then "<uid>.jpg" in the designs folder,
            // then, for default designs, Resources/DefaultAssets/Designs/<uid>. transparent
            // chooses ARGB32 over RGB24 for the decoded texture.
            if (snapshotTexture == null)
            {
                FileInfo infoFile = null;

                string pngFile = MakerAssets.PATH_DESIGNS + globalUID + ".png";
                string jpgFile = MakerAssets.PATH_DESIGNS + globalUID + ".jpg";
                bool isPVR = false;

                if (infoFile == null || !infoFile.Exists)
                    infoFile = new FileInfo(pngFile);
                if (!infoFile.Exists)
                    infoFile = new FileInfo(jpgFile);

                if (infoFile.Exists)
                {
                    FileStream imageStream = infoFile.OpenRead();
                    byte[] imageBytes = new byte[infoFile.Length];
                    imageStream.Read(imageBytes, 0, (int)infoFile.Length);
                    imageStream.Close();

                    if (isPVR)
                    {
                        if (imageBytes.Length == 131072)
                        {
                            snapshotTexture = new Texture2D(512, 512, TextureFormat.PVRTC_RGB4, false, true);
                            snapshotTexture.LoadRawTextureData(imageBytes);
                            snapshotTexture.Apply();
                        }
                        else
                        {
                            Debug.LogError("Incorrect size of pvr data");
                        }
                    }
                    else
                    {
                        if (transparent)
                        {
                            snapshotTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                        }
                        else
                        {
                            snapshotTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);
                        }
                    }

                    // A decode failure or an image of 8 pixels or less on either side leaves
                    // snapshotTexture null.
                    if ((!isPVR && !snapshotTexture.LoadImage(imageBytes)) || (snapshotTexture.width <= 8 || snapshotTexture.height <= 8))
                    {
                        snapshotTexture = null;
                    }
                    else
                    {
                        snapshotTexture.name = "Full res: " + globalUID + " " + snapshotTexture.width + "x" + snapshotTexture.height;
                    }
                }
                else
                {
                    if (ListContains(MakerAssets.Instance.defaultDesigns, this))
                    {
                        Texture2D defaultTexture = (Texture2D)Resources.Load("DefaultAssets/Designs/" + globalUID);
                        if (defaultTexture)
                        {
                            snapshotTexture = defaultTexture;
                        }
                    }
                }
            }

            return snapshotTexture;
        }

        /// <summary>
        /// Removes the first comment with the given id and then saves the metadata, even when no
        /// comment matched.
        /// </summary>
        public void RemoveComment(int comment_id)
        {
            foreach (Comment.CommentData comment in commentList)
            {
                if (comment.id == comment_id)
                {
                    commentList.Remove(comment);
                    // Leaving the loop right after Remove keeps the foreach from continuing over a
                    // list that has just changed, which would throw.
                    break;
                }
            }
            SaveMetadata();
        }

        /// <summary>
        /// Notifies subscribers of onDesignChangedE.
        /// </summary>
        public void OnDesignChanged()
        {
            if (this.onDesignChangedE != null)
                this.onDesignChangedE();
        }

        /// <summary>
        /// Writes the full snapshot and the thumbnail as image files named after the UID, in
        /// overridePath when given and otherwise in the designs folder. Nothing is written in
        /// image-maker mode or for default designs.
        /// </summary>
        public void SaveImages(string overridePath = "")
        {
            if (SocialManager.Instance.isImageMaker || ListContains(MakerAssets.Instance.defaultDesigns, this))
            {
                return;
            }

            // Only a non-PVRTC snapshot whose PNG encoding exceeds 6000 bytes is written; the PNG
            // bytes are used only for that size test.
            if (snapshotTexture != null && snapshotTexture.format != TextureFormat.PVRTC_RGB4 && snapshotTexture.EncodeToPNG().Length > 6000)
            {
                string fileString = (string.IsNullOrEmpty(overridePath) ? MakerAssets.PATH_DESIGNS : overridePath) + globalUID;
                ImageCompression.EncodeJPGToFile(snapshotTexture, 95, fileString);

                if (snapshotThumbnail == null)
                {
                    // GetThumbnailSnapshot calls back into SaveImages only when it ends with a
                    // thumbnail, and this call happens only when there is none, so the two do not
                    // recurse endlessly.
                    GetThumbnailSnapshot(); //This will either create the thumbnail or load it from PVR/PNG
                }

                if (snapshotThumbnail != null && snapshotThumbnail.format != TextureFormat.PVRTC_RGB4)
                {
                    string thumbnailFileString = (string.IsNullOrEmpty(overridePath) ? MakerAssets.PATH_DESIGNS : overridePath) + globalUID + "_thumb";
                    ImageCompression.EncodeJPGToFile(snapshotThumbnail, 95, thumbnailFileString);
                }
            }
        }

        /// <summary>
        /// Writes the Serialize output to "&lt;uid&gt;.psv". Characters/Designs under
        /// PATH_ME_CHARACTERS is used when a file already exists there, and the designs folder
        /// otherwise. Unless told not to, the current app version is stamped first so it is part of
        /// the saved bytes.
        /// </summary>
        public void SaveMetadata(bool updateDesignAppVersion = true)
        {
            if (SocialManager.Instance.isImageMaker)
            {
                return;
            }

            if (updateDesignAppVersion && !string.IsNullOrEmpty(SocialManager.Instance.appVersion))
            {
                appVersion = SocialManager.Instance.appVersion;
            }

            byte[] dataInfoOut = Serialize();

            FileInfo infoFile = new FileInfo(MakerAssets.PATH_ME_CHARACTERS + "Designs/" + globalUID + ".psv");

            if (!infoFile.Exists)
            {
                infoFile = new FileInfo(MakerAssets.PATH_DESIGNS + globalUID + ".psv");
            }

            FileStream infoStream = infoFile.OpenWrite();
            // OpenWrite does not truncate, so the length is reset first; otherwise a shorter new
            // file would keep old trailing bytes.
            infoStream.SetLength(0);
            infoStream.Flush();
            infoStream.Write(dataInfoOut, 0, dataInfoOut.Length);
            infoStream.Close();
        }

        /// <summary>
        /// Default designs are saved only when MECharacterManager reports a character for this UID.
        /// The order is metadata, then images, then note audio, and only after that are the saved
        /// and loaded flags set.
        /// </summary>
        public void Save(bool synced = false, bool updateDesignAppVersion = true)
        {
            if (ListContains(MakerAssets.Instance.defaultDesigns, this) && !MECharacterManager.Instance.OnCharacter(globalUID))
            {
                return;
            }

            SaveMetadata(updateDesignAppVersion);
            SaveImages();

            SaveAudioRecordings();

            neverSaved = false;
            isDataLoaded = true;

            isSynced = synced;
        }

        /// <summary>
        /// Saves any remaining Audio recordings that havent been saved to disk when the authoring design is saved
        /// </summary>
        private void SaveAudioRecordings()
        {
            // Audio is written only when this design is the one open in ShapeManager; any other
            // design just logs a warning.
            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().globalUID == globalUID)
            {
                foreach (KeyValuePair<int, GameObject> shapeObjectSet in ShapeManager.Instance.shapeCanvas.ShapesDict)
                {
                    GameObject shapeObject = shapeObjectSet.Value;
                    ViewShape viewShape = shapeObject.GetComponent<ViewShape>();
                    // Every annotation shape on the canvas is expected to carry a NoteShape; each
                    // note's clip, when present, is written to its own file path.
                    if (viewShape != null && viewShape.dataModelShape.modelBase.isAnnotation)
                    {
                        NoteShape note = shapeObject.GetComponent<NoteShape>();
                        if (note.uIWorldNote.audioClip != null)
                        {
                            SavWav.Save(note.uIWorldNote.FullFilePath, note.uIWorldNote.audioClip, true);
                        }
                    }
                }
            }
            else
            {
                DesignInfo design = ShapeManager.Instance.GetDesign();
                Debug.LogWarning("SaveAudioRecordings called on design that's not the current design... design is " + (design != null ? design.globalUID : "null"));
            }
        }

        /// <summary>
        /// Applies camera data from bytes. Raw serializer bytes are tried first; if that throws,
        /// the bytes are treated as UTF-8 Base64 text, decoded, and read again, and a second
        /// failure propagates.
        /// </summary>
        public void SetCameraData(byte[] data)
        {
            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryDataStream = new MemoryStream(data, 0, data.Length);
            DataModelCamera dataModelCamera = new DataModelCamera();

            try
            {
                dataModelSerializer.Deserialize(memoryDataStream, dataModelCamera, typeof(DataModelCamera));
            }
            catch (Exception e)
            {
                Debug.LogError("Exception when deserializing camera data " + e);
                memoryDataStream.Close();
                data = Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(data));
                memoryDataStream = new MemoryStream(data, 0, data.Length);
                dataModelSerializer.Deserialize(memoryDataStream, dataModelCamera, typeof(DataModelCamera));
            }

            memoryDataStream.Close();

            // Camera fields change only when both position and rotation are present; a NaN field
            // of view falls back to 60.
            if (dataModelCamera != null && dataModelCamera.position != null && dataModelCamera.rotation != null)
            {
                cameraPosition = new Vector3(dataModelCamera.position.x, dataModelCamera.position.y, dataModelCamera.position.z);
                cameraRotation = new Vector3(dataModelCamera.rotation.x, dataModelCamera.rotation.y, dataModelCamera.rotation.z);
                cameraFOV = dataModelCamera.fov;

                if (float.IsNaN(cameraFOV))
                {
                    cameraFOV = 60;
                }
            }
        }

        /// <summary>
        /// Inverse of SetCameraData, writing raw serializer bytes; a NaN field of view is written
        /// as 60.
        /// </summary>
        public byte[] GetCameraData()
        {
            DataModelCamera dataModelCamera = new DataModelCamera();

            dataModelCamera.position = new SerializableVector3(cameraPosition.x, cameraPosition.y, cameraPosition.z);
            dataModelCamera.rotation = new SerializableVector3(cameraRotation.x, cameraRotation.y, cameraRotation.z);
            dataModelCamera.fov = cameraFOV;

            if (float.IsNaN(dataModelCamera.fov))
            {
                dataModelCamera.fov = 60;
            }

            DataModelSerializer dataModelSerializer = new DataModelSerializer();
            MemoryStream memoryStream = new MemoryStream();

            dataModelSerializer.Serialize(memoryStream, dataModelCamera);

            byte[] outputStream = memoryStream.ToArray();
            memoryStream.Close();

            return outputStream;
        }

        /// <summary>
        /// Updates the first photo with this id; with no match nothing changes.
        /// </summary>
        public void RefreshGalleryItem(int photoID, Texture2D tex, bool isThumbnail)
        {
            for (int i = 0; i < photoList.Count; i++)
            {

                if (photoList[i].photoUID == photoID)
                {
                    photoList[i].SetPhoto(tex, isThumbnail);
                    break;
                }
            }
        }

        /// <summary>
        /// Orders by views ascending, so a design with fewer views compares lower. On equal views
        /// the newer creation date compares lower.
        /// </summary>
        public int CompareViews(DesignInfo other)
        {
            if (other.views == views)
            {
                return other.creationDate.CompareTo(creationDate);
            }
            return (views.CompareTo(other.views));
        }

        /// <summary>
        /// Orders by likes ascending; on equal likes the older creation date compares lower.
        /// </summary>
        public int CompareLikes(DesignInfo other)
        {
            if (other.likes == likes)
            {
                return creationDate.CompareTo(other.creationDate);
            }
            return (likes.CompareTo(other.likes));
        }

        /// <summary>
        /// Textures of default designs came from Resources, so they are unloaded rather than
        /// destroyed. keepThumbnail spares snapshotThumbnail; the full snapshot is always released
        /// and nulled.
        /// </summary>
        public void DestroyTextures(bool keepThumbnail = false)
        {
            if (!ListContains(MakerAssets.Instance.defaultDesigns, this))
            {
                if (snapshotThumbnail != null && !keepThumbnail)
                {
                    UnityEngine.Object.Destroy(snapshotThumbnail);
                }

                if (snapshotTexture != null)
                {
                    UnityEngine.Object.Destroy(snapshotTexture);
                }
            }
            else
            {
                Resources.UnloadAsset(snapshotThumbnail);
                Resources.UnloadAsset(snapshotTexture);
            }

            // setting these regardless, seems to maintain thumbnails/snapshots after CreateThumbnail
            if (!keepThumbnail)
            {
                snapshotThumbnail = null;
            }

            snapshotTexture = null;
        }

        /// <summary>
        /// The clone is a new unsaved design owned by the current user, with a new GUID and with
        /// its parent set to this design's parent. Shape data round-trips through bytes, so shapes,
        /// history and animations are deep-copied. designImportData, and the animations of other
        /// designs, are shared by reference.
        /// </summary>
        public DesignInfo Clone()
        {
            // Only one kind of content is copied: hero data for Hero and HeroLook, game data for
            // Voxel and Planet, and shapes for every other type or when that data is null.
            DesignInfo clone = new DesignInfo();

            if ((designType == EnuDesignType.Hero || designType == EnuDesignType.HeroLook) && heroData != null)
            {
                clone.HeroDataFromByteArray(HeroDataToByteArray());
            }
            else if ((designType == EnuDesignType.Voxel || designType == EnuDesignType.Planet) && gameData != null)
            {
                clone.ItemsFromGameData(ItemsToGameData());
            }
            else
            {
                clone.ReadShapesFromByteArray(ShapesToByteArray());
            }

            //setting parent to grand-parent, eg. create copy of a copy.
            clone.parentUID = parentUID;
            clone.parentTitle = title;
            clone.parentAuthorID = parentAuthorID;
            clone.parentAuthorName = authorName;
            clone.parentLanguageCode = languageCode;

            //pass on baseParent for Auto upgrade purpose, eg.
            clone.baseParentUID = baseParentUID;
            clone.baseParentAuthorID = baseParentAuthorID;
            clone.baseParentAuthorName = baseParentAuthorName;

            clone.otherData = otherData;
            clone.designType = designType;

            // Tags, sharing flags, colours, description and thumbnail carry over only when the
            // source belongs to the signed-in or default user.
            if (authorID == SocialManager.Instance.m_nUserID || authorID == SocialManager.Instance.m_nDefaultUserID)
            {
                for (int i = 0; i < tagDatas.Count; i++)
                {
                    clone.tagDatas.Add(tagDatas[i]);
                }
                clone.isShared = isShared;
                clone.isCustomisable = isCustomisable;

                clone.colorBase = colorBase;
                clone.colorBearings = colorBearings;
                clone.colorBushings = colorBushings;
                clone.colorTrucks = colorTrucks;
                clone.colorWheels = colorWheels;
                clone.description = description;
                clone.snapshotThumbnail = GetThumbnailSnapshot();
            }

            clone.cameraPosition = cameraPosition;
            clone.cameraRotation = cameraRotation;
            clone.cameraFOV = cameraFOV;

            // The clone's dates and hotScore all take the same moment, and lastChange takes its
            // ticks.
            clone.modificationDate = DateTime.Now;
            clone.creationDate = DateTime.Now;
            clone.hotScore = DateTime.Now;
            clone.lastChange = DateTime.Now.Ticks;

            clone.authorID = SocialManager.Instance.m_nUserID;
            clone.authorName = SocialManager.Instance.m_sUsername;
            clone.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
            // A new GUID makes the clone a separate design; neverSaved marks that it has no files
            // on disk yet.
            clone.globalUID = SocialManager.Instance.GenerateGUID();
            clone.neverSaved = true;
            clone.isShared = isShared;
            clone.designImportData = designImportData;

            // Shape designs already have their animations from the byte round trip above.
            if (animations != null && clone.animations.Count == 0)
            {
                foreach (DataModelAnimation animation in animations)
                {
                    clone.animations.Add(animation);
                }
            }

            return clone;
        }

        /// <summary>
        /// Membership is decided by globalUID, not by reference; null entries are skipped, and a
        /// null design is never found.
        /// </summary>
        public static bool ListContains(List<DesignInfo> myList, DesignInfo design)
        {
            return myList.Any(x => x != null && design != null && x.globalUID == design.globalUID);
        }

        /// <summary>
        /// First non-null entry with this UID, or null when there is none.
        /// </summary>
        public static DesignInfo GetDefaultDesignWIthUid(List<DesignInfo> myList, string uid)
        {
            return myList.Where(x => x != null && x.globalUID == uid).FirstOrDefault();
        }

        /// <summary>
        /// All characters but digits and dots are stripped, and the versions are compared part by
        /// part as integers, a missing part counting as 0. For example, "1.10" is newer than "1.9.9".
        /// </summary>
        public static bool CheckIfVersionValid(string designInfoVersion, string validVersion)
        {
            // Returns true when designInfoVersion is at least validVersion. For example, "v2.3"
            // against "2.3.0" strips the 'v', compares 2=2, 3=3, then a missing 0 against 0, and
            // returns true.
            if (designInfoVersion != null && designInfoVersion.Length > 0 && validVersion != null && validVersion.Length > 0)
            {
                string[] designParts = new string(designInfoVersion.Where(c => char.IsDigit(c) || c == '.').ToArray()).Split('.');
                string[] validParts = new string(validVersion.Where(c => char.IsDigit(c) || c == '.').ToArray()).Split('.');

                for (int i = 0; i < Mathf.Max(designParts.Length, validParts.Length); i++)
                {
                    int minVersion = 0;
                    int designVersion = 0;
                    // Empty strings, null, digit-free input, an empty part, or more digits in a
                    // part than fit in an int all return false.
                    if ((i < designParts.Length && !Int32.TryParse(designParts[i], out designVersion)) || (i < validParts.Length && !Int32.TryParse(validParts[i], out minVersion)))
                    {
                        return false;
                    }
                    // The first differing part decides; "1.10" against "1.9.9" stops at 10 > 9 and
                    // returns true.
                    if (designVersion != minVersion)
                    {
                        return designVersion > minVersion;
                    }
                }
                return true;
            }

            return false;
        }
    }
}
