/*
 * Kinds of change that a shape editor undo or redo step records.
 */
namespace CyneRa.Legacy { 
    public enum EnuShapeEditorUndoRedoType
    {
        PointChange,
        ShapeTypeChange,
        PointTypeChange,
        VertexCountChange
    } 
}
