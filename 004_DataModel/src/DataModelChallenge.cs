/*
 * Protobuf contracts describing a challenge and its curriculum entries. A challenge carries text,
 * numeric categories, reward data, author details and an optional list of ChallengeCurriculumInfo
 * items.
 */
using System;
using System.Collections.Generic;

namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelChallenge
    {
        [ProtoBuf.ProtoMember(1)]
        public int id = 0;

        [ProtoBuf.ProtoMember(2)]
        public string title;

        [ProtoBuf.ProtoMember(3)]
        public string subTitle;

        [ProtoBuf.ProtoMember(4)]
        public string description;

        [ProtoBuf.ProtoMember(5)]
        public int challengeType;

        [ProtoBuf.ProtoMember(6)]
        public int curriculumLevel;

        [ProtoBuf.ProtoMember(7)]
        public int module;

        [ProtoBuf.ProtoMember(8)]
        public int rewardType;

        [ProtoBuf.ProtoMember(9)]
        public string rewardValue;

        /// <summary>
        /// Field initialisers set the starting value of a new instance, and that value also remains
        /// when a read message lacks the field.
        /// </summary>
        [ProtoBuf.ProtoMember(10)]
        public int authorId = -1;

        [ProtoBuf.ProtoMember(11)]
        public string authorName = String.Empty;

        [ProtoBuf.ProtoMember(12)]
        public string templateDesignUID = "";

        /// <summary>
        /// Starts null rather than empty, so code reading a challenge must check it before
        /// iterating.
        /// </summary>
        [ProtoBuf.ProtoMember(13)]
        public List<ChallengeCurriculumInfo> curriculumInfo = null;

        [ProtoBuf.ProtoMember(14)]
        public int idx;

        [ProtoBuf.ProtoMember(15)]
        public string englishTitle;

        [ProtoBuf.ProtoMember(16)]
        public DateTime createdAt;

        [ProtoBuf.ProtoMember(17)]
        public string videoUrl;

        [ProtoBuf.ProtoMember(18)]
        public int inheritDesignFromId = -1;
    }

    [ProtoBuf.ProtoContract()]
    public class ChallengeCurriculumInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public string shortName;

        [ProtoBuf.ProtoMember(2)]
        public string description;

        [ProtoBuf.ProtoMember(3)]
        public int parentCurriculumId;

        /// <summary>
        /// protobuf-net uses this parameterless constructor to create instances while reading,
        /// since the other constructor needs arguments.
        /// </summary>
        public ChallengeCurriculumInfo()
        {
        }

        /// <summary>
        /// Convenience constructor that fills all three serialized fields at once.
        /// </summary>
        public ChallengeCurriculumInfo(string shortName, string description, int parentCurriculumId)
        {
            this.shortName = shortName;
            this.description = description;
            this.parentCurriculumId = parentCurriculumId;
        }
    }
}
