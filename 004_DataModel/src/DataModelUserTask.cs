/*
 * Serializable progress of one user on one task: ids, a progress count, done and sync flags, and
 * an update time.
 */
using System;

namespace DataModel
{
	[ProtoBuf.ProtoContract()]
	public class DataModelUserTask
	{
		[ProtoBuf.ProtoMember(1)]
		public int taskId;

		[ProtoBuf.ProtoMember(2)]
		public int userId;

		[ProtoBuf.ProtoMember(3)]
		public int progress;

		[ProtoBuf.ProtoMember(4)]
		public bool done;

		[ProtoBuf.ProtoMember(5)]
		public bool isSynced;

		[ProtoBuf.ProtoMember(6)]
		public DateTime updatedAt;
	}
}
