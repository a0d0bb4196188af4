/*
 * Measures a thickness value for every vertex of one or more meshes in a coroutine, by casting a
 * short physics ray through each vertex along its normal. The farthest hit distance becomes a 0 to
 * 1 value, and a gradient colour for that value is written into the mesh's vertex colours.
 * RunThicknessTest cancels any running test, skips unusable meshes, then runs the rest one after
 * another, rescaling each mesh's progress to progress over all their vertices. Each finished mesh
 * appends its values to a shared list and refreshes the array that GetLastReliability averages, so
 * a cancelled run leaves partial results. Work is split into slices of about 20 ms per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace CyneRa.PrintCheck
{
    public class MEVertexThickness : MonoBehaviour
    {
        [Header("Basic Settings")]
        public float rayLength = 0.1f;
        [Range(0, 1)] public float details = 0.7f;
        public bool showRaycasts;
        public float rayTimeDelta;
        public Gradient gradient;
        public Material material;
        public Color neutralVertexColour;

        [Header("Test Setting")]
        [Tooltip("Assign test object to perform vertex thickness check")]
        public GameObject testObject;

        /// <summary>
        /// Values from every mesh finished in the current run, in mesh order; cleared when a
        /// multi-mesh run starts.
        /// </summary>
        private readonly List<float> _accumulatedThicknessValues = new List<float>();
        /// <summary>
        /// Snapshot of the accumulated values read by GetLastReliability; null from the start of a
        /// run until its first mesh finishes.
        /// </summary>
        private float[] _thicknessValues;
        private float _startTime;
        /// <summary>
        /// Used only for cancelling, since every new test stops the previous one first.
        /// </summary>
        private Coroutine _thicknessTestHandle;

        public void RunThicknessTest(MeshFilter targetObjectFilter, Action<float> onProgressChange, Action onComplete)
        {
            // A null filter becomes a null list, which completes at once.
            RunThicknessTest(targetObjectFilter != null ? new[] { targetObjectFilter } : null, onProgressChange, onComplete);
        }

        public void RunThicknessTest(IReadOnlyList<MeshFilter> targetObjectFilters, Action<float> onProgressChange, Action onComplete)
        {
            // Stopping the earlier coroutine means its onComplete is never called.
            CancelThicknessTest();

            if (targetObjectFilters == null || targetObjectFilters.Count == 0)
            {
                // Returns synchronously and leaves the previous run's results in place, unlike a
                // run whose filters all prove unusable, which clears them first.
                onComplete?.Invoke();
                return;
            }

            _thicknessTestHandle = StartCoroutine(RunRaycastThicknessMultiIEum(targetObjectFilters, onProgressChange, onComplete));
        }

        public void CancelThicknessTest()
        {
            if (_thicknessTestHandle == null)
            {
                return;
            }

            StopCoroutine(_thicknessTestHandle);
            _thicknessTestHandle = null;
        }

        /// <summary>
        /// Returns one minus the mean thickness value as a percentage: values 0 and 0.5 give a mean
        /// of 0.25 and a result of 75, and no values give 0.
        /// </summary>
        public float GetLastReliability()
        {
            if (_thicknessValues == null || _thicknessValues.Length == 0)
            {
                return 0;
            }

            double totalReliability = 0;
            for (int i = 0; i < _thicknessValues.Length; i++)
            {
                totalReliability += _thicknessValues[i];
            }

            return (1f - (float)(totalReliability / _thicknessValues.Length)) * 100f;
        }

        private IEnumerator RunRaycastThicknessMultiIEum(IReadOnlyList<MeshFilter> targetMeshFilters, Action<float> onProgressChanged,
            Action onComplete)
        {
            // Clearing here makes GetLastReliability return 0 until the first mesh of this run
            // finishes.
            _accumulatedThicknessValues.Clear();
            _thicknessValues = null;

            var tempValidFilters = new List<MeshFilter>();
            var tempVertCounts = new List<int>();
            int tempTotalVerts = 0;
            for (int i = 0; i < targetMeshFilters.Count; i++)
            {
                var tempTargetFilter = targetMeshFilters[i];
                // Null filters, missing meshes and meshes with no vertices are skipped, so they
                // add nothing to the progress total.
                if (tempTargetFilter == null || tempTargetFilter.sharedMesh == null)
                {
                    continue;
                }

                int tempVertexCount = tempTargetFilter.sharedMesh.vertexCount;
                if (tempVertexCount <= 0)
                {
                    continue;
                }

                tempValidFilters.Add(tempTargetFilter);
                tempVertCounts.Add(tempVertexCount);
                tempTotalVerts += tempVertexCount;
            }

            if (tempValidFilters.Count == 0)
            {
                onComplete?.Invoke();
                yield break;
            }

            int tempCompletedVerts = 0;
            for (int tempIndex = 0; tempIndex < tempValidFilters.Count; tempIndex++)
            {
                int tempMeshVertCount = tempVertCounts[tempIndex];
                int tempMeshStartVerts = tempCompletedVerts;
                // Unity runs the nested coroutine to its end before the loop continues; with
                // meshes of 100 and 300 vertices, the second at 0.5 reports (100 + 0.5 × 300) /
                // 400 = 0.625.
                yield return RunRaycastThicknessIEum(tempValidFilters[tempIndex], meshProgress =>
                {
                    float tempTotalProgress = (tempMeshStartVerts + meshProgress * tempMeshVertCount) / tempTotalVerts;
                    onProgressChanged?.Invoke(tempTotalProgress);
                });

                // Advances even when the nested run stopped early, such as for missing normals, so
                // later progress stays scaled to vertex counts.
                tempCompletedVerts += tempMeshVertCount;
            }

            _thicknessValues = _accumulatedThicknessValues.ToArray();
            onComplete?.Invoke();
        }

        /// <summary>The vert count the thickness scan works over, and how much of it is redundant.</summary>
        private static string DescribeRayDuplication(Vector3[] verts, Vector3[] normals)
        {
            var tempStopwatch = Stopwatch.StartNew();
            // Vectors are compared by exact equality, so a position shared by several normals
            // counts once among positions but once per normal among rays.
            var tempRays = new HashSet<(Vector3 position, Vector3 normal)>();
            var tempPositions = new HashSet<Vector3>();
            for (int tempIndex = 0; tempIndex < verts.Length; tempIndex++)
            {
                tempRays.Add((verts[tempIndex], normals[tempIndex]));
                tempPositions.Add(verts[tempIndex]);
            }

            // With 6 vertices and 4 distinct position and normal pairs the ratio is 1 − 4/6, shown
            // as 33.3%; no vertices give 0.
            float tempDuplicatedRatio = verts.Length > 0 ? 1f - (float)tempRays.Count / verts.Length : 0f;
            return $"verts:{verts.Length}, unique rays:{tempRays.Count} (dedupe would skip {tempDuplicatedRatio:P1}), " +
                   $"unique positions:{tempPositions.Count}, probe cost:{tempStopwatch.ElapsedMilliseconds}ms";
        }

        private IEnumerator RunRaycastThicknessIEum(MeshFilter targetMeshFilter, Action<float> onProgressChanged, Action onComplete = null)
        {
            if (targetMeshFilter == null)
            {
                yield break;
            }

            // Reading mesh rather than sharedMesh gives the filter its own instance, so the vertex
            // colours written later do not change the shared asset.
            Mesh tempTargetMesh = targetMeshFilter.mesh;
            if (tempTargetMesh == null)
            {
                yield break;
            }

            _startTime = Time.time;
            MeshRenderer targetMeshRenderer = targetMeshFilter.GetComponent<MeshRenderer>();
            var tempWorldVertices = tempTargetMesh.vertices;
            var tempWorldNormals = tempTargetMesh.normals;
            // Normals must pair one to one with vertices; otherwise the mesh gets no colours and
            // adds no values.
            if (tempWorldNormals == null || tempWorldNormals.Length != tempWorldVertices.Length)
            {
                Debug.LogError("Missing normals, cancelling thickness test");
                yield break;
            }

            var tempThicknessValues = new float[tempWorldVertices.Length];
            var tempVertexColours = new Color32[tempWorldVertices.Length];
            // Every vertex starts neutral, so throttled uploads show vertices not yet measured in
            // this colour.
            var tempNeutralVertexColour = (Color32)neutralVertexColour;
            for (int tempIndex = 0; tempIndex < tempVertexColours.Length; tempIndex++)
            {
                tempVertexColours[tempIndex] = tempNeutralVertexColour;
            }

            if (targetMeshRenderer != null)
            {
                targetMeshRenderer.material = material;
            }

            var runtimeMesh = targetMeshFilter.mesh;
            // Rays only hit colliders on the layer named "Shapes".
            int layerMask = 1 << LayerMask.NameToLayer("Shapes");

            // Hits beyond these four slots are dropped.
            var tempHits = new RaycastHit[4];
            var frameBudget = Stopwatch.StartNew();
            var colourUploadBudget = Stopwatch.StartNew();
            int tempIndex2 = 0;
            while (tempIndex2 < tempWorldVertices.Length)
            {
                // The ray starts rayLength behind the vertex, against its normal, and runs forward
                // for rayLength, so it ends at the vertex.
                Vector3 tempStart = tempWorldVertices[tempIndex2] + -tempWorldNormals[tempIndex2] * rayLength;
                int tempHitCount = Physics.RaycastNonAlloc(tempStart, tempWorldNormals[tempIndex2], tempHits, rayLength, layerMask);
                if (tempHitCount > 0)
                {
                    float tempNearestDistance = 0f;
                    int tempNearestIndex = 0;
                    // Keeps the hit with the largest distance, which is the one closest to the
                    // vertex.
                    for (int tempHitIndex = 0; tempHitIndex < tempHitCount; tempHitIndex++)
                    {
                        if (tempHits[tempHitIndex].distance > tempNearestDistance)
                        {
                            tempNearestDistance = tempHits[tempHitIndex].distance;
                            tempNearestIndex = tempHitIndex;
                        }
                    }

                    // With rayLength 0.1 the cutoff is 0.0966, so a hit at 0.098 scores 0 and a
                    // hit at 0.05 scores InverseLerp(0, 0.1, 0.05) = 0.5.
                    if (tempNearestDistance > rayLength * 0.966f)
                    {
                        tempThicknessValues[tempIndex2] = 0;
                    }
                    else
                    {
                        tempThicknessValues[tempIndex2] = Mathf.InverseLerp(0, rayLength, tempNearestDistance);
                    }

                    Color tempColor = gradient.Evaluate(tempThicknessValues[tempIndex2]);
                    tempVertexColours[tempIndex2] = (Color32)tempColor;
                    if (showRaycasts)
                    {
                        Debug.DrawLine(tempStart, tempHits[tempNearestIndex].point, tempColor, 10f);
                    }
                }
                else
                {
                    // A ray that hits nothing scores 0, the same as a hit right at the vertex.
                    tempThicknessValues[tempIndex2] = 0;
                    tempVertexColours[tempIndex2] = (Color32)gradient.Evaluate(0);
                    if (showRaycasts)
                    {
                        Debug.DrawRay(tempStart, tempWorldNormals[tempIndex2] * rayLength, Color.blue, 10f);
                    }
                }

                // After about 20 ms of casting, progress is reported and the coroutine waits a
                // frame; stopping after index 499 of 1000 vertices reports 0.5.
                if (frameBudget.ElapsedMilliseconds >= 20)
                {
                    if (targetMeshFilter && runtimeMesh && colourUploadBudget.ElapsedMilliseconds >= 250)
                    {
                        // Throttled to about 4 uploads a second; the final upload below
                        // always lands once every vertex is measured.
                        runtimeMesh.colors32 = tempVertexColours;
                        colourUploadBudget.Restart();
                    }

                    float tempMeshProgress = (tempIndex2 + 1f) / tempWorldVertices.Length;
                    onProgressChanged?.Invoke(tempMeshProgress);
                    yield return null;
                    // Restarting after the yield keeps the time spent between frames out of the
                    // next slice.
                    frameBudget.Restart();
                }

                tempIndex2++;
            }

            // The implicit Unity checks skip the upload if the filter or mesh was destroyed while
            // the coroutine waited.
            if (targetMeshFilter && runtimeMesh)
            {
                runtimeMesh.colors32 = tempVertexColours;
            }

            _accumulatedThicknessValues.AddRange(tempThicknessValues);
            // Refreshing after each mesh lets GetLastReliability see partial results during a
            // multi-mesh run.
            _thicknessValues = _accumulatedThicknessValues.ToArray();
            // Time.time advances per frame, so the logged duration includes the frames spent
            // waiting.
            Debug.Log($"Thickness test total duration: {Time.time - _startTime}");
            onComplete?.Invoke();
        }
    }
}
