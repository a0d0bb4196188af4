// Stand-in for g3.StandardMeshReader (geometry3Sharp): reads binary STL (and ASCII STL) from a stream, welding vertices at the same position, as g3's STL reader does by default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace g3
{
    public class StandardMeshReader
    {
        public static DMesh3 ReadMesh(Stream stream, string sExtension)
        {
            if (!string.Equals(sExtension, "stl", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("StandardMeshReader: format '" + sExtension + "' is not supported");
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var data = ms.ToArray();
            var corners = IsAscii(data) ? ReadAscii(data) : ReadBinary(data);
            var mesh = new DMesh3();
            var weld = new Dictionary<(float, float, float), int>();
            for (int i = 0; i + 2 < corners.Count; i += 3)
            {
                int a = Weld(mesh, weld, corners[i]), b = Weld(mesh, weld, corners[i + 1]), c = Weld(mesh, weld, corners[i + 2]);
                mesh.AppendTriangle(a, b, c);
            }
            return mesh;
        }

        static int Weld(DMesh3 mesh, Dictionary<(float, float, float), int> weld, (float, float, float) p)
        {
            if (!weld.TryGetValue(p, out int id)) { id = mesh.AppendVertex(new Vector3d(p.Item1, p.Item2, p.Item3)); weld[p] = id; }
            return id;
        }

        static bool IsAscii(byte[] data)
        {
            if (data.Length < 84) return data.Length >= 5 && Encoding.ASCII.GetString(data, 0, 5) == "solid";
            uint count = BitConverter.ToUInt32(data, 80);
            if (84 + count * 50L == data.Length) return false;
            return Encoding.ASCII.GetString(data, 0, 5) == "solid";
        }

        static List<(float, float, float)> ReadBinary(byte[] data)
        {
            var r = new List<(float, float, float)>();
            if (data.Length < 84) return r;
            uint count = BitConverter.ToUInt32(data, 80);
            for (long t = 0; t < count && 84 + (t + 1) * 50 <= data.Length; t++)
            {
                int o = (int)(84 + t * 50 + 12);
                for (int k = 0; k < 3; k++, o += 12)
                    r.Add((BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8)));
            }
            return r;
        }

        static List<(float, float, float)> ReadAscii(byte[] data)
        {
            var r = new List<(float, float, float)>();
            foreach (var line in Encoding.ASCII.GetString(data).Split('\n'))
            {
                var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 4 && parts[0] == "vertex")
                    r.Add((float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture)));
            }
            return r;
        }
    }
}
