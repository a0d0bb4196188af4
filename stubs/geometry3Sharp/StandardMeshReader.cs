// Stand-in for g3.StandardMeshReader (geometry3Sharp): reads binary STL (and ASCII STL) from a stream, welding vertices at the same position, as g3's STL reader does by default; and OBJ (its v and f lines; polygons as fans).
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
            if (string.Equals(sExtension, "obj", StringComparison.OrdinalIgnoreCase))
                return ReadObj(stream);
            // Only obj and stl are read here, and any other extension throws, OFF included,
            // although g3 can read OFF files.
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

        static DMesh3 ReadObj(Stream stream)
        {
            var mesh = new DMesh3();
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 4 && parts[0] == "v")
                        mesh.AppendVertex(new Vector3d(double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture), double.Parse(parts[3], CultureInfo.InvariantCulture)));
                    else if (parts.Length >= 4 && parts[0] == "f")
                    {
                        var ids = new int[parts.Length - 1];
                        for (int i = 1; i < parts.Length; i++)
                        {
                            int v = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                            ids[i - 1] = v < 0 ? mesh.VertexCount + v : v - 1;
                        }
                        for (int i = 1; i + 1 < ids.Length; i++) mesh.AppendTriangle(ids[0], ids[i], ids[i + 1]);
                    }
                }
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
