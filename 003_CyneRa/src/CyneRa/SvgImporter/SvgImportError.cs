namespace CyneRa.SvgImporter
{
    /// <summary>
    /// Why an SVG import failed; the number is shown to the user as the error code (306 is the
    /// triangulation failure, raised by number).
    /// </summary>
    public enum SvgImportError
    {
        Unknown = 300,
        ParserThrew = 301,
        ParserRefused = 302,
        NothingDrawable = 303,
        GradientNotSolid = 304,
        StrokeNotSolid = 305,
        TooManyPieces = 307,
        NoShapeCreated = 308,
        NoPieceUsable = 309,
        RasterImage = 310,
        ColourTrace = 311
    }
}
