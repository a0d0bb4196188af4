// Stand-in for MCut_Dotnet.MCut_Wrapper_Dotnet (the P/Invoke boundary of the MCut native mesh-boolean library), which is
// not here: the calls are answered by the shared mesh boolean (stubs/MeshBoolean). Meshes come and go as OBJ text (the
// "v x y z" and "f a b c …" lines MCutController and MCutJob write and read), strings handed back are allocated with
// CoTaskMem, which the callers free.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MCut_Dotnet
{
    public static class MCut_Wrapper_Dotnet
    {
        /// <summary>The native progress callback (0..100).</summary>
        public delegate void CSCALLBACK(ref int progress);

        static CSCALLBACK _callback;
        static CancellationTokenSource _cancel = new CancellationTokenSource();

        public static void SetCallback(CSCALLBACK callback) { _callback = callback; }

        /// <summary>Stops the boolean in progress: it ends with an error string.</summary>
        public static void CancelOperation() { _cancel.Cancel(); }

        /// <summary>"1" when the mesh is one piece (its faces joined by shared corners), else "0".</summary>
        public static void IsSingleConnectedComponent(IntPtr objStr, out IntPtr resultStr)
        {
            var mesh = ReadObj(Marshal.PtrToStringAnsi(objStr));
            resultStr = Marshal.StringToCoTaskMemAnsi(mesh.Triangles.Length > 0 && MeshBoolean.Components(mesh).Count == 1 ? "1" : "0");
        }

        /// <summary>How the source mesh lies to the cut mesh, as the native dispatch names it.</summary>
        public static void InOutQuery(IntPtr srcObjStr, IntPtr cutObjStr, bool useImprovedVersion, out IntPtr resultStr)
        {
            string answer;
            try
            {
                var src = ReadObj(Marshal.PtrToStringAnsi(srcObjStr));
                var cut = ReadObj(Marshal.PtrToStringAnsi(cutObjStr));
                switch (MeshBoolean.Relate(src, cut))
                {
                    case MeshBoolean.Relation.Crossing: answer = "MC_DISPATCH_INTERSECTION_TYPE_STANDARD"; break;
                    case MeshBoolean.Relation.FirstInsideSecond: answer = "MC_DISPATCH_INTERSECTION_TYPE_INSIDE_CUTMESH"; break;
                    case MeshBoolean.Relation.SecondInsideFirst: answer = "MC_DISPATCH_INTERSECTION_TYPE_INSIDE_SOURCEMESH"; break;
                    default: answer = "MC_DISPATCH_INTERSECTION_TYPE_NONE"; break;
                }
            }
            catch (Exception e)
            {
                answer = "Error: " + e.Message;
            }
            resultStr = Marshal.StringToCoTaskMemAnsi(answer);
        }

        /// <summary>
        /// The operations opsId names (McutOperationType numbers, comma-separated) of the source by the cut mesh: each
        /// result's connected pieces, one OBJ string each (an empty string for an empty result); or one "Error: …" string.
        /// </summary>
        public static void BooleanOperation(IntPtr srcObjStr, IntPtr cutObjStr, IntPtr opsId, bool useImprovedVersion, out IntPtr resultStrArray, out int resultCount)
        {
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            var results = new List<string>();
            try
            {
                Report(0);
                var src = ReadObj(Marshal.PtrToStringAnsi(srcObjStr));
                var cut = ReadObj(Marshal.PtrToStringAnsi(cutObjStr));
                foreach (var id in Marshal.PtrToStringAnsi(opsId).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    MeshBoolean.Mesh result;
                    switch (int.Parse(id, CultureInfo.InvariantCulture))
                    {
                        case 0: result = MeshBoolean.Perform(src, cut, MeshBoolean.Operation.Difference, Report, token); break;
                        case 1: result = MeshBoolean.Perform(cut, src, MeshBoolean.Operation.Difference, Report, token); break;
                        case 2: result = MeshBoolean.Perform(src, cut, MeshBoolean.Operation.Union, Report, token); break;
                        case 3: result = MeshBoolean.Perform(src, cut, MeshBoolean.Operation.Intersection, Report, token); break;
                        default: throw new ArgumentException("unknown operation " + id);
                    }
                    var pieces = MeshBoolean.Components(result);
                    if (pieces.Count == 0) results.Add(string.Empty);
                    for (int i = 0; i < pieces.Count; i++) results.Add(WriteObj(pieces[i], "result_" + i));
                }
            }
            catch (OperationCanceledException)
            {
                results.Clear();
                results.Add("Error: the boolean operation was cancelled");
            }
            catch (Exception e)
            {
                results.Clear();
                results.Add("Error: " + e.Message);
            }
            resultCount = results.Count;
            resultStrArray = Marshal.AllocCoTaskMem(IntPtr.Size * Math.Max(1, results.Count));
            for (int i = 0; i < results.Count; i++)
                Marshal.WriteIntPtr(resultStrArray, i * IntPtr.Size, Marshal.StringToCoTaskMemAnsi(results[i]));
        }

        static void Report(int progress)
        {
            _callback?.Invoke(ref progress);
        }

        /// <summary>An OBJ text's vertices and faces (a face of more corners is fanned into triangles).</summary>
        static MeshBoolean.Mesh ReadObj(string obj)
        {
            var positions = new List<double>();
            var triangles = new List<int>();
            var corners = new List<int>();
            foreach (var line in (obj ?? string.Empty).Split('\n'))
            {
                var parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "v")
                {
                    for (int k = 1; k <= 3; k++) positions.Add(k < parts.Length ? double.Parse(parts[k], CultureInfo.InvariantCulture) : 0);
                }
                else if (parts[0] == "f")
                {
                    corners.Clear();
                    for (int k = 1; k < parts.Length; k++) corners.Add(int.Parse(parts[k].Split('/')[0], CultureInfo.InvariantCulture) - 1);
                    for (int k = 1; k + 1 < corners.Count; k++) { triangles.Add(corners[0]); triangles.Add(corners[k]); triangles.Add(corners[k + 1]); }
                }
            }
            return new MeshBoolean.Mesh { Positions = positions.ToArray(), Triangles = triangles.ToArray() };
        }

        static string WriteObj(MeshBoolean.Mesh mesh, string name)
        {
            var text = new StringBuilder();
            text.Append("g ").Append(name).Append('\n');
            for (int i = 0; i < mesh.Positions.Length; i += 3)
                text.Append("v ").Append(mesh.Positions[i].ToString("R", CultureInfo.InvariantCulture)).Append(' ')
                    .Append(mesh.Positions[i + 1].ToString("R", CultureInfo.InvariantCulture)).Append(' ')
                    .Append(mesh.Positions[i + 2].ToString("R", CultureInfo.InvariantCulture)).Append('\n');
            for (int t = 0; t < mesh.Triangles.Length; t += 3)
                text.Append("f ").Append(mesh.Triangles[t] + 1).Append(' ').Append(mesh.Triangles[t + 1] + 1).Append(' ').Append(mesh.Triangles[t + 2] + 1).Append('\n');
            return text.ToString();
        }
    }
}
