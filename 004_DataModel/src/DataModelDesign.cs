/*
 * Protobuf contracts for a saved design and for records of designs imported into it.
 * DataModelDesign gathers shape data, authorship, dates, tags, colours, camera, character or hero
 * data, lineage identifiers and many status flags into one message. Nested contracts such as
 * DataModelDoodle, DataModelHero and DataModelGameData are serialized inside it. ContainsTag reads
 * tagDatas, not the tags string array.
 */
using System;
using System.Collections.Generic;

namespace DataModel
{
    /// <summary>
    /// Identifies one imported design by its uid, together with a user id and name; DataModelDesign
    /// keeps a list of these in designImportData.
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class DesignImportData
    {
        [ProtoBuf.ProtoMember(1)]
        public string designUid;
        [ProtoBuf.ProtoMember(2)]
        public int userId;
        [ProtoBuf.ProtoMember(3)]
        public string username;
    }
    /// <summary>
    /// Each member is identified on the wire by its ProtoMember number, not by declaration order,
    /// which is why authorPictureUrl can carry 37 while sitting near the top. Renumbering an
    /// existing member changes how stored data is read.
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class DataModelDesign
    {
        [ProtoBuf.ProtoMember(1)]
        public string globalUID;							//the original deisgn uid i.e. lineage farthest parent

        [ProtoBuf.ProtoMember(2)]
        public DataModelShapeBaseList data;

        [ProtoBuf.ProtoMember(3)]
        public string title;

        [ProtoBuf.ProtoMember(4)]
        public string description;

        [ProtoBuf.ProtoMember(6)]
        public int authorID;

        [ProtoBuf.ProtoMember(7)]
        public string authorName;

        [ProtoBuf.ProtoMember(37)]
        public string authorPictureUrl;

        [ProtoBuf.ProtoMember(8)]
        public DateTime creationDate;

        [ProtoBuf.ProtoMember(9)]
        public DateTime modificationDate;

        [ProtoBuf.ProtoMember(10)]
        public string[] tags;

        [ProtoBuf.ProtoMember(11)]
        public byte[] snapshotTexture;

        [ProtoBuf.ProtoMember(12)]
        public bool isDeleted = false;

        /// <summary>
        /// Matches keyword against the text of each entry in tagDatas without regard to case, by
        /// lowercasing both sides with the current culture; for example, "Robot" matches a tag
        /// whose text is "robot". It returns true on the first match and false for an empty list.
        /// keyword, tagDatas and every visited tag text must be non-null, or a
        /// NullReferenceException is thrown.
        /// </summary>
        public bool ContainsTag(string keyword)
        {
            string key = keyword.ToLower();
            foreach(DataModelTag tag in tagDatas)
            {
                if (tag.text.ToLower() == key)
                    return true;
            }
            return false;
        }

        //WheelBase Colors
        [ProtoBuf.ProtoMember(19)]
        public SerializableColor colorWheels;
        [ProtoBuf.ProtoMember(20)]
        public SerializableColor colorBearings;
        [ProtoBuf.ProtoMember(21)]
        public SerializableColor colorTrucks;
        [ProtoBuf.ProtoMember(22)]
        public SerializableColor colorBushings;
        [ProtoBuf.ProtoMember(23)]
        public SerializableColor colorBase;

        //design type
        [ProtoBuf.ProtoMember(24)]
        public int designType;

        //is it published
        [ProtoBuf.ProtoMember(25)]
        public bool isShared = false;

        [ProtoBuf.ProtoMember(26)]
        public bool isCustomisable;

        //Any other data for the user design
        [ProtoBuf.ProtoMember(27)]
        public string otherData;

        //Doodle data (for Descent lessons)
        [ProtoBuf.ProtoMember(28)]
        public DataModelDoodle doodleData;
        [ProtoBuf.ProtoMember(29)]
        public DataModelCamera oldCameraData; //for backwards compat

        [ProtoBuf.ProtoMember(30)]
        public SerializableVector3 location;

        [ProtoBuf.ProtoMember(31)]
        public string parentUID;

        [ProtoBuf.ProtoMember(32)]
        public string appVersion;

        [ProtoBuf.ProtoMember(33)]
        public DataModelCharacter characterData;

        [ProtoBuf.ProtoMember(34)]
        public string languageCode;

        /// <summary>
        /// Starts as an empty list, so ContainsTag can iterate a new design without a null check.
        /// </summary>
        [ProtoBuf.ProtoMember(35)]
        public List<DataModelTag> tagDatas = new List<DataModelTag>();

        [ProtoBuf.ProtoMember(36)]
        public DataModelCamera cameraData;

        [ProtoBuf.ProtoMember(38)]
        public bool isSyncedWithServer;

        /// <summary>
        /// DateTime.MinValue is the starting value until a score time is assigned.
        /// </summary>
        [ProtoBuf.ProtoMember(39)]
        public DateTime hotScore = DateTime.MinValue;

        [ProtoBuf.ProtoMember(40)]
        public int cost = 0;

        [ProtoBuf.ProtoMember(41)]
        public DataModelHero heroData;

        [ProtoBuf.ProtoMember(42)]
        public string bgColor = null;

        [ProtoBuf.ProtoMember(43)]
        public int linkedId;

        [ProtoBuf.ProtoMember(44)]
        public string linkedTitle = null;

        [ProtoBuf.ProtoMember(47)]
        public bool locked = false;

        [ProtoBuf.ProtoMember(48)]
        public string parentAuthorName = null;

        [ProtoBuf.ProtoMember(49)]
        public string parentTitle = null;

        [ProtoBuf.ProtoMember(50)]
        public bool hasReplayData = false;

        [ProtoBuf.ProtoMember(51)]
        public int challengeType = 0;

        [ProtoBuf.ProtoMember(53)]
        public DataModelGameData gameData;

        [ProtoBuf.ProtoMember(54)]
        public string linkedStatus = null;

        [ProtoBuf.ProtoMember(55)]
        public int editCount = 0;

        [ProtoBuf.ProtoMember(56)]
        public int editSeconds = 0;

        [ProtoBuf.ProtoMember(57)]
        public bool hasImportedData = false;

        [ProtoBuf.ProtoMember(58)]
        public string meshUid;

        [ProtoBuf.ProtoMember(59)]
        public int originalCost;

        [ProtoBuf.ProtoMember(60)]
        public bool readOnly = false;

        /// <summary>
        /// Starts null rather than empty, like animations and presentationItems, so readers must
        /// check it before use.
        /// </summary>
        [ProtoBuf.ProtoMember(61)]
        public List<string> subDesignUIDs = null;

        [ProtoBuf.ProtoMember(62)]
        public int matcap = -1;

        [ProtoBuf.ProtoMember(63)]
        public int parentAuthorId;

        //tracks the oldest parent rather than the directly linked parent
        [ProtoBuf.ProtoMember(64)]
        public string baseParentUID;

        [ProtoBuf.ProtoMember(65)]
        public int baseParentAuthorId;

        [ProtoBuf.ProtoMember(66)]
        public string baseParentAuthorName;

        [ProtoBuf.ProtoMember(67)]
        public List<DataModelAnimation> animations = null;

        [ProtoBuf.ProtoMember(68)]
        public List<DataModelPresentationItem> presentationItems = null;

        [ProtoBuf.ProtoMember(69)]
        public string lightColor;

        [ProtoBuf.ProtoMember(70)]
        public float lightAngle = 0f;

        /// <summary>
        /// Left null by default, unlike tagDatas, so the list must be created before anything is
        /// appended.
        /// </summary>
        [ProtoBuf.ProtoMember(71)]
        public List<DesignImportData> designImportData;

        [ProtoBuf.ProtoMember(72)]
        public bool isInPrintQueue = false;

        [ProtoBuf.ProtoMember(73)]
        public bool isAnnotated = false;
    }
}
