/*
 * Cube face kinds with the same name-to-number pairs as CustomViewDirection, so an integer cast
 * between the two keeps the name.
 */
using UnityEngine;

namespace Custom.Tool
{
    public enum ViewCubeFaceType
    {
        None,
        Top = 1,
        Bot = 2,
        Front = 3,
        Back = 4,
        Right = 5,
        Left = 6,

        // Edges
        FrontTop = 10,
        FrontBot = 11,
        /// <summary>
        /// Listed out of numeric order; the explicit numbers, not position, set each value.
        /// </summary>
        FrontRight = 18,
        FrontLeft = 19,
        BackTop = 12,
        BackBot = 13,
        BackRight = 20,
        BackLeft = 21,
        RightTop = 14,
        RightBot = 15,
        LeftTop = 16,
        LeftBot = 17,

        // Corners
        FrontTopRight = 30,
        FrontTopLeft = 31,
        FrontBotRight = 32,
        FrontBotLeft = 33,
        BackTopRight = 34,
        BackTopLeft = 35,
        BackBotRight = 36,
        BackBotLeft = 37,
    }
}
