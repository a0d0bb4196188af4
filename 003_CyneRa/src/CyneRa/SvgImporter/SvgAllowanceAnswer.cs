namespace CyneRa.SvgImporter
{
    /// <summary>
    /// The server's answer on whether an SVG import is allowed; Unavailable when it gave none.
    /// </summary>
    public enum SvgAllowanceAnswer
    {
        Unavailable,
        Allowed,
        Blocked
    }
}
