// Stand-in for PaintIn3D.IPaintHandler (Paint in 3D): a component told each time a paintable texture is painted. Beside P3dSlot because the package's types here use it.
namespace PaintIn3D
{
	public interface IPaintHandler
	{
		void HandlePaint(P3dPaintableTexture paintableTexture, bool preview);
	}
}
