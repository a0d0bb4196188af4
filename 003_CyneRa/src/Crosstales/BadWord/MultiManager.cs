// Stand-in for Crosstales.BadWord.MultiManager (Bad Word Filter, asset store; beside its ManagerMask in this part): the word lists the package
// loads are not in the source, so no text holds a bad word, a domain or a filtered pattern, and replacing leaves the text as it is.
using System.Collections.Generic;

namespace Crosstales.BadWord
{
    public static class MultiManager
    {
        /// <summary>The filtered words found in the text (none: no lists are loaded).</summary>
        public static List<string> GetAll(string text, ManagerMask mask = ManagerMask.All)
        {
            return new List<string>();
        }

        /// <summary>The text with filtered words replaced (unchanged: no lists are loaded).</summary>
        public static string ReplaceAll(string text, ManagerMask mask = ManagerMask.All)
        {
            return text;
        }
    }
}
