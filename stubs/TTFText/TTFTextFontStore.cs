// Stand-in for TTFTextFontStore (TTFText): the scene-held list of embedded fonts; Instance is set when the component wakes.
using System.Collections.Generic;
using UnityEngine;

public class TTFTextFontStore : MonoBehaviour
{
    public static TTFTextFontStore Instance;

    public List<TTFTextFontStoreFont> embeddedFonts = new List<TTFTextFontStoreFont>();

    protected virtual void Awake() { Instance = this; }
    protected virtual void OnDestroy() { if (Instance == this) Instance = null; }
}
