/*
 * Slide direction, horizontal or vertical. Horizontal is the zero default.
 */
namespace CyneRa.Legacy
{
    public enum EnuSlideType
    {
        Horizontal,
        Vertical
    }
}
