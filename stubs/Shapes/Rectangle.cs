// Stand-in for Shapes.Rectangle (Shapes asset): a rectangle component's size, type and border; nothing is drawn.
namespace Shapes
{
    public class Rectangle : ShapeRenderer
    {
        public enum RectangleType
        {
            HardSolid = 0,
            RoundedSolid = 1,
            HardHollow = 2,
            RoundedHollow = 3,
            HardBorder = 4,
            RoundedBorder = 5
        }

        public RectangleType Type { get; set; } = RectangleType.HardSolid;
        public float Width { get; set; } = 1f;
        public float Height { get; set; } = 1f;
        public float Thickness { get; set; } = 0.1f;
        public float CornerRadius { get; set; }
    }
}
