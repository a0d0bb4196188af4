/*
 * Serializable record of one assessment result, pairing challenge, user and design identifiers
 * with a result index, feedback text and a curriculum name.
 */
namespace DataModel
{
	[ProtoBuf.ProtoContract()]
	public class DataModelAssessment
	{
		[ProtoBuf.ProtoMember(1)]
		public int ChallengeId;

		[ProtoBuf.ProtoMember(2)]
		public int UserId;

		[ProtoBuf.ProtoMember(3)]
		public string DesignId;

		[ProtoBuf.ProtoMember(4)]
		public int ResultIndex;

		[ProtoBuf.ProtoMember(5)]
		public string Feedback;

		[ProtoBuf.ProtoMember(6)]
		public string CurriculumName;
	}
}
