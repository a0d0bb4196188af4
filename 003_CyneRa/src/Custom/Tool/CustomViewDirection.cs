/*
 * View directions around a cube: six faces numbered 1 to 6, twelve edges 10 to 21, eight corners
 * 30 to 37. The numeric gaps mean the group follows from the range a value falls in.
 */
namespace Custom.Tool
{
    public enum CustomViewDirection
    {
        /// <summary>
        /// None is zero, so an unset field reads as None.
        /// </summary>
        None = 0,
        Top = 1,
        Bot = 2,
        Front = 3,
        Back = 4,
        Right = 5,
        Left = 6,

        // Edges
        FrontTop = 10,
        FrontBot = 11,
        BackTop = 12,
        BackBot = 13,
        RightTop = 14,
        RightBot = 15,
        LeftTop = 16,
        LeftBot = 17,
        FrontRight = 18,
        FrontLeft = 19,
        BackRight = 20,
        BackLeft = 21,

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
