// Stand-in for TTFTextFontStoreFont (TTF Text asset): one embedded font, known by its id, with its TrueType file.
using UnityEngine;

[System.Serializable]
public class TTFTextFontStoreFont
{
    public string fontid = "";
    public TextAsset fontFile;
}
