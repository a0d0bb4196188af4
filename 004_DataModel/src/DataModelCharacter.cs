/*
 * Serializable character pose: arrays of bone positions and bone rotations.
 */
using ProtoBuf;



namespace DataModel
{
	[ProtoContract]
	public class DataModelCharacter
	{
		[ProtoMember(18)]
		public SerializableVector3[] bonePositions;
		[ProtoMember(19)]
		public SerializableVector3[] boneRotations;
	}
}
