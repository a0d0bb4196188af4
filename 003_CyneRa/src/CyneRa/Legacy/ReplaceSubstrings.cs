using System.Text;
using System.Text.RegularExpressions;

namespace CyneRa.Legacy
{
    internal class ReplaceSubstrings
    {
        /// <summary>
        /// Only the first character is matched. A match of "Apple" with replacement "pear" gives
        /// "Pear", and "apple" gives "pear" unchanged; both strings must be non-empty.
        /// </summary>
        public string ReplaceMatchCase(string lbl, string replaceWith, Match m)
        {
            if (char.IsUpper(m.Value[0]))
            {
                StringBuilder output = new StringBuilder(replaceWith);
                output[0] = char.ToUpper(output[0]);
                return output.ToString();
            }

            return replaceWith;
        }
    }
}
