/*
 * Serializable pairing of a user shape id with a replay shape id, plus a locked flag.
 */
using System;

namespace CyneRa.Legacy
{
	[Serializable]
	public class ShapeLink
	{
		public int userShapeId;
		public int replayShapeId;
		public bool locked;

		public ShapeLink(int userShapeId, int replayShapeId)
		{
			this.userShapeId = userShapeId;
			this.replayShapeId = replayShapeId;
		}
	}
}
