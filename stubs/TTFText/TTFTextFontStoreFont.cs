// Stand-in for TTFTextFontStoreFont (TTF Text asset): one embedded font, known by its id.
[System.Serializable]
public class TTFTextFontStoreFont
{
    public string fontid = "";
}
