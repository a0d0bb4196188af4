/*
 * Stores an optional timeout for one request in the request's Properties bag under a fixed key and
 * reads it back, so a message handler can give each request its own limit. A missing entry or a
 * value that is not a TimeSpan reads back as null.
 */
using System;
using System.Net.Http;
namespace CyneRa.Utilities
{
    public static class HttpRequestExtensions
    {
        const string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out var value) && value is TimeSpan timeout)
            {
                return timeout;
            }
            return null;
        }
    }
}
