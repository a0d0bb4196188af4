/*
 * Signs a user in through Clever's OAuth 2.0 authorization-code flow and passes the returned code
 * to SocialManager.Instance.LoginWithOAuth2. Each sign-in first fills the static settings through
 * GetAuthorizationEndpoint. It then builds the authorization URL in CreateAuthorizationRequest and
 * opens it in a browser. In the loopback path, a local HttpListener waits for the redirect, and
 * OAuth2Utils.GetCodeFromResponse checks its query string against the state that was sent out. In
 * the custom-scheme path, LoginCustomScheme stores the state and login flag in static fields,
 * which LinkActivated reads and clears when the app link arrives. All of this state is static, so
 * the class holds one set of settings and tracks at most one pending listener.
 */
using CyneRa.Legacy;
using CyneRa.Utilities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

namespace CyneRa.OAuth2
{
    public class CleverOAuth2
    {
        /// <summary>
        /// These five settings start empty; if any one of them is empty, GetAuthorizationEndpoint
        /// fetches all of them again.
        /// </summary>
        private static string clientID = string.Empty;
        private static string registeredRedirectURI = string.Empty;
        private static string registeredCustomSchemeURI = string.Empty;
        private static string authorizationEndpoint = string.Empty;
        private static string authorizationParams = string.Empty;
       
        /// <summary>
        /// LoginCustomScheme sets this and LinkActivated compares the returned state with it, then
        /// resets it to null; isLogInProcess follows the same lifecycle.
        /// </summary>
        private static string currentState = null;
        private static bool isLogInProcess = false;
        /// <summary>
        /// Holds the loopback listener that is still waiting for a reply, so the next sign-in can
        /// close it; it is null when no listener is waiting.
        /// </summary>
        private static HttpListener pendingListener = null;

        public const string serviceName = "clever";
        public const int serviceEnum = 1;
        public const string oAuthMethod = "LoginWithCleverOAuth";

        /// <summary>
        /// LoginLoopbackAddress is async void, so this returns at its first await, and the caller
        /// can neither await the sign-in nor see its exceptions.
        /// </summary>
        public static void LoginWithCleverOAuth2(bool isLoggingIn = false)
        {
            LoginLoopbackAddress(isLoggingIn);
        }

        private static async Task GetAuthorizationEndpoint()
        {
            // After the fallback branch runs, all five settings are non-empty strings, so later
            // calls skip the fetch for the rest of the process.
            if (string.IsNullOrEmpty(clientID)
                || string.IsNullOrEmpty(registeredRedirectURI)
                || string.IsNullOrEmpty(registeredCustomSchemeURI)
                || string.IsNullOrEmpty(authorizationEndpoint)
                || string.IsNullOrEmpty(authorizationParams))
            {
                if (SelectedGalleryItem.Instance != null)
                {
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
                }

                Dictionary<string, object> json = await OAuth2Utils.GetAuthorizationEndpoint(serviceName);
                if (json != null)
                {
                    // The Dictionary indexer throws KeyNotFoundException for a missing key, and
                    // the cast throws InvalidCastException for a non-string value; either
                    // exception escapes through the async void caller.
                    clientID = (string)json["clientID"];
                    registeredRedirectURI = (string)json["registeredRedirectURI"];
                    registeredCustomSchemeURI = (string)json["registeredCustomSchemeURI"];
                    authorizationEndpoint = (string)json["authorizationEndpoint"];
                    authorizationParams = (string)json["authorizationParams"];
                }
                else
                {
                    // When the server gives no reply, built-in values are assigned, and both
                    // redirect URIs are formed by appending page names to
                    // SocialManager.Instance.m_sApplicationServerAddress.
                    DebugLogUtils.LogErrorRelease(string.Format("OAuth authorization error: {0} for {1}", "Cannot get Authorization Endpoint", serviceName.ToUpper()));
                    clientID = "YOUR_CLEVER_CLIENT_ID";
                    registeredRedirectURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_redirect_clever.php";
                    registeredCustomSchemeURI = SocialManager.Instance.m_sApplicationServerAddress + "oauth_custom_url_clever.php";
                    authorizationEndpoint = "https://clever.com/oauth/authorize";
                    // The placeholders are {0} endpoint, {1} escaped redirect URI, {2} client ID
                    // and {3} state, in the order CreateAuthorizationRequest passes them.
                    authorizationParams = "{0}?response_type=code&redirect_uri={1}&client_id={2}&state={3}";
                }
            }
        }

