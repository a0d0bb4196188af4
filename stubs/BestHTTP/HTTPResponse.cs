// Stand-in for BestHTTP.HTTPResponse (Best HTTP): a server's answer; none comes here, as no server is called.
namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string DataAsText { get; internal set; } = "";
    }
}
