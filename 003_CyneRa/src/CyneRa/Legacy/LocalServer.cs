using System;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Where this build reaches the servers the code names (the app's gateway, its web site and asset store, the OAuth
    /// providers' endpoints): always this machine. The address is the environment variable CYNERA_SERVER_ADDRESS
    /// (e.g. "http://127.0.0.1:8080/") or what the Player or a test sets; by default a loopback port where nothing
    /// answers, so the app meets its servers as it does offline.
    /// </summary>
    public static class LocalServer
    {
        public const string DefaultAddress = "http://127.0.0.1:9/";

        static string s_Address;

        public static string Address
        {
            get { return s_Address ?? Environment.GetEnvironmentVariable("CYNERA_SERVER_ADDRESS") ?? DefaultAddress; }
            set { s_Address = value; }
        }

        /// <summary>
        /// The same address on this machine: scheme, host and port become the setting's, the path and query are kept.
        /// Addresses already on this machine (loopback, files) and empty ones are kept as they are.
        /// </summary>
        public static string Redirect(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (!Uri.TryCreate("http://" + url, UriKind.Absolute, out uri)) return url;
            }
            if (uri.IsFile || uri.IsLoopback) return url;
            var local = new Uri(Address);
            var builder = new UriBuilder(uri) { Scheme = local.Scheme, Host = local.Host, Port = local.Port };
            var result = builder.Uri.ToString();
            // A bare base address ("host/") keeps its form without a trailing slash when it had none.
            return url.EndsWith("/") || result.Length == 0 || !result.EndsWith("/") || uri.AbsolutePath != "/" ? result : result.TrimEnd('/');
        }
    }
}
