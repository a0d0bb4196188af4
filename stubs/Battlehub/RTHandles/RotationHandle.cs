// Stand-in for Battlehub.RTHandles.RotationHandle (Battlehub Runtime Handles): see BaseHandle.
namespace Battlehub.RTHandles
{
    public class RotationHandle : BaseHandle
    {
    }
}
