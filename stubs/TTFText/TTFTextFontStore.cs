// Stand-in for TTFTextFontStore (TTF Text asset): the scene object holding the embedded fonts; Instance is the one in the loaded scenes.
using System.Collections.Generic;
using UnityEngine;

public class TTFTextFontStore : MonoBehaviour
{
    public static TTFTextFontStore Instance { get; private set; }

    public List<TTFTextFontStoreFont> embeddedFonts = new List<TTFTextFontStoreFont>();

    void Awake() { Instance = this; }

    void OnDestroy() { if (Instance == this) Instance = null; }
}
