// Stand-in for NGUI's NGUIText (NGUI): text settings used by labels.
public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
    public enum SymbolStyle { None, Normal, Colored, NoOutline }
}
