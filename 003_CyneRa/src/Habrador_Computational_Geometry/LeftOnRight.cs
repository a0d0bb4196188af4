using UnityEngine;

namespace Habrador_Computational_Geometry
{
    //Is a position left or right on the line segment?
    public enum LeftOnRight
    {
        /// <summary>
        /// Left is 0 and the default, so a value that was never set reads as Left.
        /// </summary>
        Left,
        On,
        Right
    }
}
