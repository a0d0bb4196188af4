// Stand-in for ImaginationOverflow.UniversalDeepLinking.LinkActivationHandler (Universal Deep Linking package).
namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void LinkActivationHandler(LinkActivation s);
}
