// Stand-in for ImaginationOverflow.UniversalDeepLinking.DeepLinkManager (Universal Deep Linking package): no links come
// from the system here; a link triggered by hand is raised to the listeners at once.
namespace ImaginationOverflow.UniversalDeepLinking
{
    public class DeepLinkManager
    {
        public static DeepLinkManager Instance { get; } = new DeepLinkManager();

        public event LinkActivationHandler LinkActivated;

        public void ManuallyTriggerDeepLink(string uri)
        {
            LinkActivated?.Invoke(new LinkActivation(uri));
        }
    }
}
