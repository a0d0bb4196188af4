using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
using System.Text.RegularExpressions;


namespace CyneRa.Utilities
{
    public class OutputUtilities
    {
        public static string CleanUnicode(string textStore)
        {
            List<string> matchedStore = new List<string>();

            int indexUnicode = -1;

            for (; ; )
            {
                //feed in the current charecter index that needs to be changed, and see if it's a \ to start a sequence.
                 indexUnicode = textStore.IndexOf("\\u", indexUnicode + 1);                                 //checks if any potentially unicode text charecters are in the above string

                //now we have the index in the text store that should be \ to start a sequence of 
                int stopCharResult = indexUnicode + 6;

                //the minimum amount of charecters in a sequence, check if there is room left for a full \u sequence
                if (indexUnicode <= -1 || (stopCharResult <= indexUnicode || stopCharResult > textStore.Length ))                          
                {
                    //this means we have got as far as we can go to check \u
                    break;
                }

                //now i know that a \u is in the string, now we check that the charecters are only hex based, discounting other numbers

                
                int startIndex = indexUnicode + 2;        //skips the \u

                int lengthOfIndex = stopCharResult - startIndex;

                //extract the charecters after the \u
                string startsWithUni = textStore.Substring(startIndex, lengthOfIndex);

                //check if the control sequence text store (startsWithUni) is unicode charecters only
                if (Regex.IsMatch(startsWithUni, @"[a-fA-F0-9][a-fA-F0-9][a-fA-F0-9][a-fA-F0-9]"))
                {
                    //add to store to cross check later
                    matchedStore.Add(startsWithUni);
                }
            }



            foreach (string hexVal in matchedStore)
            {
                //this is the convertion of the string hex value to an int representation
                int intVal = int.Parse(hexVal, NumberStyles.AllowHexSpecifier);

                //surrogate range in decimal (55296 - 57343) Specific unicode characters should start at code point 55296 ,  to code point 57343.


                //check the intergerValue of the hex code , check if its with this code point range
                if (55296 <= intVal && intVal <= 57343)
                {
                    // Replace removes every occurrence of this escape in the text, not just the
                    // one found.
                    textStore = textStore.Replace("\\u" + hexVal, "");          //a \u  ---- This will instantly get the sequence after the \u and will remove it 
                }
            }


            return textStore;
        }
    }
}
