/*
 * Shared helpers for the OAuth2 sign-in classes. They fetch a service's settings from the
 * application server, run a one-shot loopback HTTP listener, make random state strings, validate
 * redirect replies, pull out the access token, show localized error popups, make server calls that
 * link or unlink a service, and map service names. Several helpers report failure by showing a
 * popup and returning null, so callers simply stop on null. A loopback sign-in calls
 * StartHttpListener, which picks a port through GetRandomUnusedPort, then waits for one request
 * and finishes with StopHttpListener.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System;
using SmartLocalization;
using CyneRa.Utilities;
using CyneRa.Legacy;
using System.Collections.Generic;

namespace CyneRa.OAuth2
{
    public static class OAuth2Utils
    {
        public const string loopBackMethod = "loopback";
        public const string customURIMethod = "custom";

        //OAuth Token Services
        public const string notAnOAuthService = "none";
        /// <summary>
        /// Built on the first StopHttpListener call and reused after that.
        /// </summary>
        static string loginSuccessURI = string.Empty;
        const string loginSuccessEndpoint = "oauth_success.php";
        /// <summary>
        /// Posts the method and oauth_service form fields to the service URL. It returns the whole
        /// reply so callers can read the endpoint fields from it. It returns null if no response
        /// arrives or "result" is missing or not 1.
        /// </summary>
        public async static Task<Dictionary<string, object>> GetAuthorizationEndpoint(string oAuthService)
        {
            //GetOAuth2AuthorizationEndpoint + action param from socialManager 
            FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("method", "GetOAuth2AuthorizationEndpoint"),
                new KeyValuePair<string, string>("oauth_service", oAuthService)});
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post
            };
            request.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            request.RequestUri = new Uri(SocialManager.Instance.m_sServiceUrl);
            request.Content = content;
            HttpResponseMessage response = await UnifiedHttpClient.SendHttpRequest(request, 100, 3);
            if (response != null)
            {
                Dictionary<string, object> replyData = await UnifiedHttpClient.ParseHttpResponseBodyToDictionary(response);
                if (replyData.ContainsKey("result") && (int)replyData["result"] == 1)
                {
                    return replyData;
                }
                DebugLogUtils.LogErrorRelease("Got error response from server side: " + replyData);
            }
            return null;
        }

        /// <summary>
        /// HttpListener prefixes must end in '/', hence the trailing slash. With the default zeros
        /// for maxPort and minPort, the system picks the port.
        /// </summary>
        public static string StartHttpListener(HttpListener http, int maxPort = 0, int minPort = 0)
        {
            string redirectURI = string.Format("http://{0}:{1}/", IPAddress.Loopback, GetRandomUnusedPort(maxPort, minPort));
            http.Prefixes.Add(redirectURI);
            http.Start();
            return redirectURI;
        }
        /// <summary>
        /// Waits for the browser's single request on the listener; null once the listener was
        /// closed, as a later sign-in closes one that never got a reply.
        /// </summary>
        public async static Task<HttpListenerContext> GetContextUnlessClosed(HttpListener http)
        {
            try
            {
                return await http.GetContextAsync();
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
            catch (HttpListenerException)
            {
                return null;
            }
        }
        /// <summary>
        /// Sends the browser to the success page so the tab shows a result page. It then closes the
        /// response, stops the listener and brings the captured window back to the front.
        /// </summary>
        public static void StopHttpListener(nint currentWindow, HttpListener http, HttpListenerContext context)
        {
            if (string.IsNullOrEmpty(loginSuccessURI))
            {
                if (SocialManager.Instance != null)
                    loginSuccessURI = SocialManager.Instance.m_sApplicationServerAddress + loginSuccessEndpoint;
                else
                    loginSuccessURI = "https://3d.app.example/" + loginSuccessEndpoint;
            }
            context.Response.Redirect(loginSuccessURI);
            context.Response.Close();
            http.Stop();
            
            StandaloneForeGrounder.StandaloneBringAppToForeground(currentWindow);
        }
        /// <summary>
        /// With a valid range it tries ports from maxPort down to minPort and returns the first
        /// that opens. When maxPort equals minPort and is nonzero, that single port is tried
        /// directly with no fallback.
        /// </summary>
        public static int GetRandomUnusedPort(int maxPort = 0, int minPort = 0)
        {
            //try to use minPort to maxPort, else use random
            int port = maxPort;
            TcpListener listener = null;
            if (maxPort != 0 && minPort != 0 && maxPort != minPort)
            {
                for (port = maxPort; port >= minPort; port--)
                {
                    listener = new TcpListener(IPAddress.Loopback, port);
                    try
                    {
                        listener.Start();
                        // Reads the bound port back, which for port 0 is the one the system chose.
                        int tempPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                        // Released right away so the HttpListener can bind the same port
                        // afterwards.
                        listener.Stop();
                        return tempPort;
                    }
                    catch
                    {
                        continue;
                    }
                }
                port = 0;
            }
            // If no port in the range can be opened, port is now 0 and the system chooses
            // one.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            int usePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return usePort;
        }
        /// <summary>
        /// Makes length random bytes and encodes them as base64url, for example 32 bytes become 43
        /// characters.
        /// </summary>
        public static string randomDataBase64url(uint length)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[length];
            rng.GetBytes(bytes);
            return base64urlencodeNoPadding(bytes);
        }
        /// <summary>
        /// Encoding.ASCII turns any non-ASCII character into '?' before hashing.
        /// </summary>
        public static byte[] sha256(string inputStirng)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(inputStirng);
            SHA256Managed hash = new SHA256Managed();
            return hash.ComputeHash(bytes);
        }
        /// <summary>
        /// For example, bytes 0xFB 0xFF encode as "+/8=" and come out as "-_8".
        /// </summary>
        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            //Replace HTTP invalid characters    
            string base64 = Convert.ToBase64String(buffer);
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            base64 = base64.Replace("=", "");
            return base64;
        }
        /// <summary>
        /// Prefixes the state with the digit count of the port and then the port. For example,
        /// 50123 gives "5" + "50123" + a 43-character state, 49 characters in all. Port 0 returns
        /// the plain state.
        /// </summary>
        public static string GenarateStateWithLocalPort(int unusedPort = 0)
        {
            string state = randomDataBase64url(32);
            if (unusedPort != 0)
            {
                string strPort = unusedPort.ToString();
                string strLen = strPort.Length.ToString();
                return strLen + strPort + state;
            }
            return state;
        }
        /// <summary>
        /// Fills &lt;arg0&gt; with the service and &lt;arg1&gt; with the error text. An empty key
        /// falls back to the generic login-error message.
        /// </summary>
        public static void ShowErrorPopup(string errorMsgKey, string oAuthService, string error)
        {
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
            string strMessage;
            if (string.IsNullOrEmpty(errorMsgKey))
                strMessage = LanguageManager.Instance.GetTextValue("PopupMessageOAuth2LoginError").Replace("<arg0>", oAuthService).Replace("<arg1>", error);
            else
                strMessage = LanguageManager.Instance.GetTextValue(errorMsgKey).Replace("<arg0>", oAuthService).Replace("<arg1>", error);
            PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("PopupTitle3"), strMessage,
                LanguageManager.Instance.GetTextValue("ButtonOk"), null, string.Empty, PopupType.message, "", "", false);
        }
        /// <summary>
        /// Checks in this order: a provider error, a missing code or state, then a state mismatch.
        /// Each failure shows its own popup and returns null. Only a matching state returns the
        /// code.
        /// </summary>
        public static string GetCodeFromResponse(string oAuthService, string error, string code, string incomingState, string currentState, string responseContext)
        {
            if (error != null)
            {
                ShowErrorPopup("PopupMessageOAuth2AuthError", oAuthService, error);
                return null;
            }
            if (code == null || incomingState == null)
            {
                ShowErrorPopup("PopupMessageOAuth2MalformedRes", oAuthService, responseContext);
                return null;
            }
            // An incoming state longer than the stored one is cut to the stored length. For
            // example, with 43 stored characters only the first 43 of a 50-character reply are
            // compared.
            if (currentState != null)
            {
                if (incomingState.Length > currentState.Length)
                    incomingState = incomingState.Substring(0, currentState.Length);
            }
            
            // When nothing is stored, any non-null incoming state differs. The popup then explains
            // that the application was restarted.
            if (incomingState != currentState)
            {
                string msg = "Invalid incoming_state";
                if (string.IsNullOrEmpty(currentState))
                    msg = "Application is restarted.";

                ShowErrorPopup("PopupMessageOAuth2InvalidState", oAuthService, msg);
                return null;
            }
            return code;
        }
        /// <summary>
        /// Returns the access_token from the parsed body. Otherwise it shows the raw body, or a
        /// fixed message when there is no response, and returns null.
        /// </summary>
        public async static Task<string> GetAccessTokenFromResponse(HttpResponseMessage response, string oAuthService)
        {
            string errorContent = "Unable to get access_token";
            if (response != null)
            {
                Dictionary<string, object> _dictionary= await UnifiedHttpClient.ParseHttpResponseBodyToDictionary(response);
                if (_dictionary.ContainsKey("access_token"))
                    return (string)_dictionary["access_token"];
                errorContent = await response.Content.ReadAsStringAsync();
            }
            ShowErrorPopup("PopupMessageOAuth2TokenError", oAuthService, errorContent);
            return null;
        }
        /// <summary>
        /// Sends the session token under the form field "password" and the client session token
        /// under "token".
        /// </summary>
        public async static Task UnlinkFromOAuth2Service(int userID, string username, string sessionToken, string clientSessionToken,
            string tempPassword, string serviceName)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("user_id", userID.ToString()),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", sessionToken),
                new KeyValuePair<string, string>("token", clientSessionToken),
                new KeyValuePair<string, string>("temp_password", tempPassword),
                new KeyValuePair<string, string>("oauth_service", serviceName),
                new KeyValuePair<string, string>("method", "UnlinkFromOAuth2Service")
                }); ;
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post
            };
            request.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            request.RequestUri = new Uri(SocialManager.Instance.m_sServiceUrl);
            request.Content = content;
            HttpResponseMessage response = await UnifiedHttpClient.SendHttpRequest(request, 100, 3);
            if (response != null)
            {
                await UnifiedHttpClient.ParseHttpResponseBodyToDictionary(response);
            }
        }
        /// <summary>
        /// The linked service name changes locally only when the reply contains sso_service_name.
        /// It is then written to both SocialManager and UserSettings.
        /// </summary>
        public async static Task UpdateUserLinkedOAuthService(int userID, string username, string sessionToken, string clientSessionToken)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("user_id", userID.ToString()),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", sessionToken),
                new KeyValuePair<string, string>("token", clientSessionToken),
                new KeyValuePair<string, string>("method", "UpdateUserLinkedOAuthService")
                }); ;
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post
            };
            request.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            request.RequestUri = new Uri(SocialManager.Instance.m_sServiceUrl);
            request.Content = content;
            HttpResponseMessage response = await UnifiedHttpClient.SendHttpRequest(request, 100, 3);
            if (response != null)
            {
                Dictionary<string, object> replyData = await UnifiedHttpClient.ParseHttpResponseBodyToDictionary(response);
                if (replyData.ContainsKey("sso_service_name"))
                {
                    SocialManager.Instance.userLinkedOAuthService = (string)replyData["sso_service_name"];
                    UserSettings.Instance.UpdateLinkWithOAuth2Service(SocialManager.Instance.userLinkedOAuthService);
                }
            }
        }

        /// <summary>
        /// Accepts exactly six service names. check_sso_service, which OAuthEnumToName can return,
        /// is not among them.
        /// </summary>
        public static bool IsValidOAuthServiceName(string serviceName)
        {
            switch (serviceName)
            {
                case "apple":
                case "clever":
                case "google":
                case "microsoft":
                case "uaemoe":
                case "uaeese":
                    return true;
                default:
                    return false;
            }
        }
        public static string OAuthEnumToName(string oAuthEnumStr)
        {
            int oAuthEnumInt = -2;
            // TryParse writes 0 to the out value when parsing fails, so an unparsable string is
            // treated as 0, not -2.
            int.TryParse(oAuthEnumStr, out oAuthEnumInt);

            switch ((oAuthEnum)oAuthEnumInt)
            {
                case oAuthEnum.apple:       return "apple";
                case oAuthEnum.clever:      return "clever";
                case oAuthEnum.google:      return "google";
                case oAuthEnum.microsoft:   return "microsoft";
                case oAuthEnum.uaemoe:      return "uaemoe";
                case oAuthEnum.uaeese:      return "uaeese";
                case oAuthEnum.check_sso_service: return "check_sso_service";
                default:                    return notAnOAuthService;
            }
        }
        public static Dictionary<string, string> ParseOAuthLinkActivationParams(string linkActivationUri)
        {
            if (string.IsNullOrEmpty(linkActivationUri) || linkActivationUri.IndexOf("?") == -1)
            {
                DebugLogUtils.LogErrorRelease("Malformed OAuth LinkActivation: " + linkActivationUri);
                return null;
            }
            string[] strParams = linkActivationUri.Substring(linkActivationUri.IndexOf("?") + 1).Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
            if (strParams.Length < 1)
            {
                DebugLogUtils.LogErrorRelease("Empty Params OAuth LinkActivation: " + linkActivationUri);
                return null;
            }
            Dictionary<string, string> Params = new Dictionary<string, string>();
            foreach (string param in strParams)
            {
                // Empty pieces are dropped. "code=" yields one part and "a=b=c" yields three, so
                // both are logged and skipped.
                string[] strParam = param.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strParam.Length == 2)
                {
                    // Add throws on a key that appears twice.
                    Params.Add(strParam[0], strParam[1]);
                }
                else
                {
                    DebugLogUtils.LogErrorRelease("Incorrect URL params: " + param);
                }
            }
            return Params;
        }
    }
}
