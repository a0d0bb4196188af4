// Stand-in for Battlehub.RTCommon.IOC (Battlehub Runtime Editor): the global service registry.
namespace Battlehub.RTCommon
{
    public static class IOC
    {
        static readonly IOCContainer s_Container = new IOCContainer();

        public static void Register<T>(T instance) => s_Container.Register(instance);
        public static void Unregister<T>(T instance) => s_Container.Unregister(instance);
        public static void RegisterFallback<T>(T instance) => s_Container.RegisterFallback(instance);
        public static void UnregisterFallback<T>(T instance) => s_Container.UnregisterFallback(instance);
        public static T Resolve<T>() => s_Container.Resolve<T>();
        public static void ClearAll() => s_Container.Clear();
    }
}
