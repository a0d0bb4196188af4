// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): an animator's state graph asset, inert.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }
}
