/*
 * Archive formats: ZIP, TAR, or gzipped TAR. ZIP is the default.
 */
namespace MHLab.PATCH.Compression
{
    public enum CompressionType
    {
        ZIP,
        TAR,
        TARGZ
    }
}
