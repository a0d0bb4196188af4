namespace CyneRa.SvgImporter
{
    /// <summary>
    /// The server's answer on whether an SVG import is allowed; Unavailable when it gave none.
    /// Allowed is the first value: the importer refuses any answer other than the first.
    /// </summary>
    public enum SvgAllowanceAnswer
    {
        Allowed,
        Unavailable,
        Blocked
    }
}
