/*
 * Winding order: None is 0, clockwise 1 and counterclockwise 2.
 */
namespace MCut_Dotnet
{
    public enum WindOrderType
    {
        None = 0,
        CW = 1,
        CCW = 2
    };

}
