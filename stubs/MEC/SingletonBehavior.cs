// Stand-in for MEC.SingletonBehavior (More Effective Coroutines, asset store): what RunCoroutineSingleton does when one is already running.
namespace MEC
{
    public enum SingletonBehavior
    {
        /// <summary>The new coroutine is dropped; the running one's handle is returned.</summary>
        Abort,
        /// <summary>The running one is killed and the new one runs.</summary>
        Overwrite,
        /// <summary>The new one starts once the running one has finished.</summary>
        Wait
    }
}
