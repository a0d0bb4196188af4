// Stand-in for UnityEngine.ForceMode (Unity engine): how a force is applied.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
}
