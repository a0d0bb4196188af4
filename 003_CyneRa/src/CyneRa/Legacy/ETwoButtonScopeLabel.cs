namespace CyneRa.Legacy
{
    /// <summary>The gallery's scope labels; the name is the scope the gallery search keeps ("Mine").</summary>
    public enum ETwoButtonScopeLabel
    {
        Mine
    }
}
