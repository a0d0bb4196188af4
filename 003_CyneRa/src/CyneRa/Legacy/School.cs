/*
 * Plain value record holding a numeric id, a code and a title, all set by its constructor.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public struct School
	{
		public int id;
		public string code;
		public string title;

		public School(int id, string code, string title)
		{
			this.id = id;
			this.code = code;
			this.title = title;
		}
	}
}
