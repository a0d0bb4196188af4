// Stand-in for Shapes.ThicknessSpace (Shapes asset): the unit of a shape's thickness.
namespace Shapes
{
    public enum ThicknessSpace { Meters = 0, Pixels = 1, Noots = 2 }
}
