// Part of the stand-in for Unity's web requests (UnityEngine.Networking, WWW): the transport under WWW and UnityWebRequest.
// A real HTTP client (System.Net.Http) for addresses on this machine (loopback) and file:// reads; any other host answers
// as an offline machine does ("Cannot resolve destination host"), so no outside server is ever called. It takes the machine's
// proxy (HttpClient.DefaultProxy: http_proxy, https_proxy and no_proxy here) as Unity's web requests do; one not on this
// machine can't be resolved, and one that can't be reached answers a proxy error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal static class WebTransport
    {
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly ConcurrentDictionary<Uri, HttpClient> s_ProxyClients = new ConcurrentDictionary<Uri, HttpClient>();

        internal sealed class Reply
        {
            public long status;
            public byte[] bytes;
            public string error;
            public bool connectionError;
            public Dictionary<string, string> headers = new Dictionary<string, string>();
        }

        /// <summary>Whether the address is on this machine (loopback or a file).</summary>
        internal static bool IsLocal(Uri uri)
        {
            if (uri.IsFile) return true;
            if (uri.IsLoopback) return true;
            return IPAddress.TryParse(uri.Host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip);
        }

        /// <summary>The requests sent whose reply the caller has not yet taken (EngineLoop.Frame keeps pace with them).</summary>
        internal static int InFlight;

        /// <summary>Sends the request on a worker; the task ends with the reply (never throws). The caller counts it down from InFlight once it holds the reply.</summary>
        internal static Task<Reply> Send(string method, string url, Dictionary<string, string> headers, byte[] body, int timeoutSeconds, CancellationToken cancel)
        {
            Interlocked.Increment(ref InFlight);
            return Task.Run(async () =>
            {
                var reply = new Reply();
                Uri proxy = null;
                try
                {
                    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { reply.error = "Malformed URL"; reply.connectionError = true; return reply; }
                    if (uri.IsFile)
                    {
                        if (File.Exists(uri.LocalPath)) { reply.bytes = File.ReadAllBytes(uri.LocalPath); reply.status = 200; }
                        else { reply.error = "Cannot connect to destination host"; reply.connectionError = true; }
                        return reply;
                    }
                    if (!IsLocal(uri)) { reply.error = "Cannot resolve destination host"; reply.connectionError = true; return reply; }
                    proxy = HttpClient.DefaultProxy.IsBypassed(uri) ? null : HttpClient.DefaultProxy.GetProxy(uri);
                    if (proxy != null && !IsLocal(proxy)) { reply.error = "Cannot resolve proxy"; reply.connectionError = true; return reply; }
                    var client = proxy == null ? s_Client : s_ProxyClients.GetOrAdd(proxy, address => new HttpClient(new HttpClientHandler { Proxy = new WebProxy(address), AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan });

                    var message = new HttpRequestMessage(new HttpMethod(method), uri);
                    if (body != null && method != "GET" && method != "HEAD") message.Content = new ByteArrayContent(body);
                    if (headers != null)
                        foreach (var h in headers)
                            if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);

                    using var timeout = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource();
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, cancel);
                    using var response = await client.SendAsync(message, linked.Token);
                    reply.status = (long)response.StatusCode;
                    foreach (var h in response.Headers) reply.headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    foreach (var h in response.Content.Headers) reply.headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    reply.bytes = await response.Content.ReadAsByteArrayAsync(linked.Token);
                    if (!response.IsSuccessStatusCode) reply.error = "HTTP/1.1 " + reply.status + " " + response.ReasonPhrase;
                }
                catch (OperationCanceledException) when (cancel.IsCancellationRequested)
                {
                    reply.error = "Request aborted"; reply.connectionError = true;
                }
                catch (OperationCanceledException)
                {
                    reply.error = "Request timeout"; reply.connectionError = true;
                }
                catch (Exception e)
                {
                    // Through a proxy every connection is made to the proxy, so one that can't be made is the proxy's.
                    bool proxyFailed = proxy != null && e is HttpRequestException { HttpRequestError: HttpRequestError.NameResolutionError or HttpRequestError.ConnectionError or HttpRequestError.ProxyTunnelError };
                    reply.error = proxyFailed ? "Cannot connect to proxy" : "Cannot connect to destination host"; reply.connectionError = true;
                    if (e.InnerException != null) reply.error += " (" + e.GetBaseException().Message + ")";
                }
                return reply;
            });
        }
    }
}
