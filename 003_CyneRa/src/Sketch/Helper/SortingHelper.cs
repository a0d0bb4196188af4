/*
 * Holds IComparer implementations for sorted collections: integer orders in both directions, an
 * ordinal string order, and an order for underscore-separated names that compares their numeric
 * pieces by value.
 */
using System;
using System.Collections.Generic;

namespace Sketch.Helper
{
    // Add Set used Descending 1_12_14_2_3_4 => Ideal Result is 1_2_3_4_12_14
    // Create IComparer<string>
    // (Provide IComparer<string> to SortedSet<string>)
    public class SortingHelper
    {
        public class SortIntDescending : IComparer<int>
        {
            /// <summary>
            /// Explicit implementation, so Compare can be reached only through
            /// IComparer&lt;int&gt;; larger values sort first.
            /// </summary>
            int IComparer<int>.Compare(int a, int b)
            {
                if (a > b)
                    return -1;
                return a < b ? 1 : 0;
            }
        }

        public class SortIntAscending : IComparer<int>
        {
            int IComparer<int>.Compare(int a, int b)
            {
                if (a > b)
                    return 1;
                return a < b ? -1 : 0;
            }
        }

        public class StringComparer : IComparer<string>
        {
            int IComparer<string>.Compare(string a, string b)
            {
                // Ordinal comparison uses character codes, so "B" sorts before "a" and the result
                // doesn't depend on culture.
                return string.Compare(a, b, StringComparison.Ordinal);
            }
        }
        
        public class StringUnderScoreIntComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                var xSplit = x.Split('_');
                var ySplit = y.Split('_');
                
                var index = 0;
                
                if (xSplit.Length == 0) return x.CompareTo(y);
                if (ySplit.Length == 0) return x.CompareTo(y);
                
                // Pieces are compared in pairs: "1_2" against "1_12" matches on 1, then 2 < 12, so
                // "1_2" sorts first. A numeric piece sorts before a non-numeric one, and two
                // non-numeric pieces fall back to comparing the whole strings.
                while (index < xSplit.Length && index < ySplit.Length)
                {
                    var xIsNum = int.TryParse(xSplit[index], out var xNum);
                    var yIsNum = int.TryParse(ySplit[index], out var yNum);
                
                    if (!xIsNum && !yIsNum) return x.CompareTo(y);
                    
                    if (!xIsNum) return 1;
                    if (!yIsNum) return -1;
                    
                    if (xNum != yNum) return xNum.CompareTo(yNum);
                    
                    index++;
                }
                
                // When every shared piece matches, as in "1_2" against "1_2_3", the whole strings
                // are compared with culture-sensitive CompareTo.
                return x.CompareTo(y);
            }
        }
    }
}
