/*
 * Holds an undo/redo snapshot of one canvas shape: its shapeID plus its DataModelShape serialized
 * into a byte buffer. The first constructor captures the buffer from the shape's live ViewShape on
 * the canvas, while the second and FromDataModelUndoRedoState take bytes that are already
 * serialized. Restoring deserializes the buffer into a new DataModelShape, removes its CSG
 * modifier, assigns it to the live ViewShape and to matching dataShapes entries, then re-evaluates
 * the shape unless animating. All lookups go through the ShapeCanvas that a constructor stored.
 */
using System;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    // -------------------------------------------------------
    // * Contains the undo / redo states for the main shape canvas in an efficient way
    // * in order to keep high io and cpu performance during undo redo operations
    // -------------------------------------------------------
    [Serializable]
    public class UndoRedoState
    {
        /// <summary>
        /// Used for canvas lookups; restore matches dataShapes against the buffer's own
        /// modelBase.shapeID instead.
        /// </summary>
        public int shapeID;
        [Obsolete("Not being used")]
        public float zValue;

        /// <summary>
        /// Stays null when the capturing constructor found no ViewShape for shapeID.
        /// </summary>
        public byte[] bufferDataModelShape;
        /// <summary>
        /// Only the constructors assign this, and ToString, restore and the lookup methods all use
        /// it.
        /// </summary>
        ShapeCanvas _localShapeCanvas;

        public override string ToString()
        {
            if (bufferDataModelShape == null)
                return "UndoRedoState. Shape ID is: " + shapeID + ", no buffer data";

            // A separate deserialized copy used only for the text; the live shape is untouched.
            var dms = new DataModelShape();
            dms.DoDeserialize(bufferDataModelShape);

            var srcObj = _localShapeCanvas.GetExistingShapeFromCanvasById(shapeID);
            var summary = "UndoRedoState. Datamodel ID is: " + dms.modelBase.shapeID + " groupUID " + dms.modelBase.groupUID +
                ", shape is " + (srcObj == null ? "NULL" : srcObj.name) + " modifiers " + dms.modelBase.modifiers.Count;

            // Unity's bool conversion also treats a destroyed GameObject as missing here.
            if (srcObj)
            {
                summary += " pos: " + srcObj.transform.position + " rot: " + srcObj.transform.eulerAngles + " scale: " + srcObj.transform.localScale;
            }
            else
                summary += " No transform data ";

            summary += " z: " + zValue + " plus around " + bufferDataModelShape.Length + " bytes of binary fluff";

            return summary;
        }


        /// <summary>
        /// Copies the array reference, so both objects share the same bytes.
        /// </summary>
        public DataModelUndoRedoState ToDataModelUndoRedoState()
		{
            var r = new DataModelUndoRedoState();
            r.shapeID = shapeID;
            r.bufferDataModelShape = bufferDataModelShape;
            return r;
        }

        /// <summary>
        /// Goes through the capturing constructor, so the shape's current state may be serialized
        /// first, then that buffer is replaced by s's bytes.
        /// </summary>
        public static UndoRedoState FromDataModelUndoRedoState(ShapeCanvas canvas, DataModelUndoRedoState s)
        {
            var r = new UndoRedoState(canvas, s.shapeID);
            r.bufferDataModelShape = s.bufferDataModelShape;
            return r;
        }

        /// <summary>
        /// Example: if shapeID 7 has no ViewShape on the canvas, the buffer stays null and later
        /// extraction logs an error.
        /// </summary>
        public UndoRedoState(ShapeCanvas canvas, int newShapeID)
        {
            shapeID = newShapeID;
            _localShapeCanvas = canvas;

            canvas.GetExistingShapeFromCanvasById(shapeID);

            var vs = GetRelatedViewShapeFromCanvas();
            if (vs != null)
                bufferDataModelShape = vs.dataModelShape.DoSerialize();
        }

        /// <summary>
        /// Performs no canvas lookup and stores the given bytes as they are.
        /// </summary>
        public UndoRedoState(ShapeCanvas canvas, int newShapeID, byte[] newShapeData)
        {
            shapeID = newShapeID;
            _localShapeCanvas = canvas;
            bufferDataModelShape = newShapeData;
        }

        /// <summary>
        /// Gets the shape game object if it exists in the canvas or returns null if it doesn't exist anymore.
        /// </summary>
        public GameObject GetRelatedShapeGameObjectFromCanvas()
        {
            return _localShapeCanvas.GetExistingShapeFromCanvasById(shapeID);
        }

        /// <summary>
        /// Null when the shape is gone or its GameObject has no ViewShape component.
        /// </summary>
        public ViewShape GetRelatedViewShapeFromCanvas()
        {
            var shapeGO = GetRelatedShapeGameObjectFromCanvas();

            if (shapeGO != null)
                return shapeGO.GetComponent<ViewShape>();
            else
                return null;
        }

        /// <summary>
        /// Each call returns a fresh object, so restoring twice never shares one instance between
        /// shapes.
        /// </summary>
        public DataModelShape ExtractBufferToDataModelShape()
        {
            if (bufferDataModelShape != null)
            {
                var dataSh = new DataModelShape();
                dataSh.DoDeserialize(bufferDataModelShape);

                return dataSh;
            }
            else
            {
                Debug.LogError("Undo buffer data is null. This probably shouldn't be possible!");
                return null;
            }
        }

		public ViewShape ExtractBufferInfoToShapesInCanvas(bool animate = false)
        {
            var viewSh = GetRelatedViewShapeFromCanvas();

            if (viewSh != null)
            {
                var dataShape = ExtractBufferToDataModelShape();
                if (dataShape == null)
                {
                    Debug.LogError($"ExtractBufferInfoToShapesInCanvas: unable to extract DataModelShape {shapeID}");
                    return null;
                }

                // The CSG modifier is stripped before the data reaches the view and canvas list.
                if (dataShape.GetCSGType() != ModifierType.None)
                    dataShape.RemoveModifier(dataShape.GetCSGType());

                viewSh.dataModelShape = dataShape;
                // No break, so every entry with the same ID gets this one instance.
                for (int i = 0; i < _localShapeCanvas.dataShapes.Count; i++)
                {
                    if (dataShape.modelBase.shapeID == _localShapeCanvas.dataShapes[i].modelBase.shapeID)
                    {
                        _localShapeCanvas.dataShapes[i] = dataShape;
                    }
                }

                // eval so renders are same as stored
                if (!animate)
                    viewSh.EvaluateShape(ShapeManager.Instance.CurrentTime, false, false, false);
            }
            else
            {
                // The null viewSh is still returned below, so callers must check it.
                Debug.LogError($"ExtractBufferInfoToShapesInCanvas: unable to find shape {shapeID}");
            }
            return viewSh;
        }
    }
}
