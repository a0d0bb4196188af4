/*
 * Runs one native MCut boolean operation between two meshes serialized as OBJ text. Initialize
 * runs first on the caller's side: it resets the shared state, names the output and exports both
 * inputs to OBJ strings. CustomJob, run by a CustomThreadJobSystem, copies those strings into
 * unmanaged memory and calls the native wrapper. It then parses each returned OBJ string into a
 * TriangleMeshResult, sorts several results, and reports completion to the owner. Results, errors
 * and names live in static members, so every instance shares them and each Initialize discards the
 * previous run's output.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Custom.Tool;
using UnityEngine;

namespace MCut_Dotnet
{
    public class MCutJob : CustomNativeJob
    {
        /// <summary>
        /// Shared by every job and cleared by each Initialize, so results must be read before the
        /// next run starts. A null entry stands for an empty native result.
        /// </summary>
        public static List<TriangleMeshResult> MCutResult { get; private set; } = new List<TriangleMeshResult>();
        private static List<string> _nativeStrResults = new List<string>();
        /// <summary>
        /// Unmanaged ANSI copies of both OBJ strings and the operation id, allocated in CustomJob
        /// and freed once it finishes.
        /// </summary>
        private static IntPtr _srcObjStrPtr;
        private static IntPtr _cutObjStrPtr;
        private static IntPtr _opsIdPtr;

        private static string _srcName;
        private static string _cutName;
        /// <summary>
        /// Key and owner of the run in progress, set by CustomJob and reset by CleanUp.
        /// </summary>
        private static int _key;
        private static CustomThreadJobSystem _owner;

        public string SrcObjStr { get; private set; }
        public string CutObjStr { get; private set; }
        public McutOperationType OpAction { get; private set; }
        public static McutVersionType VersionType { get; private set; }
        public static string ErrorMsg { get; private set; }
        public static string OutputMeshName { get; private set; }

        /// <summary>
        /// Resets the per-run state, including the static results and error text. _srcName,
        /// _cutName and VersionType are not reset here.
        /// </summary>
        private void CleanUp()
        {
            SrcObjStr = string.Empty;
            CutObjStr = string.Empty;
            OutputMeshName = string.Empty;
            MCutResult.Clear();
            ErrorMsg = string.Empty;
            _key = 0;
            _owner = null;

            _nativeStrResults.Clear();
        }

        public void Initialize(GameObject srcGameObject, GameObject cutGameObject, McutOperationType action, McutVersionType versionType)
        {
            CleanUp();
            // The output name is the source name plus "_P", and each result mesh later gets its
            // index appended, as in "Cube_P_0".
            OutputMeshName = srcGameObject.name + "_P";
            SrcObjStr = MeshToObjHelper.ExportToObjStr(srcGameObject);
            CutObjStr = MeshToObjHelper.ExportToObjStr(cutGameObject);
            OpAction = action;
            VersionType = versionType;
        }

        public void Initialize(MCutInput srcMCutInput, MCutInput cutMCutInput, McutOperationType action, McutVersionType versionType)
        {
            CleanUp();

            OutputMeshName = srcMCutInput.ShapeTransform ? srcMCutInput.ShapeTransform.gameObject.name + "_P" : "BooleanJobMesh";

            // Without a transform the name falls back to the vertex count, so an 8-vertex source
            // becomes "UnnamedSrc-8".
            _srcName = srcMCutInput.ShapeTransform ? srcMCutInput.ShapeTransform.name : "UnnamedSrc-" + srcMCutInput.Verts.Count;
            _cutName = cutMCutInput.ShapeTransform ? cutMCutInput.ShapeTransform.name : "UnnamedCut-" + cutMCutInput.Verts.Count;

            SrcObjStr = MeshToObjHelper.ExportToObjStr(srcMCutInput);
            CutObjStr = MeshToObjHelper.ExportToObjStr(cutMCutInput);
            OpAction = action;
            VersionType = versionType;

            // Both debug paths share one time stamp of hours, minutes, seconds and milliseconds,
            // so a source can be matched with its cut.
            string timeString = System.DateTime.Now.ToString("HH-mm-ss.fff");
            var srcFilePath = Path.Combine(MCutHelper.MCutDebugObjectPath, $"{timeString}_{_srcName}.obj");
            var cutFilePath = Path.Combine(MCutHelper.MCutDebugObjectPath, $"{timeString}_{_cutName}.obj");

            MCutHelper.ExportWinDebugFileThreadSafe(srcFilePath, SrcObjStr);
            MCutHelper.ExportWinDebugFileThreadSafe(cutFilePath, CutObjStr);
        }

        public override void CustomJob(object state, int key, CustomThreadJobSystem owner)
        {
            _key = key;
            _owner = owner;

            // The state must be a boxed CancellationToken. A cancellation seen here is reported to
            // the owner, and the method returns before any unmanaged memory is allocated.
            var cts = (System.Threading.CancellationToken)state;

            if (cts.IsCancellationRequested)
            {
                owner.OnCancelRequested(key);
                return;
            }

            int strCount = 0;
            IntPtr unPtrStr = IntPtr.Zero;

            string[] arrStr = null;

            // The native call receives the operation as the decimal text of the enum's integer
            // value, plus a flag that is set only for ImprovedV1.
            bool useImprovedResult = VersionType == McutVersionType.ImprovedV1;
            _srcObjStrPtr = Marshal.StringToHGlobalAnsi(SrcObjStr);
            _cutObjStrPtr = Marshal.StringToHGlobalAnsi(CutObjStr);
            _opsIdPtr = Marshal.StringToHGlobalAnsi(((int)OpAction).ToString());

            try
            {
                MCut_Wrapper_Dotnet.BooleanOperation(_srcObjStrPtr, _cutObjStrPtr, _opsIdPtr, useImprovedResult, out unPtrStr, out strCount);

                //get the objs output from native code + parse into a string
                MCutHelper.MarshalUnmananagedStrArray2ManagedStrArray(unPtrStr, strCount, out arrStr);

                int arrStrCount = arrStr?.Length ?? 0;

                // A null or empty array, or a single string containing "Error", sets ErrorMsg and
                // adds no results; otherwise each string is parsed as OBJ.
                if (arrStr == null)
                {
                    ErrorMsg = "Error: Return empty result - Check debug log";
                }
                else if (arrStr.Length == 0)
                {
                    ErrorMsg = "Error: Return empty string array - Check debug log";
                }
                else if (arrStr.Length == 1 && arrStr[0].Contains("Error"))
                {
                    ErrorMsg += arrStr[0];
                }
                else
                {
                    // Cancellation is checked again before parsing. The exception lands in the
                    // catch below, where its message is appended to ErrorMsg.
                    if (MCutController.IsCancelling)
                        throw new InvalidOperationException($"Warning: Mcut job has been cancelled");

                    //process the result into unity mesh
                    for (int i = 0; i < arrStr.Length; i++)
                    {
                        // A single empty string is kept as one null result.
                        if (arrStr.Length == 1 && string.IsNullOrEmpty(arrStr[0]))
                        {
                            TriangleMeshResult tempMeshResult = null;
                            MCutResult.Add(tempMeshResult);
                        }
                        else
                        {
                            MCutHelper.ExportWinDebugFileThreadSafe(Path.Combine(MCutHelper.MCutDebugObjectPath, $"{_srcName}_{_cutName}_OperationResult_{i}.obj"), arrStr[i]);
                            var boolMeshResult = ObjToMeshHelper.LoadFromString(arrStr[i]);
                            boolMeshResult.meshName = OutputMeshName + "_" + i;
                            MCutResult.Add(boolMeshResult);
                        }
                    }

                    // Results are sorted only when there are several and a version above None is
                    // selected. A sort failure becomes ErrorMsg, and the sorted list is kept.
                    if (MCutResult.Count > 1)
                    {
                        if (VersionType > McutVersionType.None)
                        {
                            //in this case, we perform sorting first
                            if (!MCutHelper.SortMeshQueue(MCutResult, out var sortError))
                            {
                                ErrorMsg = sortError;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message and stack trace are appended, so earlier error text is kept.
                ErrorMsg = ErrorMsg + e.Message + System.Environment.NewLine + e.StackTrace;
            }

            // The unmanaged strings are freed after the try/catch, whether the native call
            // succeeded or threw. The owner is told the job completed even on error, so callers
            // check ErrorMsg.
            Marshal.FreeHGlobal(_srcObjStrPtr);
            Marshal.FreeHGlobal(_cutObjStrPtr);
            Marshal.FreeHGlobal(_opsIdPtr);

            owner.OnCompleteRequest(key);
        }
    }
}
