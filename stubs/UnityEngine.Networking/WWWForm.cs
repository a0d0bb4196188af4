// Stand-in for UnityEngine.WWWForm (Unity engine, web requests): builds a url-encoded form, or a multipart form once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<byte[]> m_Values = new List<byte[]>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly string m_Boundary = "----UnityStandInBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
        bool m_Multipart;

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_Values.Add(e.GetBytes(value ?? ""));
            m_FileNames.Add(null);
            m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Names.Add(fieldName);
            m_Values.Add(contents ?? new byte[0]);
            m_FileNames.Add(fileName ?? fieldName + ".dat");
            m_Types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                var stream = new MemoryStream();
                if (!m_Multipart)
                {
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        // Values are decoded back as UTF-8 here, so a field added with another
                        // Encoding is sent as UTF-8; Unity percent-encodes the field's own bytes.
                        var part = (i > 0 ? "&" : "") + Uri.EscapeDataString(m_Names[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(m_Values[i]));
                        var bytes = Encoding.ASCII.GetBytes(part);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    return stream.ToArray();
                }
                for (int i = 0; i < m_Names.Count; i++)
                {
                    var head = "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + m_Names[i] + "\"" +
                               (m_FileNames[i] != null ? "; filename=\"" + m_FileNames[i] + "\"" : "") +
                               "\r\nContent-Type: " + m_Types[i] + "\r\n\r\n";
                    var headBytes = Encoding.UTF8.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(m_Values[i], 0, m_Values[i].Length);
                    stream.Write(new byte[] { 13, 10 }, 0, 2);
                }
                var tail = Encoding.ASCII.GetBytes("--" + m_Boundary + "--\r\n");
                stream.Write(tail, 0, tail.Length);
                return stream.ToArray();
            }
        }
    }
}
