/*
 * Serializable record of one user's attempt at a challenge: ids, a design uid, status text, an
 * embedded DataModelAssessment, a sync flag, creation and update times, three score fields, a best
 * score and a session uid.
 */
using System;

namespace DataModel
{
	[ProtoBuf.ProtoContract()]
	public class DataModelUserChallenge
	{
        [ProtoBuf.ProtoMember(1)]
        public int challengeId;

        [ProtoBuf.ProtoMember(2)]
        public int userId;

        [ProtoBuf.ProtoMember(3)]
        public string designUID;

        [ProtoBuf.ProtoMember(4)]
        public string status;

        /// <summary>
        /// Nested message that is null on a new instance until an assessment is attached.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        public DataModelAssessment assessment;

        [ProtoBuf.ProtoMember(6)]
        public bool isSynced;

        [ProtoBuf.ProtoMember(7)]
        public DateTime updatedAt;

        [ProtoBuf.ProtoMember(8)]
        public DateTime createdAt;

        [ProtoBuf.ProtoMember(9)]
        public int score;

        [ProtoBuf.ProtoMember(10)]
        public int score2;

        [ProtoBuf.ProtoMember(11)]
        public int score3;

        [ProtoBuf.ProtoMember(12)]
        public int bestScore;

        [ProtoBuf.ProtoMember(13)]
        public string sessionUID;
    }
}
