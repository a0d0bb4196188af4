// Stand-in for ImaginationOverflow.UniversalDeepLinking.LinkActivation (Universal Deep Linking package): the activated link.
namespace ImaginationOverflow.UniversalDeepLinking
{
    public class LinkActivation
    {
        public LinkActivation(string uri) { Uri = uri; }

        public string Uri { get; }
    }
}
