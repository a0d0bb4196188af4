// Stand-in for NGUI's UIFont (NGUI): a bitmap font asset; keeps its size.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    public int defaultSize = 16;
    public Font dynamicFont;
    public bool isDynamic { get { return dynamicFont != null; } }
}
