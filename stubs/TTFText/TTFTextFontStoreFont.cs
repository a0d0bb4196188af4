// Stand-in for TTFTextFontStoreFont (TTFText): a font the font store holds, by id.
public class TTFTextFontStoreFont
{
    public string fontid;

    public TTFTextFontStoreFont() { }
    public TTFTextFontStoreFont(string fontid) { this.fontid = fontid; }
}
