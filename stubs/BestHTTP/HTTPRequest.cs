// Stand-in for BestHTTP.HTTPRequest (Best HTTP): no server is called; Send ends at once as a request that could not connect (no Response, an Exception).
using System;
using System.Collections;

namespace BestHTTP
{
    public class HTTPRequest : IEnumerator
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public HTTPResponse Response { get; private set; }
        public HTTPResponse ProxyResponse { get; private set; }
        public Exception Exception { get; private set; }

        bool _sent;

        public HTTPRequest(Uri uri, HTTPMethods methodType)
        {
            Uri = uri;
            MethodType = methodType;
        }

        public HTTPRequest Send()
        {
            _sent = true;
            Exception = new Exception("No connection: servers are not called (offline).");
            return this;
        }

        // Yielded by coroutines until the request has finished: it finishes as soon as it is sent.
        public object Current { get { return null; } }
        public bool MoveNext() { return !_sent; }
        public void Reset() { }
    }
}
