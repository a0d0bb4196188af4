// Stand-in for Shapes.PolylineGeometry (Shapes asset): how a polyline faces the camera.
namespace Shapes
{
    public enum PolylineGeometry { Flat2D = 0, Billboard = 1 }
}
