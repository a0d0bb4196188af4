/*
 * Plain value record that pairs a numeric id with a title and a code; the two-argument constructor
 * sets the code to an empty string.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public struct Class
	{
		public int id;
		public string title;
		public string friendlyCode;

		public Class(int id, string title)
		{
			this.id = id;
			this.title = title;
			this.friendlyCode = string.Empty;
		}

		public Class(int id, string title, string friendlyCode)
		{
			this.id = id;
			this.title = title;
			this.friendlyCode = friendlyCode;
		}
	}
}
