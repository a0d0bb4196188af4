/*
 * Checks that a string is a GUID in hyphenated 8-4-4-4-12 hex form, in either letter case. Null,
 * empty and Guid.Empty are rejected before the regex runs, and the anchors require the whole
 * string to match.
 */
using System;
using System.Text.RegularExpressions;

namespace CyneRa.Common.Util
{
    public static class UidUtil
    {
        public const string UidRegexPattern = @"^([0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})$";
        
        public static bool IsUid(string uid)
        {
            if (string.IsNullOrEmpty(uid))
            {
                return false;
            }

            if (uid == Guid.Empty.ToString())
            {
                return false;
            }

            if (Regex.IsMatch(uid, UidRegexPattern) == false)
            {
                return false;
            }

            return true;
        }
    }
}
