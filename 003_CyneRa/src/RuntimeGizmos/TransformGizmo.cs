using UnityEngine;

namespace RuntimeGizmos
{
    public struct IntersectPoints
    {
        public Vector3 first;
        public Vector3 second;

        public IntersectPoints(Vector3 first, Vector3 second)
        {
            this.first = first;
            this.second = second;
        }
    }

    //Holds data for when the mouse is pressed down. All of the transform's target's data.
    public class TargetInfo
    {
        //On undo and redo, I want to make sure the right object is being transformed. Transform reference stays when you undo a delete.
        //So I have to use something to uniquely identify the object that won't be lost on undo.
        public string UniqueID = "";

        //The transform's up, right and forward handles center position.
        public Vector3 centerPivotPoint;
        public Vector3 previousPosition;
    }

    public struct Square
    {
        public Vector3 bottomLeft;
        public Vector3 bottomRight;
        public Vector3 topLeft;
        public Vector3 topRight;

        /// <summary>
        /// Indices 0–3 walk the corners in order, and index 4 repeats bottomLeft so a loop over
        /// 0..4 closes the outline. Any other index gives zero.
        /// </summary>
        public Vector3 this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return bottomLeft;
                    case 1:
                        return topLeft;
                    case 2:
                        return topRight;
                    case 3:
                        return bottomRight;
                    case 4:
                        return bottomLeft;
                    default:
                        return Vector3.zero;
                }
            }
        }
    }
}
