/*
 * Signs the user in with Microsoft through the browser, using the authorization-code flow.
 * LoginWithMicrosoftOAuth2 runs the loopback path: it fetches the service settings, opens the
 * browser, catches the redirect on a local HTTP listener, checks the returned state, trades the
 * code for an access token and hands that token to SocialManager.LoginWithOAuth2. A second path
 * opens the browser with the registered redirect URI instead. That reply arrives later through
 * LinkActivated, so the state and the logging-in flag are parked in static fields between the two
 * calls. The settings are static and filled once per process. activeListener keeps a single
 * loopback wait alive at a time.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using CyneRa.Legacy;
using CyneRa.Utilities;

namespace CyneRa.OAuth2
{
    public class MicrosoftOAuth2
    {
        //Service Name
        public const string serviceName = "microsoft";
        public const int serviceEnum = 3;

        /// <summary>
        /// The seven settings fields start empty and are filled together by
        /// GetAuthorizationEndpoint. If any one is still empty, all of them are fetched again.
        /// </summary>
        static string clientID = string.Empty;
        static string registeredCustomSchemeURI = string.Empty;
        static string authorizationEndpoint = string.Empty;
        static string authorizationParams = string.Empty;
        static string authorizationScope = string.Empty;
        static string tokenEndpoint = string.Empty;
        static string tokenParams = string.Empty;
        /// <summary>
        /// Read only by userinfoCall.
        /// </summary>
        static string userInfoEndpoint = "https://graph.microsoft.com/v1.0/me";
        /// <summary>
        /// State sent with the pending custom-scheme request. Null means none is pending, which
        /// GetCodeFromResponse reports as an application restart. LinkActivated and
        /// PerformCodeExchange both clear it.
        /// </summary>
        static string currentState = null;
        /// <summary>
        /// Holds LoginCustomScheme's isLoggingIn flag for LinkActivated, because the link callback
        /// does not carry it.
        /// </summary>
        static bool isLogInProcess = false;
        /// <summary>
        /// The loopback listener still waiting for a reply, if any; a new sign-in attempt closes it.
        /// </summary>
        static HttpListener activeListener = null;

        /// <summary>
        /// Passed as the method name to SocialManager.LoginWithOAuth2.
        /// </summary>
        public const string oAuthMethod = "LoginWithMicrosoftOAuth";

        /// <summary>
        /// LoginLoopbackAddress is async void, so this returns as soon as the first await yields,
        /// long before sign-in finishes.
        /// </summary>
        public static void LoginWithMicrosoftOAuth2(bool isLoggingIn = false)
        {
            LoginLoopbackAddress(isLoggingIn);
        }
        /// <summary>
        /// Contacts the server only while a field is empty, and the fallback branch fills every
        /// field too. After one run, whatever values were set stay for the life of the process. The
        /// loading indicator shown here is hidden by the caller once the browser is open.
        /// </summary>
        async static Task GetAuthorizationEndpoint()
        {
            if (string.IsNullOrEmpty(clientID) || string.IsNullOrEmpty(registeredCustomSchemeURI) ||
                string.IsNullOrEmpty(authorizationEndpoint) || string.IsNullOrEmpty(authorizationParams) ||
                string.IsNullOrEmpty(authorizationScope) || string.IsNullOrEmpty(tokenEndpoint) ||
                string.IsNullOrEmpty(tokenParams))
            {
                if (SelectedGalleryItem.Instance != null)
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                }
                // server side GetAuthorizationEndpoint()
                Dictionary<string, object> response = await OAuth2Utils.GetAuthorizationEndpoint(serviceName);
                // Each of the seven keys must be present and hold a string, because they are
                // indexed and cast directly.
                if (response != null)
                {
                    clientID = (string)response["clientID"];
                    registeredCustomSchemeURI = (string)response["registeredCustomSchemeURI"];
                    authorizationEndpoint = (string)response["authorizationEndpoint"];
                    authorizationParams = (string)response["authorizationParams"];
                    authorizationScope = (string)response["authorizationScope"];
                    tokenEndpoint = (string)response["tokenEndpoint"];
                    tokenParams = (string)response["tokenParams"];
                }
                else
                {
                    //When server-side Invalid or Internet Connection fails 
                    DebugLogUtils.LogErrorRelease(string.Format("OAuth authorization error: {0} for {1}", "Cannot get Authorization Endpoint", serviceName.ToUpper()));
                    //default value for microsoft
                    clientID = "YOUR_MICROSOFT_CLIENT_ID";
                    // The fallback redirect page is built from the application server address, the
                    // same base that StopHttpListener uses for its success page.
                    registeredCustomSchemeURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_custom_url_microsoft.php";
                    authorizationEndpoint = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
                    // modify authorizationParams for Microsoft:
                    // 1. modify response_type to code
                    // 2. add response_mode=query
                    // 3. remove code_challenge and codeChallengeMethod
                    authorizationParams = "{0}?response_type=code&response_mode=query&scope={1}&redirect_uri={2}&client_id={3}&state={4}&prompt=select_account";
                    // The scope is stored already percent-encoded because it goes unescaped into
                    // both the authorization URL and the token request body.
                    authorizationScope = "openid%20profile%20email%20offline_access%20https%3A%2F%2Fgraph.microsoft.com%2Fuser.read";
                    tokenEndpoint = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
                    // Placeholders are {0} code, {1} escaped redirect URI, {2} client ID and {3}
                    // scope, in the order PerformCodeExchange passes them.
                    tokenParams = "code={0}&redirect_uri={1}&client_id={2}&scope={3}&grant_type=authorization_code";
                }
            }
        }
        async static void LoginLoopbackAddress(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();
            // 32 random bytes give a 43-character base64url state. 44 characters of base64 lose
            // one '=' of padding.
            string state = OAuth2Utils.randomDataBase64url(32);
            // Captured before the browser takes focus, so StopHttpListener can bring this window
            // back.
            nint currentWindow = StandaloneForeGrounder.StandaloneGetActiveWindow();
            // Closing the older listener ends its pending GetContextAsync with an exception. The
            // older call then finds activeListener no longer equal to its own listener, and its
            // catch filter returns quietly.
            if (activeListener != null)
            {
                activeListener.Close();
            }
            HttpListener http = new HttpListener();
            activeListener = http;
            string redirectURI = OAuth2Utils.StartHttpListener(http);
            WebViewUtilities.OpenURL(CreateAuthorizationRequest(state, redirectURI));

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }

            // Waits with no timeout; if the user closes the browser, the listener stays open until
            // the next sign-in attempt closes it.
            HttpListenerContext context;
            // The filter catches only when this listener has been replaced by a newer attempt.
            // Other exceptions are not caught here.
            try
            {
                context = await http.GetContextAsync();
            }
            catch (System.Exception) when (activeListener != http)
            {
                return;
            }
            // Cleared before stopping, so a later attempt does not try to close a listener that
            // has already finished.
            activeListener = null;
            OAuth2Utils.StopHttpListener(currentWindow, http, context);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            // The whole query string is passed as the detail for the malformed-reply popup.
            string authorizationCode = OAuth2Utils.GetCodeFromResponse(serviceName,
                                        context.Request.QueryString.Get("error"),
                                        context.Request.QueryString.Get("code"),
                                        context.Request.QueryString.Get("state"),
                                        state,
                                        context.Request.QueryString.ToString());

            // A null code means GetCodeFromResponse has already shown an error popup.
            if (authorizationCode != null)
            {
                PerformCodeExchange(authorizationCode, redirectURI, isLoggingIn);
            }
        }

        /// <summary>
        /// Runs no listener. The state and flag are stored in statics, and completion happens only
        /// when LinkActivated receives the redirect.
        /// </summary>
        async static void LoginCustomScheme(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();
            string authorizationRequest = CreateAuthorizationRequest(currentState = OAuth2Utils.randomDataBase64url(32), registeredCustomSchemeURI);

            isLogInProcess = isLoggingIn;
            WebViewUtilities.OpenURL(authorizationRequest);
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
        }

        /// <summary>
        /// Receives the redirect link from the custom-scheme flow. It exchanges the code using
        /// registeredCustomSchemeURI, the same redirect the authorization request used. State and
        /// flag are reset whatever the outcome, so a repeated or late link fails the state check.
        /// </summary>
        public static void LinkActivated(string linkActivationUri)
        {
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }
            WebViewUtilities.Dismiss();
            Dictionary<string, string> result = OAuth2Utils.ParseOAuthLinkActivationParams(linkActivationUri);
            // A null parse result leaves all three values null, which leads to the malformed-reply
            // popup.
            string _error = (result != null && result.ContainsKey("error")) ? result["error"] : null;
            string _code  = (result != null && result.ContainsKey("code")) ? result["code"] : null;
            string _state = (result != null && result.ContainsKey("state")) ? result["state"] : null;
            string authorizationCode = OAuth2Utils.GetCodeFromResponse(serviceName, _error, _code, _state, currentState, linkActivationUri);

            if (authorizationCode != null)
            {
                PerformCodeExchange(authorizationCode, registeredCustomSchemeURI, isLogInProcess);
            }
            currentState = null;
            isLogInProcess = false;
        }


        /// <summary>
        /// Posts the code as a form body to the token endpoint. The redirect URI is escaped the
        /// same way as in CreateAuthorizationRequest so both requests carry identical text. On
        /// success the access token goes to SocialManager; on failure GetAccessTokenFromResponse
        /// has already shown a popup.
        /// </summary>
        async static void PerformCodeExchange(string code, string redirectURI, bool isLoggingIn)
        {
            var tokenRequestBody = new StringContent(string.Format(tokenParams, code, System.Uri.EscapeDataString(redirectURI), clientID, authorizationScope), Encoding.UTF8, "application/x-www-form-urlencoded");

            currentState = null;
            var request = new HttpRequestMessage()
            {
                RequestUri = new System.Uri(tokenEndpoint),
                Method = HttpMethod.Post,
            };
            request.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            request.Content = tokenRequestBody;
            string accessToken = await OAuth2Utils.GetAccessTokenFromResponse(await UnifiedHttpClient.SendHttpRequest(request, 100, 3), serviceName);

            if (accessToken != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, null, accessToken, serviceName, isLoggingIn);
            }
        }

        /// <summary>
        /// Placeholders in authorizationParams are {0} endpoint, {1} scope, {2} escaped redirect,
        /// {3} client ID and {4} state, matching the argument order here.
        /// </summary>
        static string CreateAuthorizationRequest(string state, string registeredURI)
        {
            string authorizationRequest = string.Format(authorizationParams,
                  authorizationEndpoint,
                  authorizationScope,
                  System.Uri.EscapeDataString(registeredURI),
                  clientID,
                  state
                  );
            return authorizationRequest;
        }

        //for debug
        async static void userinfoCall(string access_token)
        {
            var request = new HttpRequestMessage()
            {
                RequestUri = new System.Uri(userInfoEndpoint),
                Method = HttpMethod.Get,
            };
            request.Headers.Add("Authorization", string.Format("Bearer {0}", access_token));
            request.Headers.Add("Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            var response = await UnifiedHttpClient.SendHttpRequest(request, 100, 3);
            if (response != null)
            {
                string responseString = await response.Content.ReadAsStringAsync();
                Debug.LogError(responseString);
            }
        }
    }
}
