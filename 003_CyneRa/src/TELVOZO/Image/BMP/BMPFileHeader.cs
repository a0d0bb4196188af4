/*
 * Fields of a BMP file header; offset is where pixel data begins.
 */
namespace TELVOZO.Image.BMP
{
    public struct BMPFileHeader
    {
        public ushort magic;
        public uint filesize;
        public uint reserved;
        public uint offset;
    }
}
