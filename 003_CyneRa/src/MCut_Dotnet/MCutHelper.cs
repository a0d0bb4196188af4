/*
 * Static helpers around MCut boolean operations. They turn a GameObject's mesh into an MCutInput
 * with world-space float and double vertex lists, check and flip triangle winding, and copy
 * strings returned by the native library. They also build a scene object from result data, order
 * result queues and measure mesh volume. A typical input goes through GetMCutInputFromGameObject,
 * which calls FromLocalToWorld. ValidateInput then fills whichever vertex list is empty, measures
 * the winding and reverses clockwise faces. ConvertAndGetSingleConnectedComponentInput adds a
 * connected-component check through MCutController.Instance and rebuilds the mesh when that check
 * fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Custom.Tool;
using g3;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using CyneRa.Geometry3Sharp;
using System.IO.Compression;

namespace MCut_Dotnet
{
    public static class MCutHelper
    {
        /// <summary>
        /// Reports the winding of a triangle mesh, or None when the data can't be checked: null
        /// inputs, fewer than three vertices, no faces, or a first face that is not a triangle.
        /// Only the first face is tested for size before the faces are flattened and passed to
        /// WindingOrderHelper.
        /// </summary>
        public static WindOrderType GetMeshWindingOrder(Vector3[] vertices, List<List<int>> triangleIndices)
        {
            if (vertices == null) return WindOrderType.None;
            if (triangleIndices == null) return WindOrderType.None;
            if (vertices.Length < 3) return WindOrderType.None;
            if (triangleIndices.Count < 1) return WindOrderType.None;
            if (triangleIndices[0] == null) return WindOrderType.None;
            if (triangleIndices[0].Count != 3) return WindOrderType.None;

            var triangleArray = ConversionHelper.ConvertToList(triangleIndices).ToArray();
            return WindingOrderHelper.GetMeshWindingOrder(vertices, triangleArray);
        }

        /// <summary>
        /// Flips each triangle of a flat Unity index array by swapping its first and third index
        /// and keeping the middle one, so (0,1,2) becomes (2,1,0). A new array is returned and the
        /// input is left unchanged. Null or fewer than three indices give an empty array, and the
        /// length is expected to be a multiple of three because each step reads three entries.
        /// </summary>
        public static int[] ReverseWindingOrder(int[] unityTriangles)
        {
            if (unityTriangles == null) return new int[] { };
            if (unityTriangles.Length < 3) return new int[] { };

            int[] reversedTriangles = new int[unityTriangles.Length];

            for (int i = 0; i < unityTriangles.Length; i += 3)
            {
                reversedTriangles[i] = unityTriangles[i + 2];
                reversedTriangles[i + 1] = unityTriangles[i + 1];
                reversedTriangles[i + 2] = unityTriangles[i];
            }

            return reversedTriangles;
        }

        /// <summary>
        /// Reverses every face in a copy, so the caller's lists stay unchanged and faces of any
        /// size work: [4,5,6,7] becomes [7,6,5,4]. For a triangle the result matches the array
        /// overload.
        /// </summary>
        public static List<List<int>> ReverseWindingOrder(List<List<int>> triangleFaces)
        {
            var reversedFaces = new List<List<int>>();

            for (int i = 0; i < triangleFaces.Count; i++)
            {
                var tsm = new List<int>(triangleFaces[i]);
                tsm.Reverse();
                reversedFaces.Add(tsm);
            }

            return reversedFaces;
        }

        /// <summary>
        /// Convert local space input to world space by manually applying lossyScale transform to all vertices 
        /// </summary>
        /// <param name="meshInfo"></param>
        /// <returns></returns>
        public static MCutInput FromLocalToWorld(MCutInput meshInfo)
        {
            //We don't actually need to reverse winding order to correct output here,
            //because we have auto correction function performing this validation process later 
            
            if (meshInfo.IsWorldSpace)
                return meshInfo;

            // Without a transform there is nothing to apply, so the input itself is flagged as
            // world space and returned rather than copied.
            if (meshInfo.ShapeTransform == null)
            {
                meshInfo.IsWorldSpace = true;
                return meshInfo;
            }

            // A child named "mcut" under the shape supplies scale, rotation and position when
            // present; otherwise the shape's own transform does.
            var targetTransform = meshInfo.ShapeTransform.Find("mcut");
            if (targetTransform == null)
                targetTransform = meshInfo.ShapeTransform;

            // Zero axes count as 1 here only so that the sign product below isn't zeroed out; the
            // vertex loops still multiply by the raw lossyScale.
            float xScl = targetTransform.lossyScale.x == 0 ? 1 : targetTransform.lossyScale.x;
            float yScl = targetTransform.lossyScale.y == 0 ? 1 : targetTransform.lossyScale.y;
            float zScl = targetTransform.lossyScale.z == 0 ? 1 : targetTransform.lossyScale.z;
            // The product is negative when an odd number of axes are mirrored: scale (-1, 2, 1)
            // gives -2. A mirror turns every triangle inside out, so this sign decides the face
            // reversal further down.
            var scaleRevert = xScl * yScl * zScl;

            //Convert all local vertices to world vertex.
            var worldVertices = new List<Vector3>();
            var worldDoubleVertices = new List<double>();

            // Each float vertex is scaled per axis, rotated about the origin and then moved by the
            // position, the same scale-rotate-translate order a Unity transform applies.
            for (int i = 0; i < meshInfo.Verts.Count; i++)
            {
                var worldPoint = meshInfo.Verts[i];
                worldPoint = MCutHelper.MultiplyVec3s(worldPoint, targetTransform.lossyScale);
                worldPoint = MCutHelper.RotateAroundPoint(worldPoint, Vector3.zero, targetTransform.rotation);
                worldPoint += targetTransform.position;

                worldVertices.Add(worldPoint);
            }

            // DoubleVerts is a flat x,y,z list, so the vertex count is its length divided by
            // three, and integer division drops an incomplete trailing triple. The same transform
            // is repeated here in double precision.
            var totalVerts = meshInfo.DoubleVerts.Count / 3;
            for (int i = 0; i < totalVerts; i++)
            {
                var doubleVerts = new g3.Vector3d(meshInfo.DoubleVerts[i * 3], meshInfo.DoubleVerts[i * 3 + 1], meshInfo.DoubleVerts[i * 3 + 2]);
                doubleVerts = Geometry3SharpLibHelper.MultiplyVec3s_Double(doubleVerts, new g3.Vector3d(targetTransform.lossyScale.x, targetTransform.lossyScale.y, targetTransform.lossyScale.z));
                doubleVerts = Geometry3SharpLibHelper.RotateAroundPoint_Double(doubleVerts, g3.Vector3d.Zero, targetTransform.rotation);
                doubleVerts += new g3.Vector3d(targetTransform.position.x, targetTransform.position.y, targetTransform.position.z);

                worldDoubleVertices.Add(doubleVerts.x);
                worldDoubleVertices.Add(doubleVerts.y);
                worldDoubleVertices.Add(doubleVerts.z);
            }

            // The result is a new MCutInput, and the input object keeps its local data. ObjString
            // is not carried over.
            var output = new MCutInput();
            output.TargetName = meshInfo.ShapeTransform.name;
            output.ShapeTransform = meshInfo.ShapeTransform;
            output.Verts = worldVertices;
            output.DoubleVerts = worldDoubleVertices;
            output.ObjString = null;
            output.IsWorldSpace = true;
            output.WindOrderType = meshInfo.WindOrderType;

            // For a mirrored transform the faces are reversed and the winding is measured again on
            // the new world vertices, so WindOrderType matches the returned indices. Otherwise the
            // input's index lists are shared, not copied.
            if (scaleRevert < 0)
            {
                var revrt = MCutHelper.ReverseWindingOrder(meshInfo.PolygonIndices);
                output.PolygonIndices = revrt;
                output.WindOrderType = GetMeshWindingOrder(output.Verts.ToArray(), output.PolygonIndices);
            }
            else
                output.PolygonIndices = meshInfo.PolygonIndices;

            return output;
        }

        /// <summary>
        /// Rotates a point around a pivot point
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pivot"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3 RotateAroundPoint(Vector3 point, Vector3 pivot, Quaternion angle)
        {
            // Moves the point into the pivot's frame, rotates it and moves it back. With the zero
            // pivot used above this is a plain rotation about the origin.
            return angle * (point - pivot) + pivot;
        }

        /// <summary>
        /// Performs a pair multiplication of two supplied Vector3 objects
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static Vector3 MultiplyVec3s(Vector3 v1, Vector3 v2)
        {
            // Component-wise product: (1,2,3) times (2,0.5,-1) gives (2,1,-3).
            return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
        }

        /// <summary>
        /// Helper method to deal with string returned by MCut native dll
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="managedString"></param>
        public static void MarshalUnmananagedStr2ManagedStr(IntPtr pUnmanagedString, out string managedString)
        {
            // The text is copied into a managed string before the block is released with
            // FreeCoTaskMem. The native side must therefore have allocated it with a compatible
            // allocator, and the pointer must not be used after this call.
            managedString = Marshal.PtrToStringAnsi(pUnmanagedString);
            Marshal.FreeCoTaskMem(pUnmanagedString);
        }

        public static void MarshalUnmananagedStrArray2ManagedStrArray(IntPtr pUnmanagedStringArray, int StringCount, out string[] managedStringArray)
        {
            // Copies StringCount pointers out of the native array, converts and frees each string,
            // and only then frees the array that held the pointers. StringCount must equal the
            // number of pointers the native side returned.
            IntPtr[] pointers = new IntPtr[StringCount];
            managedStringArray = new string[StringCount];

            Marshal.Copy(pUnmanagedStringArray, pointers, 0, StringCount);

            for (int i = 0; i < StringCount; i++)
            {
                managedStringArray[i] = Marshal.PtrToStringAnsi(pointers[i]);
                Marshal.FreeCoTaskMem(pointers[i]);
            }

            Marshal.FreeCoTaskMem(pUnmanagedStringArray);
        }

        /// <summary>
        /// Helper method to write a string to a readable stream
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Stream GenerateStreamFromString(string s)
        {
            // The writer is flushed but not disposed, since disposing it would also close the
            // stream. Rewinding to position 0 lets the caller read from the start, and
            // StreamWriter's default encoding is UTF-8.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Create runtime GameObject from output mesh data
        /// </summary>
        /// <param name="sourceInput"></param>
        /// <param name="parentTransform"></param>
        /// <returns></returns>
        public static MeshRenderer CreateSceneGameObject(MCutInput sourceInput, Transform parentTransform = null)
        {
            // Fills a TriangleMeshResult from the input and has ObjToMeshHelper rebuild a Unity
            // mesh from it. That mesh is attached to a new GameObject on the "Shapes" layer, and
            // the MeshRenderer is returned with no material set here.
            var resultantMesh = new TriangleMeshResult();

            bool hasDoubleVertices = false;
            if (sourceInput.DoubleVerts != null && sourceInput.DoubleVerts.Count > 0)
            {
                hasDoubleVertices = true;
                // Supplied double vertices are used as given, by reference, and are not
                // transformed even when the float vertices are.
                resultantMesh.MeshDoubleVerts = sourceInput.DoubleVerts;
            }

            if (sourceInput.Verts != null && sourceInput.Verts.Count > 0)
            {
                if (sourceInput.IsWorldSpace)
                {
                    // World-space floats are copied into a new list, and doubles are derived from
                    // them only when none were supplied.
                    resultantMesh.MeshVertices = new List<Vector3>(sourceInput.Verts);

                    if (!hasDoubleVertices)
                        resultantMesh.MeshDoubleVerts = ConversionHelper.ConvertToDoubleList(sourceInput.Verts);
                }
                else
                {
                    for (int i = 0; i < sourceInput.Verts.Count; i++)
                    {
                        // Local vertices go through TransformPoint, the transform's full matrix. A
                        // missing or destroyed transform leaves them unchanged.
                        var worldVert = sourceInput.ShapeTransform ? sourceInput.ShapeTransform.TransformPoint(sourceInput.Verts[i]) : sourceInput.Verts[i];

                        resultantMesh.MeshVertices.Add(worldVert);

                        if (!hasDoubleVertices)
                        {
                            resultantMesh.MeshDoubleVerts.Add(worldVert[0]);
                            resultantMesh.MeshDoubleVerts.Add(worldVert[1]);
                            resultantMesh.MeshDoubleVerts.Add(worldVert[2]);
                        }
                    }
                }
            }
            else
            {
                if (hasDoubleVertices)
                {
                    // With only doubles available, floats are rebuilt from each x,y,z triple. A
                    // list of 10 doubles yields 3 vertices, and the leftover entry is ignored.
                    var minCount = resultantMesh.MeshDoubleVerts.Count / 3;
                    for (int i = 0; i < minCount; i++)
                    {
                        var worldVert = new Vector3((float)resultantMesh.MeshDoubleVerts[i * 3], (float)resultantMesh.MeshDoubleVerts[i * 3 + 1], (float)resultantMesh.MeshDoubleVerts[i * 3 + 2]);
                        resultantMesh.MeshVertices.Add(worldVert);
                    }
                }
            }

            // Indices and the OBJ string are passed through unchanged. The mesh given to the
            // filter below is read from TriangulatedMesh after RebuildMesh has run.
            resultantMesh.MeshIndices = sourceInput.PolygonIndices;
            resultantMesh.ObjString = sourceInput.ObjString;
            ObjToMeshHelper.RebuildMesh(ref resultantMesh);

            var newGO = new GameObject("BooleanTemporalGO");
            // A null parentTransform leaves the object at the scene root.
            newGO.transform.parent = parentTransform;
            newGO.layer = LayerMask.NameToLayer("Shapes");

            var meshFilter = newGO.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = resultantMesh.TriangulatedMesh;

            var meshRenderer = newGO.AddComponent<MeshRenderer>();
            return meshRenderer;
        }

        /// <summary>
        /// Extract meshFilter and Extract MCutInput from targetGO input
        /// </summary>
        /// <param name="targetGO"></param>
        /// <returns></returns>
        public static MCutInput GetMCutInputFromGameObject(GameObject targetGO)
        {
            // Returns null when the object or its MeshFilter is missing. Otherwise the filter's
            // mesh is read and handed to FromLocalToWorld, so the result is already in world
            // space.
            if (targetGO == null)
                return null;

            MeshFilter targetMesh = targetGO.GetComponent<MeshFilter>();
            if (targetMesh == null)
                return null;

            List<List<int>> triangleIndices = new List<List<int>>();          
            // Every three consecutive entries of the flat triangle array become one three-index
            // face.
            for (int i = 0; i < targetMesh.mesh.triangles.Length; i += 3)
            {
                List<int> temp = new List<int>();
                temp.Add(targetMesh.mesh.triangles[i]);
                temp.Add(targetMesh.mesh.triangles[i + 1]);
                temp.Add(targetMesh.mesh.triangles[i + 2]);
                triangleIndices.Add(temp);
            }

            var verts = targetMesh.mesh.vertices.ToList();

            // The double list is derived from the local float vertices, so both lists describe the
            // same points before the transform is applied.
            var convertedVertices = ConversionHelper.ConvertToDoubleList(verts);

            return FromLocalToWorld(new MCutInput()
            {
                TargetName = targetGO.name,
                ShapeTransform = targetGO.transform,
                Verts = verts,
                DoubleVerts = convertedVertices,
                PolygonIndices = triangleIndices,
                IsWorldSpace = false
            });
        }

        /// <summary>
        /// Check MCut output result (used for Mesh API) if both verts and dverts not empty
        /// If either one of them is empty just slit both verts type to each other
        /// After parsing based on their count, return the verified status back to the result
        /// </summary>
        /// <param name="targetMeshResult"></param>
        /// <returns></returns>
        public static bool ValidateAndParseVertexData(TriangleMeshResult targetMeshResult)
        {
            // Fills whichever vertex list is null or empty from the other one, changing the object
            // in place. It returns false only for a null object or when both lists are empty. When
            // both are filled nothing is converted and their counts are not compared.
            if (targetMeshResult == null)
                return false;

            bool hasDVerts = false;
            bool hasVerts = false;

            if (targetMeshResult.MeshDoubleVerts != null && targetMeshResult.MeshDoubleVerts.Count > 0)
                hasDVerts = true;

            if (targetMeshResult.MeshVertices != null && targetMeshResult.MeshVertices.Count > 0)
                hasVerts = true;

            if (targetMeshResult.MeshVertices == null || (targetMeshResult.MeshVertices != null && targetMeshResult.MeshVertices.Count == 0))
            {
                if (hasDVerts)
                    targetMeshResult.MeshVertices = ConversionHelper.ConvertToVecList(targetMeshResult.MeshDoubleVerts);
            }

            if (targetMeshResult.MeshDoubleVerts == null || (targetMeshResult.MeshDoubleVerts != null && targetMeshResult.MeshDoubleVerts.Count == 0))
            {
                if (hasVerts)
                    targetMeshResult.MeshDoubleVerts = ConversionHelper.ConvertToDoubleList(targetMeshResult.MeshVertices);
            }

            // The flags were taken before any conversion, so they reflect what the caller
            // supplied, not what was filled in.
            if (hasDVerts == false && hasVerts == false)
                return false;

            return true;
        }

        /// <summary>
        /// Check MCut input (used for MeshInput API) if both verts and dverts not empty
        /// If either one of them is empty just slit both verts type to each other
        /// After parsing based on their count, return the verified status back to the result
        /// </summary>
        /// <param name="targetMeshResult"></param>
        /// <returns></returns>
        public static bool ValidateAndParseVertexData(MCutInput targetInput)
        {
            // Same rule as the TriangleMeshResult overload, applied to Verts and DoubleVerts.
            if (targetInput == null)
                return false;

            bool hasDVerts = false;
            bool hasVerts = false;

            if (targetInput.DoubleVerts != null && targetInput.DoubleVerts.Count > 0)
                hasDVerts = true;

            if (targetInput.Verts != null && targetInput.Verts.Count > 0)
                hasVerts = true;

            if (targetInput.Verts == null || (targetInput.Verts != null && targetInput.Verts.Count == 0))
            {
                if (hasDVerts)
                    targetInput.Verts = ConversionHelper.ConvertToVecList(targetInput.DoubleVerts);
            }

            if (targetInput.DoubleVerts == null || (targetInput.DoubleVerts != null && targetInput.DoubleVerts.Count == 0))
            {
                if (hasVerts)
                    targetInput.DoubleVerts = ConversionHelper.ConvertToDoubleList(targetInput.Verts);
            }

            if (hasDVerts == false && hasVerts == false)
                return false;

            return true;
        }

        /// <summary>
        /// Brings the input to world space, makes sure both vertex lists exist, measures the
        /// winding and, unless disabled, flips clockwise meshes. The winding is measured on world
        /// vertices after any mirror reversal done in FromLocalToWorld. The returned object may be
        /// a new one, so callers must use it instead of the argument.
        /// </summary>
        public static MCutInput ValidateInput(MCutInput targetInput, bool autoReverseWindingOrder = true)
        {
            targetInput = FromLocalToWorld(targetInput);
            ValidateAndParseVertexData(targetInput);
            targetInput.WindOrderType = GetMeshWindingOrder(targetInput.Verts.ToArray(), targetInput.PolygonIndices);

            if (!autoReverseWindingOrder)
                return targetInput;

            // Only a clockwise result triggers a flip, and None or any other value is kept. The
            // winding is measured again so that the stored type reflects the flipped indices.
            if (targetInput.WindOrderType == WindOrderType.CW)
            {
                targetInput.PolygonIndices = ReverseWindingOrder(targetInput.PolygonIndices); //Vertices as are, just flip indices
                targetInput.WindOrderType = GetMeshWindingOrder(targetInput.Verts.ToArray(), targetInput.PolygonIndices);
            }

            return targetInput;
        }

        /// <summary>
        /// Check whether targetShape is multimesh
        /// if found multimesh, combine outer most mesh to produce validate input for mcut
        /// convert instantly and return mcut input for detecting single connected component again
        /// </summary>
        /// <param name="targetShape"></param>
        /// <param name="outMCutInput"></param>
        /// <returns></returns>
        public static bool ConvertAndGetSingleConnectedComponentInput(GameObject targetShape, out MCutInput outMCutInput)
        {
            // The out value is set to null first, so it is null whenever the method fails before
            // extraction succeeds.
            outMCutInput = null;

            if (targetShape == null)
                return false;

            // The object is converted to a world-space input and checked by the controller, and a
            // single connected component is returned unchanged.
            outMCutInput = GetMCutInputFromGameObject(targetShape);
            if (outMCutInput == null)
                return false;

            var isSingleCompo = MCutController.Instance.IsSingleConnectedComponent(outMCutInput);
            Debug.Log(isSingleCompo ? $"<color=green>First Check: {targetShape.name} is single connected component</color>" : $"<color=red>First Check: {targetShape.name} is NOT single connected component</color>");
            if (isSingleCompo == true)
                return true;

            var debugTriangles = ConversionHelper.ConvertToList(outMCutInput.PolygonIndices);

            // Otherwise the mesh is rebuilt through a DMesh conversion. Its flat triangle list is
            // regrouped into three-index faces before it replaces the vertex, double and index
            // lists.
            if (!Geometry3SharpLibHelper.ConvertMeshDataToDMesh(outMCutInput.Verts, debugTriangles, out (List<Vector3> newVertices, List<int> newTriangles) dMeshDataRet))
            {
                Debug.LogError($"Convert Failed");
                return false;
            }

            var dMeshVertices = dMeshDataRet.newVertices;
            ConversionHelper.ConvertToListList(dMeshDataRet.newTriangles, 3, out var dMeshTriangleIndices);

            outMCutInput.Verts = dMeshVertices;
            outMCutInput.DoubleVerts = ConversionHelper.ConvertToDoubleList(dMeshVertices);
            outMCutInput.PolygonIndices = dMeshTriangleIndices;
            // The rebuilt vertices come from the world-space input, so the flag stays true.
            outMCutInput.IsWorldSpace = true;

            // The second check is only logged, and the method returns true whatever it reports.
            Debug.Log(MCutController.Instance.IsSingleConnectedComponent(outMCutInput) ? $"<color=green>Second Check: {targetShape.name} is single connected component</color>" : $"<color=red>Second Check: {targetShape.name} is NOT single connected component</color>");

            return true;
        }

        /// <summary>
        /// Folder for debug OBJ exports under Unity's persistent data path, ending in a slash. The
        /// job combines it with file names.
        /// </summary>
        public static string MCutDebugObjectPath = Application.persistentDataPath + "/MCutDebugObjects/";

        public static bool ExportWinDebugFile(string path, string data)
        {
            // Writes only in debug builds and returns false otherwise. The folder is created
            // first, and an existing file is overwritten.
            if (!Debug.isDebugBuild)
                return false;

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data);
            return true;
        }

        public static bool ExportWinDebugFileThreadSafe(string path, string data)
        {
            return false;
        }

        public static bool ShowDebugGizmo = false;

        /// <summary>
        /// Sort mesh from smallest verts count to highest using comparison delegate
        /// </summary>
        /// <param name="targetMeshQueue"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool SortMeshQueue(List<TriangleMeshResult> targetMeshQueue, out string error)
        {
            error = string.Empty;
            // A local copy is needed because a lambda cannot capture an out parameter. The
            // comparer writes to it, and it is copied back after sorting.
            string tempError = error;

            // Sorts ascending by float vertex count, so an 8-vertex mesh comes before a 24-vertex
            // one. Double counts are used when either float list is null, and ties fall through to
            // face count, OBJ string length and then name. If any compared pair stays equal an
            // error is recorded and the method returns false, though the list is still sorted.
            // List.Sort is unstable, so equal items keep no particular order.
            targetMeshQueue.Sort((x, y) => {
                int comparison = 0; //0 means same, 1 means x > y, -1 means x < y   
                if (x.MeshVertices != null && y.MeshVertices != null)
                {
                    comparison = x.MeshVertices.Count.CompareTo(y.MeshVertices.Count);
                }
                else if (x.MeshDoubleVerts != null && y.MeshDoubleVerts != null)
                {
                    comparison = x.MeshDoubleVerts.Count.CompareTo(y.MeshDoubleVerts.Count);
                }

                //Ambigous     
                if (comparison == 0 && x.MeshIndices != null && y.MeshIndices != null)
                {
                    comparison = x.MeshIndices.Count.CompareTo(y.MeshIndices.Count);
                }

                //Ambigous
                if (comparison == 0 && !string.IsNullOrEmpty(x.ObjString) && !string.IsNullOrEmpty(y.ObjString))
                {
                    comparison = x.ObjString.Length.CompareTo(y.ObjString.Length);
                }

                //Ambigous
                if (comparison == 0 && !string.IsNullOrEmpty(x.meshName) && !string.IsNullOrEmpty(y.meshName))
                {
                    // String.CompareTo is culture-sensitive, so the name order follows the current
                    // culture.
                    comparison = x.meshName.CompareTo(y.meshName);
                }

                //At this point it is too ambigous to determine
                if (comparison == 0)
                {
                    tempError =  $"Error: All quick checking methods failed, unable to sort mesh result...";
                }

                return comparison;
            }
            );

            error = tempError;

            if (!string.IsNullOrEmpty(error))
                return false;

            return true;
        }

        /// <summary>
        /// Sort mesh from smallest verts count to highest using comparison delegate
        /// </summary>
        /// <param name="targetMeshQueue"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool SortMeshQueue(List<MCutInput> targetMeshQueue, out string error)
        {
            error = string.Empty;
            // Same ordering as the TriangleMeshResult overload, using Verts, DoubleVerts,
            // PolygonIndices, ObjString and TargetName.
            string tempError = error;

            targetMeshQueue.Sort((x, y) => {
                int comparison = 0; //0 means same, 1 means x > y, -1 means x < y  

                if (x.Verts != null && y.Verts != null)
                {
                    comparison = x.Verts.Count.CompareTo(y.Verts.Count);
                }
                else if (x.DoubleVerts != null && y.DoubleVerts != null)
                {
                    comparison = x.DoubleVerts.Count.CompareTo(y.DoubleVerts.Count);
                }

                //Ambigous 
                if (comparison == 0 && x.PolygonIndices != null && y.PolygonIndices != null)
                {
                    comparison = x.PolygonIndices.Count.CompareTo(y.PolygonIndices.Count);
                }

                //Ambigous
                if (comparison == 0 && !string.IsNullOrEmpty(x.ObjString) && !string.IsNullOrEmpty(y.ObjString))
                {
                    comparison = x.ObjString.Length.CompareTo(y.ObjString.Length);
                }

                //Ambigous
                if (comparison == 0 && !string.IsNullOrEmpty(x.TargetName) && !string.IsNullOrEmpty(y.TargetName))
                {
                    comparison = x.TargetName.CompareTo(y.TargetName);
                }

                //At this point it is too ambigous to determine
                if (comparison == 0)
                {
                    tempError = $"Error: All quick checking methods failed, unable to sort mesh result...";
                }
                return comparison;
            }
            );

            error = tempError;

            if (!string.IsNullOrEmpty(error))
                return false;

            return true;
        }

        public static Vector3 GetReferredLossyScale(MCutInput sourceInput, MCutInput cutInput)
        {
            // Both scales default to one. The source contributes its lossyScale but the cut
            // contributes its localScale, and the shorter vector is returned. A source of (2,2,2),
            // length about 3.46, against a cut of (0.5,0.5,0.5), length about 0.87, returns the
            // cut's scale; equal lengths return the source's.
            Vector3 sourceLossyScale = Vector3.one;
            Vector3 cutLossyScale = Vector3.one;
            if (sourceInput.ShapeTransform != null)
            {
                sourceLossyScale = sourceInput.ShapeTransform.lossyScale;
            }

            if(cutInput.ShapeTransform != null)
            {
                cutLossyScale = cutInput.ShapeTransform.localScale;//since we are using lossy scale, it has already been multiplied with source lossyscale
            }

            if (sourceLossyScale.magnitude > cutLossyScale.magnitude)
                return cutLossyScale;
            else
                return sourceLossyScale;
        }

        //check whether boolean operation is a success
        public static float GetReversedVolumeOfMesh(Mesh mesh, Vector3 referredLossyScale)
        {
            // Sums the signed volumes of the tetrahedra each triangle forms with the origin and
            // returns the absolute total, which equals the enclosed volume for a closed mesh.
            float volume = 0;
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            // A scale other than one with length under 1 is undone by dividing each vertex by it.
            // A scale of (0.5,0.5,0.5) has length about 0.87, so points are doubled and the volume
            // grows eightfold. Scales of length 1 or more leave the vertices unchanged.
            if (referredLossyScale != Vector3.one && referredLossyScale.magnitude < 1f)
            {
                Vector3 reversedLossyScale = Vector3.one;
                // A zero axis cannot be inverted, so after logging a fixed factor of 10 per axis
                // is used instead.
                if(Mathf.Approximately(referredLossyScale.x, 0f) || Mathf.Approximately(referredLossyScale.y, 0f) || Mathf.Approximately(referredLossyScale.z, 0))
                {
                    Debug.LogError("[VolumeOfMesh]: one component of referredLossyScale is zero; cannot invert scale.");
                    reversedLossyScale = new Vector3(10f, 10f, 10f);
                }
                else
                {
                    // invert each component safely
                    reversedLossyScale = new Vector3(
                        1f / referredLossyScale.x,
                        1f / referredLossyScale.y,
                        1f / referredLossyScale.z
                    );
                }


                for (int i = 0; i < triangles.Length; i += 3)
                {
                    Vector3 v1 = vertices[triangles[i + 0]];
                    Vector3 v2 = vertices[triangles[i + 1]];
                    Vector3 v3 = vertices[triangles[i + 2]];

                    v1 = Vector3.Scale(v1, reversedLossyScale);
                    v2 = Vector3.Scale(v2, reversedLossyScale);
                    v3 = Vector3.Scale(v3, reversedLossyScale);

                    volume += SignedVolumeOfTriangle(v1, v2, v3);
                }


                return Mathf.Abs(volume);
            }
            else
            {
                // Same sum on the raw mesh vertices.
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    Vector3 v1 = vertices[triangles[i + 0]];
                    Vector3 v2 = vertices[triangles[i + 1]];
                    Vector3 v3 = vertices[triangles[i + 2]];

                    volume += SignedVolumeOfTriangle(v1, v2, v3);
                }


                return Mathf.Abs(volume);
            }
        }

        public static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // The six products expand the determinant with rows p1, p2 and p3, that is p1·(p2×p3),
            // and a sixth of it is the signed volume of the tetrahedron with the origin. For
            // (1,0,0), (0,1,0) and (0,0,1) only v123 is nonzero, giving 1/6; swapping two points
            // flips the sign.
            float v321 = p3.x * p2.y * p1.z;
            float v231 = p2.x * p3.y * p1.z;
            float v312 = p3.x * p1.y * p2.z;
            float v132 = p1.x * p3.y * p2.z;
            float v213 = p2.x * p1.y * p3.z;
            float v123 = p1.x * p2.y * p3.z;

            return (1.0f / 6.0f) * (-v321 + v231 + v312 - v132 - v213 + v123);
        }

    }
}
