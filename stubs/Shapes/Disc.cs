// Stand-in for Shapes.Disc (Shapes asset): a disc or ring shape; keeps its radius and thickness, nothing is drawn.
namespace Shapes
{
    public class Disc : ShapeRenderer
    {
        public float Radius { get; set; } = 1f;
        public float Thickness { get; set; } = 0.5f;
    }
}
