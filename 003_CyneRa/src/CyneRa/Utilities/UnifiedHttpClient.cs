/*
 * Sends the app's HTTP traffic through one of three senders and handles proxy setup, retries and a
 * one-time failure report. Init builds a shared HttpClient, using a proxy read from a
 * Webpipeconfig.txt file or else the system proxy, then sends one HEAD request to the service URL.
 * If that test succeeds, SendHttpRequest keeps using HttpClient; otherwise it uses the native web
 * pipe when SocialManager.usingNativeRequest is set, and HttpClient when it is not. Failed
 * HttpClient attempts are retried up to a limit. A final failure during the test, or a failed
 * system-proxy lookup, sets a static flag that SendLogFile reads before emailing the output log
 * once. UnityWebRequestFallback and WindowsWebPipeClient convert an HttpRequestMessage to their
 * own request types, wrap a successful body in a 200 response, and return null on error.
 */
using CyneRa.Legacy;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace CyneRa.Utilities
{
    public class UnifiedHttpClient
    {
        /// <summary>
        /// Set only by TestUnifiedHttpClient, and only to true when the HEAD test gets a 2xx
        /// response. It starts false, so until the test finishes SendHttpRequest picks its route by
        /// SocialManager.usingNativeRequest.
        /// </summary>
        public static bool useUnifiedHttpClient = false;
        /// <summary>
        /// Set by a failed system-proxy lookup, or by the last failed attempt of a request sent
        /// with sendExceptionReport on. SendLogFile sends the log only while it is true.
        /// </summary>
        static bool doSendExceptionReport = false;
        static bool doUseSystemProxy = false;
        static bool isUserOfflineAtTest = false;
        static string baseExceptionMessage = string.Empty;
        /// <summary>
        /// Used both as the report's email subject and as the PlayerPrefs key that marks the report
        /// as already sent.
        /// </summary>
        public const string failedReportSubject = "HttpClientTestFailed_v4";
        public const string systemProxyReportSubject = "HttpClientUseSystemProxy_v1";

        /// <summary>
        /// Shared by every HttpClient path and null until Init runs, so nothing may be sent through
        /// it before then.
        /// </summary>
        private static HttpClient client;

        public static void Init()
        {
            // The client must exist before the test below, which sends through it. Building it
            // also needs SocialManager.Instance for the service URL.
            client = InitWindowsHttpClient();

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Started without awaiting, so Init returns before the HEAD test ends and
            // useUnifiedHttpClient can change afterwards.
            TestUnifiedHttpClient(SocialManager.Instance.m_sServiceUrl);
        }

        /// <summary>
        /// Returns true if the OS reports a network and at least one interface passes every test.
        /// The interface must be up and be neither loopback nor tunnel. Its Speed, in bits per
        /// second, must be at least minimumSpeed, and "virtual" must not appear in its name or
        /// description, ignoring case. An excluded adapter description also fails. The default 0
        /// accepts any speed.
        /// </summary>
        public static bool IsNetworkAvailableStandalone(long minimumSpeed = 0)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.OperationalStatus == OperationalStatus.Up && netInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback && netInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    netInterface.Speed >= minimumSpeed && netInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                    netInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 && !netInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when message is null, when reading or parsing the body throws, or when the
        /// parsed result is not a Dictionary&lt;string, object&gt;, because the as cast then yields
        /// null.
        /// </summary>
        public static async Task<Dictionary<string, object>> ParseHttpResponseBodyToDictionary(HttpResponseMessage message)
        {
            if (message == null)
                return null;

            Dictionary<string, object> parsedBody = new Dictionary<string, object>();

            try
            {
                parsedBody = JsonReader.Deserialize(await message.Content.ReadAsStringAsync()) as Dictionary<string, object>;
            }
            catch (Exception)
            {
                parsedBody = null;
            }

            return parsedBody;
        }

        /// <summary>
        /// Downloads requestUri into filePath, replacing any existing file, and reports through
        /// string flags. On success, isDone and status are both "true". After the last failed try,
        /// isDone is "true", status stays "false" and exp holds the base exception message. With
        /// retryLimit 3, failures on tries 1 and 2 loop again and a failure on try 3 ends the loop.
        /// Only HttpRequestException is caught, so other exceptions reach the caller.
        /// </summary>
        public static async Task<Dictionary<string, string>> DownloadToFileAsync(string requestUri, string filePath, bool sendExceptionReport = false, int retryLimit = 3)
        {
            if (requestUri == null)
                throw new ArgumentNullException("requesturi");

            if (filePath == null)
                throw new ArgumentNullException("filename");

            Dictionary<string, string> downloadResult = new Dictionary<string, string>();
            downloadResult.Add("isDone", "false");
            downloadResult.Add("status", "false");

            int tries = 0;
            bool stopRetry = false;
            while (true)
            {
                try
                {
                    tries++;
                    stopRetry = (tries >= retryLimit);
                    // Uses the shared client, so Init must have run. The URL goes through
                    // LocalServer.Redirect, as in SendHttpRequest.
                    Stream contentStream = await client.GetStreamAsync(LocalServer.Redirect(requestUri));
                    using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // The copy runs synchronously, and the using block closes the file before
                        // the flags are set.
                        contentStream.CopyTo(fileStream);
                    }
                    downloadResult["isDone"] = "true";
                    downloadResult["status"] = "true";
                }
                catch (HttpRequestException e)
                {
                    Dictionary<string, bool> expStatus = HandleHttpRequestException(e, stopRetry);
                    if (expStatus["retry"])
                        continue;
                    // Getting here means no retry, and HandleHttpRequestException then always
                    // returns report true, so the flag is set to true.
                    if (sendExceptionReport)
                        doSendExceptionReport = expStatus["report"];
                    downloadResult.Add("exp", e.GetBaseException().Message);
                    downloadResult["isDone"] = "true";
                }
                break;
            }

            return downloadResult;
        }

        /// <summary>
        /// Rewrites the URI through LocalServer.Redirect, then chooses a sender. It uses HttpClient
        /// when the startup test passed, otherwise the native web pipe when usingNativeRequest is
        /// set, and HttpClient in the remaining case. requestTimeout (in seconds) and retryLimit
        /// apply only to the HttpClient paths; the web pipe gets a fixed 20-second wait and no
        /// retries. A null result means the request failed.
        /// </summary>
        public static async Task<HttpResponseMessage> SendHttpRequest(HttpRequestMessage message, int requestTimeout = 100, int retryLimit = 3)
        {
            // Every server is reached on this machine (LocalServer's setting).
            message.RequestUri = new Uri(LocalServer.Redirect(message.RequestUri.ToString()));
            if (useUnifiedHttpClient)
            {
                return await GetHttpRequestMessageResponse(message, requestTimeout, retryLimit, false);
            }
            else
            {
                if (SocialManager.usingNativeRequest)
                {
                    return await WindowsWebPipeClient.GetHttpRequestMessageResponse(message, 20);
                }
                else
                {
                    return await GetHttpRequestMessageResponse(message, requestTimeout, retryLimit, false);
                }
            }
        }

        /// <summary>
        /// Returns the first 2xx response, or null once retryLimit tries have failed.
        /// EnsureSuccessStatusCode turns a non-2xx status into HttpRequestException, so bad
        /// statuses are retried like network errors. With retryLimit 1, as in the startup test, the
        /// first failure ends the loop.
        /// </summary>
        private static async Task<HttpResponseMessage> GetHttpRequestMessageResponse(HttpRequestMessage message, int requestTimeout, int retryLimit = 3, bool sendExceptionReport = false)
        {
            int tries = 0;
            bool stopRetry = false;
            // Stored under "RequestTimeout" as a TimeSpan in seconds; for example, the default 100
            // becomes 00:01:40.
            message.Properties["RequestTimeout"] = TimeSpan.FromSeconds(requestTimeout);
            while (true)
            {
                try
                {
                    tries++;
                    stopRetry = (tries >= retryLimit);
                    // A request message can be sent only once, so a retry sends a copy of it (same
                    // content, headers and timeout).
                    if (tries > 1)
                        message = CopyOf(message);
                    HttpResponseMessage response = await client.SendAsync(message);
                    response.EnsureSuccessStatusCode();
                    return response;
                }
                catch (HttpRequestException e)
                {
                    Dictionary<string, bool> expStatus = HandleHttpRequestException(e, stopRetry);
                    if (expStatus["retry"])
                    {
                        Debug.Log("UNIFIED_HTTP - Retry request to: " + message.RequestUri.OriginalString + " number " + tries);
                        // Content can be null, for example on a GET or the HEAD test request.
                        Debug.Log("UNIFIED_HTTP - Request content: " + message.Content?.ReadAsStringAsync());
                        continue;
                    }
                    if (sendExceptionReport)
                        doSendExceptionReport = expStatus["report"];
                    break;
                }
            }
            return null;
        }

        private static HttpRequestMessage CopyOf(HttpRequestMessage message)
        {
            // The copy shares the same Content instance rather than duplicating the body. Headers
            // are added without validation, so values held by the original are not rejected on
            // re-adding.
            HttpRequestMessage copy = new HttpRequestMessage(message.Method, message.RequestUri) { Content = message.Content, Version = message.Version };
            foreach (var header in message.Headers)
                copy.Headers.TryAddWithoutValidation(header.Key, header.Value);
            // Options is cast to IDictionary so each entry is set by key, which overwrites instead
            // of throwing on a repeated key.
            foreach (var option in message.Options)
                ((IDictionary<string, object>)copy.Options)[option.Key] = option.Value;
            return copy;
        }

        /// <summary>
        /// Decides the next step from stopRetry alone. Retry is its negation and report is the
        /// negation of retry, so the result is either retry-without-report or report-without-retry.
        /// The base message and the full exception are logged on every call.
        /// </summary>
        private static Dictionary<string, bool> HandleHttpRequestException(HttpRequestException exp, bool stopRetry)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            result.Add("retry", false);
            result.Add("report", false);

            result["retry"] = stopRetry ? false : true;

            Debug.Log("UNIFIED_HTTP - " + exp.GetBaseException().Message);
            Debug.LogException(exp);

            result["report"] = result["retry"] ? false : true;

            return result;
        }

        /// <summary>
        /// Sends one HEAD request to hostName with a single try and sendExceptionReport on, so a
        /// failure sets doSendExceptionReport at once. When no usable interface is found, the test
        /// is skipped and isUserOfflineAtTest is set.
        /// </summary>
        private static async Task TestUnifiedHttpClient(string hostName)
        {
            if (!IsNetworkAvailableStandalone())
            {
                Debug.Log("UNIFIED_HTTP - Network unavailable, user is offline.");
                isUserOfflineAtTest = true;
                return;
            }

            Debug.Log("UNIFIED_HTTP - HttpClient Test Started...");
            HttpRequestMessage requestMessage = new HttpRequestMessage();
            requestMessage.Method = HttpMethod.Head;
            requestMessage.RequestUri = new Uri(hostName);
            Debug.Log("UNIFIED_HTTP - Sending request to " + hostName);
            HttpResponseMessage response = await GetHttpRequestMessageResponse(requestMessage, 100, 1, true);
            if (response != null)
            {
                // Any non-null response has already passed EnsureSuccessStatusCode, so this sets
                // true; a null response leaves the flag false.
                useUnifiedHttpClient = response.IsSuccessStatusCode;
            }
            Debug.Log("UNIFIED_HTTP - Successfully Test Finished with Status: " + useUnifiedHttpClient.ToString().ToUpper());
            Debug.Log("UNIFIED_HTTP - Application is using Native Request: " + SocialManager.usingNativeRequest.ToString().ToUpper());
        }

        /// <summary>
        /// Builds the shared client. A proxy from the Webpipeconfig.txt file takes precedence over
        /// the system proxy; with neither, UseProxy stays false and requests go direct.
        /// </summary>
        private static HttpClient InitWindowsHttpClient()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.UseProxy = false;
            WebProxy proxy = null;

            string webpipeconfigPath = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "Webpipeconfig.txt";
            // A file two folders above Application.dataPath replaces the one in StreamingAssets
            // when it exists.
            string alternateWebpipeconfigPath = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "Webpipeconfig.txt";
            if (File.Exists(alternateWebpipeconfigPath))
                webpipeconfigPath = alternateWebpipeconfigPath;

            if (!string.IsNullOrEmpty(webpipeconfigPath))
            {
                proxy = ParseCustomProxyConfig(webpipeconfigPath);
            }

            if (proxy == null)
            {
                // Looked up for the service URL only; the resulting WebProxy then serves every
                // destination.
                proxy = GrabSystemProxyConfig(SocialManager.Instance.m_sServiceUrl);
            }

            if (proxy != null)
            {
                try
                {
                    handler.Proxy = proxy;
                    handler.UseProxy = true;
                }
                catch (Exception e)
                {
                    Debug.Log("UNIFIED_HTTP - exception setting proxy:");
                    Debug.LogException(e);
                }
            }

            // The client's own timeout is turned off so it cannot cut a request short. The
            // TimeoutHandler wrapper, with a 100-second default, sits between the client and the
            // proxy-aware handler.
            HttpClient client = new HttpClient(new TimeoutHandler { DefaultTimeout = TimeSpan.FromSeconds(100), InnerHandler = handler });
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            return client;
        }

        /// <summary>
        /// Lines beginning with // are skipped. The first remaining line is [user@]host[:port], and
        /// the last later line is taken as the password, since each one overwrites the one before.
        /// Returns null when the file is missing, unreadable, empty or gives no host.
        /// </summary>
        private static WebProxy ParseCustomProxyConfig(string configPath)
        {
            WebProxy proxy = null;
            if (File.Exists(configPath))
            {
                string configText = null;
                try
                {
                    configText = File.ReadAllText(configPath);
                }
                catch (Exception e)
                {
                    Debug.Log("UNIFIED_HTTP - Unable to parse custom proxy config from: " + configPath);
                    Debug.LogException(e);
                }

                if (!string.IsNullOrEmpty(configText))
                {
                    // Splits only on the platform's newline sequence and drops empty lines.
                    string[] configLines = configText.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    int i = 0;
                    string proxyUrlFull = "";
                    string privateProxyUrl = null;
                    string privateProxyPort = null;
                    string username = null;
                    string password = null;
                    foreach (var line in configLines)
                    {
                        if (line.StartsWith("//"))
                            continue;
                        if (i == 0)
                            proxyUrlFull = line;
                        else
                            password = line;
                        i++;
                    }

                    string[] proxyCredentials = proxyUrlFull.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
                    if (proxyCredentials.Length > 2)
                    {
                        username = proxyCredentials[0] + "@" + proxyCredentials[1];
                        privateProxyUrl = proxyCredentials[2];
                    }
                    else if (proxyCredentials.Length > 1)
                    {
                        username = proxyCredentials[0];
                        privateProxyUrl = proxyCredentials[1];
                    }
                    else if (proxyCredentials.Length > 0)
                    {
                        privateProxyUrl = proxyCredentials[0];
                    }

                    if (!string.IsNullOrEmpty(privateProxyUrl))
                    {
                        Uri proxyUri = null;
                        string[] hostPort = privateProxyUrl.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                        if (hostPort.Length > 1)
                        {
                            privateProxyPort = hostPort[hostPort.Length - 1];
                            privateProxyUrl = string.Join(":", hostPort, 0, hostPort.Length - 1);
                        }
                        string proxyRawUrl = privateProxyUrl + ':' + privateProxyPort;
                        if (proxyRawUrl.StartsWith("http:") || proxyRawUrl.StartsWith("https:"))
                        {
                            proxyUri = new Uri(proxyRawUrl);
                        }
                        else
                        {
                            proxyUri = new Uri("http://" + proxyRawUrl);
                        }
                        proxy = new WebProxy(proxyUri);
                        Debug.Log("UNIFIED_HTTP - HttpClient uses Custom Proxy parsed from text file");

                        // Explicit credentials need both a user name from the @ form and a
                        // password line; otherwise the current user's default network credentials
                        // are used.
                        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                        {
                            proxy.Credentials = new NetworkCredential(username, password);
                            Debug.Log("UNIFIED_HTTP - HttpClient successfully Parse Proxy Credentials from text file");
                        }
                        else
                        {
                            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                            Debug.Log("UNIFIED_HTTP - HttpClient successfully get Default Network Credentials");
                        }
                    }
                }
            }
            return proxy;
        }

        /// <summary>
        /// Asks the system proxy settings which proxy serves destination. IWebProxy.GetProxy
        /// returns the destination itself when no proxy applies, so an equal URI means no proxy and
        /// null is returned. A failed lookup sets the exception-report flag.
        /// </summary>
        private static WebProxy GrabSystemProxyConfig(string destination)
        {
            WebProxy proxy = null;
            Uri serviceUri = new Uri(destination);
            try
            {
                IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
                Uri systemProxyUri = systemProxy.GetProxy(serviceUri);
                if (systemProxyUri != serviceUri)
                {
                    proxy = new WebProxy(systemProxyUri);
                    proxy.Credentials = systemProxy.Credentials;
                    Debug.Log("UNIFIED_HTTP - HttpClient is using System Web Proxy: " + proxy.Address);
                    doUseSystemProxy = true;
                }
            }
            catch (Exception e)
            {
                Debug.Log("UNIFIED_HTTP - Unable to get system proxy config");
                Debug.LogException(e);
                doSendExceptionReport = true;
                proxy = null;
            }

            return proxy;
        }

        /// <summary>
        /// Emails the output log at most once. It sends only while online, after
        /// doSendExceptionReport is set, and if the failedReportSubject PlayerPrefs entry is not 1.
        /// Setting and saving that entry keeps later runs from sending again.
        /// </summary>
        public static void SendLogFile()
        {
            if (SocialManager.Instance.m_bIsConnectedToInternet && doSendExceptionReport)
            {
                string logFile = SocialManager.Instance.GetOutputLogData();
                if (!string.IsNullOrEmpty(logFile))
                {
                    // Device and OS details from SystemInfo go into the report along with the log.
                    string deviceInfo = "Device type: " + SystemInfo.deviceType + " / name: " + SystemInfo.deviceName + " / model: " + SystemInfo.deviceModel + " / operating system: " + SystemInfo.operatingSystem + " / Application.platform: " + Application.platform;
                    if (doSendExceptionReport && PlayerPrefs.GetInt(failedReportSubject) != 1)
                    {
                        SocialManager.Instance.EmailUserQuestion(failedReportSubject, deviceInfo, logFile, false, null, baseExceptionMessage, false);
                        PlayerPrefs.SetInt(failedReportSubject, 1);
                        PlayerPrefs.Save();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends an HttpRequestMessage through UnityWebRequest. GET maps to Get, PUT sends the body
    /// bytes, and every other method is sent as a POST whose form fields come from the URL-encoded
    /// body. Content headers are merged with request headers, and each header's values are joined
    /// with commas. timeout is in seconds, as UnityWebRequest.timeout expects.
    /// </summary>
    public class UnityWebRequestFallback
    {
        public static async Task<HttpResponseMessage> GetHttpRequestMessageResponse(HttpRequestMessage message, int timeout = 20)
        {
            UnityWebRequest request = null;
            string method = message.Method.ToString().ToUpper();
            var headers = message.Headers.ToList();
            switch (method)
            {
                case "GET":
                    request = UnityWebRequest.Get(message.RequestUri);
                    break;
                case "PUT":
                    byte[] data = null;
                    if (message.Content != null)
                    {
                        headers = headers.Concat(message.Content.Headers.ToList()).ToList();
                        data = await message.Content.ReadAsByteArrayAsync();
                    }
                    request = UnityWebRequest.Put(message.RequestUri.ToString(), data);
                    break;
                default:
                    WWWForm form = new WWWForm();
                    if (message.Content != null)
                    {
                        headers = headers.Concat(message.Content.Headers.ToList()).ToList();
                        // Each field is "name=value", split at its first "="; a field without "=" gets
                        // an empty value, and names and values are URL decoded, as the form encodes them.
                        string[] fieldsValue = (await message.Content.ReadAsStringAsync()).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).ToList().ToArray();
                        foreach (string fieldValue in fieldsValue)
                        {
                            string[] splitFieldValue = fieldValue.Split(new[] { '=' }, 2);
                            form.AddField(WebUtility.UrlDecode(splitFieldValue[0]), splitFieldValue.Length > 1 ? WebUtility.UrlDecode(splitFieldValue[1]) : "");
                        }
                    }
                    request = UnityWebRequest.Post(message.RequestUri, form);
                    break;
            }

            foreach (var header in headers)
            {
                request.SetRequestHeader(header.Key, string.Join(",", header.Value));
            }

            request.timeout = timeout;

            return await GetUnityRequestMessageResponse(request);
        }

        /// <summary>
        /// Awaited through ExtensionMethods.GetAwaiter. A non-success result logs the error and
        /// returns null. Success becomes a 200 OK that holds only the downloaded bytes, without the
        /// real status code or response headers.
        /// </summary>
        private static async Task<HttpResponseMessage> GetUnityRequestMessageResponse(UnityWebRequest request)
        {
            await request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(request.error);

                return null;
            }
            else
            {
                HttpContent content = new ByteArrayContent(request.downloadHandler.data);
                HttpResponseMessage message = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = content
                };

                return message;
            }
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Makes AsyncOperation awaitable: the completed callback finishes a TaskCompletionSource,
        /// and that Task's awaiter resumes the caller. The awaited value is discarded.
        /// </summary>
        public static System.Runtime.CompilerServices.TaskAwaiter GetAwaiter(this AsyncOperation asyncOp)
        {
            var tcs = new TaskCompletionSource<object>();
            asyncOp.completed += obj => { tcs.SetResult(null); };
            return ((Task)tcs.Task).GetAwaiter();
        }
    }

    /// <summary>
    /// Hands the request to SocialManager.Instance.webPipe and polls the resulting NativeWebRequest
    /// off the calling thread. The result is a 200 response with the raw bytes, or null on timeout
    /// or error.
    /// </summary>
    class WindowsWebPipeClient
    {
        public static async Task<HttpResponseMessage> GetHttpRequestMessageResponse(HttpRequestMessage message, int timeout = 20)
        {
            string sUrl = message.RequestUri.ToString();
            string method = message.Method.ToString();
            var requestHeaders = message.Headers.ToList();
            byte[] requestBody = null;

            if (message.Content != null)
            {
                requestBody = await message.Content.ReadAsByteArrayAsync();
                requestHeaders = requestHeaders.Concat(message.Content.Headers.ToList()).ToList();
            }

            Dictionary<string, string> hds = HeaderListToDictionary(requestHeaders);
            NativeWebRequest request = SocialManager.Instance.webPipe.SendHttpWebRequest(sUrl, hds, requestBody, timeout, method);

            // The wait lasts the request's timeout; after that the caller gets null while the
            // native request may still be running.
            DateTime timeOut = DateTime.Now.AddSeconds(timeout);
            return await Task.Run(() => GetWebPipeRequestMessageResponse(request, timeOut));
        }

        private static HttpResponseMessage GetWebPipeRequestMessageResponse(NativeWebRequest request, DateTime timeOut)
        {
            bool timedOut = false;
            // Checks every 20 ms; with the default 20-second timeout that is at most about 1000
            // checks before giving up.
            while (request != null && !request.isDone)
            {
                if (DateTime.Now >= timeOut)
                {
                    timedOut = true;
                    break;
                }
                else System.Threading.Thread.Sleep(20);
            }

            if (timedOut)
                return null;

            if (request.isDone)
            {
                // Any non-empty error string counts as failure, whatever bytes were received.
                if (!string.IsNullOrEmpty(request.error))
                {
                    return null;
                }
                else
                {
                    HttpContent content = new ByteArrayContent(request.bytes);
                    HttpResponseMessage message = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = content
                    };

                    return message;
                }
            }

            return null;
        }

        /// <summary>
        /// Joins each header's values with commas into one string; for example, Accept values
        /// text/html and application/json become "text/html,application/json". A null list gives an
        /// empty dictionary.
        /// </summary>
        private static Dictionary<string, string> HeaderListToDictionary(List<KeyValuePair<string, IEnumerable<string>>> headers)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    result.Add(header.Key, string.Join(",", header.Value));
                }
            }

            return result;
        }
    }
}
