// Stand-in for BestHTTP.HTTPMethods (Best HTTP): the request verbs.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Merge,
        Options,
        Connect
    }
}
