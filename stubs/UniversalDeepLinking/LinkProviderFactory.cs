// Stand-in for ImaginationOverflow.UniversalDeepLinking.LinkProviderFactory (Universal Deep Linking package): keeps the path it is given.
namespace ImaginationOverflow.UniversalDeepLinking
{
    public static class LinkProviderFactory
    {
        public static string DeferredExePath { get; set; }
    }
}
