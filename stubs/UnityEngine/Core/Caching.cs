// Stand-in for UnityEngine.Caching (Unity engine): the asset bundle cache; nothing is cached, so clearing succeeds.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool ClearCache() => true;
    }
}
