/*
 * Serializable shape-editor undo entry that pairs an action type with the mesh data it restores.
 */
using DataModel;

namespace CyneRa.Legacy
{
	[System.Serializable]
	public class ShapeEditorState
	{
		public EnuShapeEditorUndoRedoType actionType;

		public DataModelMesh shapeData;

		public ShapeEditorState(DataModelMesh meshData, EnuShapeEditorUndoRedoType type)
		{
			actionType = type;
			shapeData = meshData;
		}
	}
}
