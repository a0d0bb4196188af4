using System;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Whether a UI object (by name) was active before it was hidden, so it can be put back.
	/// </summary>
	[Serializable]
	public class CachedUIStatus
	{
		public string key;
		public bool status;
	}
}
