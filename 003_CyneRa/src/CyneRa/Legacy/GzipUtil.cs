/*
 * Gzip-compresses and decompresses whole byte arrays in memory with SharpZipLib, and logs bytes as
 * hex.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
namespace CyneRa.Legacy
{
    public class GzipUtil
    {
        /// <summary>
        /// Compress data
        /// </summary>
        /// <param name="inData"> byte data</param>
        /// <returns>compressed byte data</returns>
        public static byte[] Compress(byte[] inData)
        {
            MemoryStream outMemoryStream = new MemoryStream();
            GZipOutputStream gZipOutputStream = new GZipOutputStream(outMemoryStream);	//basestream
            // Level 1 is the fastest and lightest compression setting.
            gZipOutputStream.SetLevel(1);        
            gZipOutputStream.Write(inData, 0, inData.Length);	//write the bytes to stream
            // Finish writes the remaining compressed data and the gzip trailer; ToArray still
            // returns a MemoryStream's contents after it is disposed.
            gZipOutputStream.Finish();
            outMemoryStream.Dispose();
            return outMemoryStream.ToArray();
        }
     
        /// <summary>
        /// Decompress data
        /// </summary>
        /// <param name="inData">byte data</param>
        /// <returns>decompressed byte data</returns>
        public static byte[] Decompress(byte[] inData, long offset = 0)
        {
            int bufferSize = 1024;
            int curSize  = 0;
            byte[] tempBuffer = new byte[bufferSize];
            
            using (MemoryStream outMemoryStream = new MemoryStream(inData))
            {
                // The offset lets the gzip data start partway into inData, skipping any leading
                // bytes.
                outMemoryStream.Seek(offset, SeekOrigin.Begin);
                
                using (GZipInputStream gZipInputStream = new GZipInputStream(outMemoryStream)) 
                {
                    // The buffer starts at 1024 bytes and doubles whenever a read fills it, while
                    // a read that leaves it short trims it to curSize and ends the loop. For
                    // example, with 1500 bytes returned in full reads, the first 1024 fill it, it
                    // grows to 2048, then 476 more give 1500 < 2048, so it is trimmed to 1500.
                    while (true)
                    {
                        int size = gZipInputStream.Read(tempBuffer, curSize, bufferSize - curSize);
                        curSize += size;
                        if (curSize < bufferSize)
                        {
                            Array.Resize(ref tempBuffer , curSize);
                            break;
                        }
                        bufferSize *= 2;
                        Array.Resize(ref tempBuffer , bufferSize);
                    }
                }
            }
            return tempBuffer;
        }
        
        /// <summary>
        /// Logs one line per 16 bytes: a 4-digit hex offset, then each byte as two hex digits. The
        /// last line holds only the remaining bytes.
        /// </summary>
        public static void DumpHex(byte[] b)
        {
			for(int kOuter = 0; kOuter < b.Length; kOuter += 16)
			{
				string line = "0x" + kOuter.ToString("X4") + ": ";
				for(int kInner = 0; kInner < 16; kInner++)
				{ 
					if(b.Length > kOuter+kInner)
						line += b[kOuter + kInner].ToString("X2") + "  ";
				}
				Debug.Log(line);
			}
        }
    }
}
