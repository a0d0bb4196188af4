// Stand-in for Shapes.ShapesBlendMode (Shapes asset): how drawn shapes blend.
namespace Shapes
{
    public enum ShapesBlendMode { Opaque = 0, Transparent = 1, Additive = 2, Multiplicative = 3, Screen = 4 }
}
