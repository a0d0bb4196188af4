/*
 * Decodes a RIFF/WAVE byte array into float samples by walking its chunks. The "fmt " chunk sets
 * the format code, channel count, rate and bit depth in fields. The first "data" chunk after it is
 * decoded, and parsing stops there. A data chunk met before any fmt chunk throws. Only the first
 * two channels of each frame are read, and the frame stride skips any others.
 */
using System;
using System.IO;
using System.Text;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A WAV file read into samples (-1..1): PCM of 8, 16, 24 or 32 bits, or 32-bit float; the channels
    /// split into LeftChannel and RightChannel (mono files have no right channel). The reverse of SavWav.
    /// </summary>
    public class Wav
    {
        public int ChannelCount { get; private set; }
        public int SampleCount { get; private set; }
        public int Frequency { get; private set; }
        public float[] LeftChannel { get; private set; }
        public float[] RightChannel { get; private set; }

        public Wav(string filePath) : this(File.ReadAllBytes(filePath)) { }

        public Wav(byte[] wav)
        {
            // Twelve bytes cover the "RIFF" tag, its size and the "WAVE" tag, so chunk walking
            // starts at offset 12.
            if (wav == null || wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("Not a WAV file.");
            }
            int format = 0, bits = 0, pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(wav, body);
                    ChannelCount = BitConverter.ToInt16(wav, body + 2);
                    Frequency = BitConverter.ToInt32(wav, body + 4);
                    // Bits per sample sit at offset 14 of the fmt body; format code 3 marks float
                    // data for ReadSample.
                    bits = BitConverter.ToInt16(wav, body + 14);
                }
                else if (id == "data")
                {
                    if (ChannelCount <= 0 || bits <= 0)
                    {
                        throw new InvalidDataException("WAV data before its format.");
                    }
                    // Clamping to the bytes actually present lets a truncated file yield fewer
                    // frames instead of reading past the array.
                    ReadSamples(wav, body, Math.Min(size, wav.Length - body), format, bits);
                    return;
                }
                // Chunks are padded to even length: a 5-byte chunk at 12 puts the next at 12+8+5+1
                // = 26.
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException("WAV file has no data.");
        }

        private void ReadSamples(byte[] wav, int start, int length, int format, int bits)
        {
            int bytesPerSample = bits / 8;
            // A partial trailing frame is dropped: 16-bit stereo with 1001 bytes gives 1001/4 =
            // 250 samples.
            SampleCount = length / (bytesPerSample * ChannelCount);
            LeftChannel = new float[SampleCount];
            RightChannel = ChannelCount > 1 ? new float[SampleCount] : null;
            for (int i = 0; i < SampleCount; i++)
            {
                int frame = start + i * bytesPerSample * ChannelCount;
                LeftChannel[i] = ReadSample(wav, frame, format, bits);
                if (RightChannel != null)
                {
                    RightChannel[i] = ReadSample(wav, frame + bytesPerSample, format, bits);
                }
            }
        }

        private static float ReadSample(byte[] wav, int at, int format, int bits)
        {
            switch (bits)
            {
                // 8-bit PCM is unsigned around 128, so 0 maps to -1 and 255 to about 0.992.
                case 8: return (wav[at] - 128) / 128f;
                case 16: return BitConverter.ToInt16(wav, at) / 32768f;
                // The sbyte cast sign-extends the top byte: bytes 00 00 80 give -8388608, so -1.
                case 24: return ((wav[at] | (wav[at + 1] << 8) | ((sbyte)wav[at + 2] << 16))) / 8388608f;
                case 32: return format == 3 ? BitConverter.ToSingle(wav, at) : BitConverter.ToInt32(wav, at) / 2147483648f;
                default: throw new InvalidDataException("Unsupported WAV sample size: " + bits + " bits.");
            }
        }
    }
}
