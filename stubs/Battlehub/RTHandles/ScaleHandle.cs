// Stand-in for Battlehub.RTHandles.ScaleHandle (Battlehub Runtime Handles): see BaseHandle.
namespace Battlehub.RTHandles
{
    public class ScaleHandle : BaseHandle
    {
    }
}
