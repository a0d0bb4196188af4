/*
 * Joins a dictionary of query parameters into key=value pairs separated by "&", inserting keys and
 * values as given with no escaping. A private helper builds a newline-separated version of the
 * same pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace CyneRa.Common.ExternalLink
{
    public static class UriUtil
    {
        public static string MakeUriQueryString(Dictionary<string,string> queryParams)
        {
            // For {a:"1", b:"2"} this gives "a=1&b=2", following the dictionary's enumeration
            // order; an empty dictionary gives an empty string.
            return string.Join("&",queryParams.Select(entry => entry.Key + "=" + entry.Value));
        }
        
        private static string QueryParamsDebugString(Dictionary<string, string> queryParams)
        {
            return queryParams.Aggregate(string.Empty, (current, entry) => current + entry.Key + "=" + entry.Value + "\n");
        }
    }
}
