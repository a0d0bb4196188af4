using UnityEngine;
namespace CyneRa.Legacy {
	/// <summary>
	/// Holds a mesh model and its buffer string during conversion, plus flags for design and group
	/// ids.
	/// </summary>
	public class ConvertableDataModelMesh
	{
		public bool complete;
		public DataModelMesh dataModelMesh;
		public string bufferString;
		
		//These are for fixing midway mesh import error
		public bool bMissingMeshesInDrawer = false;
		public string sDesignID = null;
		public string groupId = null;
	}
}
