// Stand-in for OBJExporterAaro (OBJ Exporter asset): writes the meshes of the given filters into one Wavefront OBJ file, in world space,
// an object per filter (v, vn, f lines; x mirrored from Unity's left-handed space, so faces are written backwards).
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class OBJExporterAaro
{
    public static void Export(string exportPath, MeshFilter[] meshFilters)
    {
        var sb = new StringBuilder();
        var inv = CultureInfo.InvariantCulture;
        sb.AppendLine("# Exported mesh");
        int offset = 0;
        foreach (var filter in meshFilters)
        {
            if (filter == null || filter.sharedMesh == null) continue;
            var mesh = filter.sharedMesh;
            var t = filter.transform;
            sb.AppendLine("o " + filter.gameObject.name);
            var vertices = mesh.vertices;
            foreach (var v in vertices)
            {
                var w = t.TransformPoint(v);
                sb.AppendLine(string.Format(inv, "v {0} {1} {2}", -w.x, w.y, w.z));
            }
            var normals = mesh.normals;
            foreach (var n in normals)
            {
                var w = t.TransformDirection(n);
                sb.AppendLine(string.Format(inv, "vn {0} {1} {2}", -w.x, w.y, w.z));
            }
            bool hasNormals = normals.Length == vertices.Length;
            for (int sub = 0; sub < mesh.subMeshCount; sub++)
            {
                var tris = mesh.GetTriangles(sub);
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i] + 1 + offset, b = tris[i + 2] + 1 + offset, c = tris[i + 1] + 1 + offset;
                    sb.AppendLine(hasNormals ? string.Format(inv, "f {0}//{0} {1}//{1} {2}//{2}", a, b, c) : string.Format(inv, "f {0} {1} {2}", a, b, c));
                }
            }
            offset += vertices.Length;
        }
        var directory = Path.GetDirectoryName(Path.GetFullPath(exportPath));
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        File.WriteAllText(exportPath, sb.ToString());
    }
}
