// Stand-in for Linefy.WidthMode (Linefy asset).
namespace Linefy
{
    public enum WidthMode
    {
        WorldspaceXY = 0,
        PixelsBillboard = 1,
        WorldspaceBillboard = 2,
        PercentOfScreenHeight = 3
    }
}
