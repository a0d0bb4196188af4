// Stand-in for Shapes.PolylineJoins (Shapes asset): how polyline segments join.
namespace Shapes
{
    public enum PolylineJoins { Simple = 0, Miter = 1, Round = 2, Bevel = 3 }
}
