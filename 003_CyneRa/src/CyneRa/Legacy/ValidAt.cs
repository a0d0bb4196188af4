/*
 * Records a matched piece of text and its start index. endIndex is one past its last character, so
 * start 4 with "abc" gives 7.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
/// <summary>
/// Valid At object for link detection. 
/// </summary>
public class ValidAt{
    public int startIndex;
    public int endIndex
    {
        get
        { 
            return startIndex + text.Length; 
        }
    }
    public string text;
    public bool old;

    public ValidAt (int startIndex, string text, bool old) {
        this.startIndex = startIndex;
        this.text = text;
        this.old = old;
    }
}
}
