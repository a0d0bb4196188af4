using System;

namespace CyneRa.Legacy
{
    /// <summary>
    /// The maze time sent to the server with UpdateUserMazeTime, as base64 text. The product's own encoding is not in
    /// the source and its server is not rebuilt; this one packs the challenge id and the time (8 bytes, little-endian)
    /// and hides nothing.
    /// </summary>
    public static class ChallengeTimeObfuscator
    {
        public static string GetEncryptedTimeAsBase64Text(int challengeId, int timeMilliseconds)
        {
            var bytes = new byte[8];
            BitConverter.GetBytes(challengeId).CopyTo(bytes, 0);
            BitConverter.GetBytes(timeMilliseconds).CopyTo(bytes, 4);
            return Convert.ToBase64String(bytes);
        }
    }
}