        private static async void LoginLoopbackAddress(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();


            // The handle is captured before the browser opens, so it refers to the window that was
            // active at that point; it is handed to StopHttpListener after the reply.
            IntPtr currentWindow = StandaloneForeGrounder.StandaloneGetActiveWindow();

            // A listener left by an earlier sign-in that never got a reply is closed here.
            if (pendingListener != null)
            {
                pendingListener.Close();
            }

            HttpListener http = new HttpListener();
            pendingListener = http;
            int localPort = OAuth2Utils.GetRandomUnusedPort(0, 0);
            OAuth2Utils.StartHttpListener(http, localPort, 0);

            // The state is derived from the listener's port, and this same string is later
            // compared with the state in the reply.
            string state = OAuth2Utils.GenarateStateWithLocalPort(localPort);
            // The request names registeredRedirectURI, not the listener's own address.
            string authorizationRequest = CreateAuthorizationRequest(state, registeredRedirectURI);

            WebViewUtilities.OpenURL(authorizationRequest);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }

            // Waits for a single request, and the listener is stopped after it whatever it holds.
            // If no reply ever comes, this completes only when a later sign-in closes the listener.
            HttpListenerContext context = await OAuth2Utils.GetContextUnlessClosed(http);
            // A null context means a later sign-in closed this listener and now owns the flow, so
            // this call leaves the indicator and pendingListener alone.
            if (context == null)
            {
                return;
            }
            // The field is cleared only if no later sign-in has replaced it; otherwise the
            // reference to the newer listener would be lost, and the next sign-in could not close
            // it.
            if (pendingListener == http)
            {
                pendingListener = null;
            }
            OAuth2Utils.StopHttpListener(currentWindow, http, context);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            string code = OAuth2Utils.GetCodeFromResponse(serviceName
                                                          , context.Request.QueryString.Get("error")
                                                          , context.Request.QueryString.Get("code")
                                                          , context.Request.QueryString.Get("state")
                                                          , state
                                                          , context.Request.QueryString.ToString());

            // A null code ends the flow here; otherwise the code itself is sent on with no token
            // and labelled as coming from the loopback path.
            if (code != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, code, null, serviceName, isLoggingIn, "loopback");
            }
        }

        /// <summary>
        /// No listener is opened here: the reply arrives through LinkActivated, so the state and
        /// login flag must wait in static fields until then, and the state generator receives 0 as
        /// the port.
        /// </summary>
        private static async void LoginCustomScheme(bool isLoggingIn)
        {
            await GetAuthorizationEndpoint();

            string state = OAuth2Utils.GenarateStateWithLocalPort(0);
            currentState = state; //associating request with response
            
            string authorizationRequest = CreateAuthorizationRequest(state, registeredCustomSchemeURI);
            isLogInProcess = isLoggingIn;

            WebViewUtilities.OpenURL(authorizationRequest);

            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
            }
        }

        /// <summary>
        /// A null parse result or a missing key leaves the matching error, code or state value
        /// null.
        /// </summary>
        public static void LinkActivated(string linkActivationUri)
        {
            if (SelectedGalleryItem.Instance != null)
            {
                SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();
            }

            WebViewUtilities.Dismiss();

            Dictionary<string, string> data = OAuth2Utils.ParseOAuthLinkActivationParams(linkActivationUri);

            string error = data != null && data.ContainsKey("error") ? data["error"] : null;
            string code = data != null && data.ContainsKey("code") ? data["code"] : null;
            string state = data != null && data.ContainsKey("state") ? data["state"] : null;

            // The returned state is compared with currentState, which is null if LoginCustomScheme
            // did not run first or if an earlier activation already cleared it.
            string signInCode = OAuth2Utils.GetCodeFromResponse(serviceName, error, code, state, currentState, linkActivationUri);

            if (signInCode != null)
            {
                SocialManager.Instance.LoginWithOAuth2(oAuthMethod, signInCode, null, serviceName, isLogInProcess, "custom");
            }

            // Both fields are reset on every activation, whether or not a code came back, so a
            // stored request is matched by at most one link.
            currentState = null;
            isLogInProcess = false;
        }

        /// <summary>
        /// This fills authorizationParams by position and escapes only the redirect URI, for
        /// example ':' becomes %3A and '/' becomes %2F, while clientID and state go in as they are;
        /// a template with a placeholder beyond {3} makes string.Format throw FormatException.
        /// </summary>
        private static string CreateAuthorizationRequest(string state, string registeredURI)
        {
            return string.Format(authorizationParams
                                                , authorizationEndpoint
                                                , Uri.EscapeDataString(registeredURI)
                                                , clientID
                                                , state);
        }
    }
}
