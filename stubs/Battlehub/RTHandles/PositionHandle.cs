// Stand-in for Battlehub.RTHandles.PositionHandle (Battlehub Runtime Handles): see BaseHandle.
namespace Battlehub.RTHandles
{
    public class PositionHandle : BaseHandle
    {
    }
}
