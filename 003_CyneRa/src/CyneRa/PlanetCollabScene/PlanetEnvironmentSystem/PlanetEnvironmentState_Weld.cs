using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_Weld : PlanetEnvironmentState
    {
        public const string StateName = "PlanetEnvironmentState_Weld";

        public override string GetStateName
        {
            get { return StateName; }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Exit {GetStateName}");
        }

        /// <summary>
        /// Collects the vertices of each chunk lying within 0.001 of the border line (z when
        /// vertical, x otherwise), keyed by vertex index with the coordinate along the edge.
        /// Because triangles do not share vertices, one position can appear under several indices.
        /// </summary>
        private void MatchEdges(ref PlanetEnvironment_Chunk chunkA, ref PlanetEnvironment_Chunk chunkB, bool vertical,
            float border)
        {
            // Store Vertices Indices and their edge positions (get rid of the nearly equal scenario)
            Dictionary<int, float> edgeA = new Dictionary<int, float>();
            Dictionary<int, float> edgeB = new Dictionary<int, float>();

            for (int i = 0; i < chunkA.chunkVertices.Count; i++)
            {
                if (vertical)
                {
                    //if vertex has roughly same value, then add index and position
                    if (NearlyEqual(chunkA.chunkVertices[i].z, border))
                    {
                        edgeA.Add(i, chunkA.chunkVertices[i].x);
                    }
                }
                else
                {
                    if (NearlyEqual(chunkA.chunkVertices[i].x, border))
                    {
                        edgeA.Add(i, chunkA.chunkVertices[i].z);
                    }
                }
            }

            for (int i = 0; i < chunkB.chunkVertices.Count; i++)
            {
                if (vertical)
                {
                    //if vertex has roughly same value, then add index and position
                    if (NearlyEqual(chunkB.chunkVertices[i].z, border))
                    {
                        edgeB.Add(i, chunkB.chunkVertices[i].x);
                    }
                }
                else
                {
                    if (NearlyEqual(chunkB.chunkVertices[i].x, border))
                    {
                        edgeB.Add(i, chunkB.chunkVertices[i].z);
                    }
                }
            }

            //Last part is the order by and then matching them up
            Debug.Log("Chunk A: " + edgeA.Count);
            Debug.Log("Chunk B: " + edgeB.Count);

            List<KeyValuePair<int, float>> orderedA =
                edgeA.OrderBy(item => item.Value).ToList();
            List<KeyValuePair<int, float>> orderedB =
                edgeB.OrderBy(item => item.Value).ToList();

            // The side with fewer edge vertices becomes the snap target; on equal counts chunkB is
            // the target.
            if (edgeA.Count < edgeB.Count)
            {
                MergeChunkEdges(orderedA, ref chunkA, orderedB, ref chunkB);
            }
            else
            {
                MergeChunkEdges(orderedB, ref chunkB, orderedA, ref chunkA);
            }
        }

        /// <summary>
        /// Both lists must be sorted ascending. B vertices in [A[i], A[i+1]) get a full copy of
        /// A[i], height included. E.g. A = 0, 10, 20 and B = 0, 5, 12: B 0 and 5 take A 0, and B 12
        /// takes A 10.
        /// </summary>
        private void MergeChunkEdges(List<KeyValuePair<int, float>> edgeA, ref PlanetEnvironment_Chunk chunkA,
            List<KeyValuePair<int, float>> edgeB, ref PlanetEnvironment_Chunk chunkB)
        {
            int  bIndex              = 0;
            bool metBIndexThisCycle  = false;

            for (int aIndex = 0; aIndex < edgeA.Count - 1; aIndex++)
            {
                // Snap every remaining B vertex lying below the next A vertex onto the current A vertex
                while (edgeA[aIndex + 1].Value > edgeB[bIndex].Value)
                {
                    chunkB.chunkVertices[edgeB[bIndex++].Key] = chunkA.chunkVertices[edgeA[aIndex].Key];

                    metBIndexThisCycle = true;

                    if (bIndex >= edgeB.Count)
                        break;
                }

                // This part deals with potential down swapping 
                if (!metBIndexThisCycle)
                {
                    // When no B vertex fell in the interval, A vertices below the current B vertex
                    // are overwritten with it while aIndex advances.
                    int swapStart = aIndex;
                    while (aIndex < edgeA.Count && edgeB[bIndex].Value > edgeA[aIndex].Value)
                    {
                        chunkA.chunkVertices[edgeA[aIndex].Key] = chunkB.chunkVertices[edgeB[bIndex].Key];
                        aIndex++;
                    }

                    // Step back so the for increment resumes at the first A vertex not below the current B vertex
                    if (aIndex > swapStart)
                        aIndex--;
                }

                if (bIndex >= edgeB.Count)
                    break; // if we met all of our B indexes then we can break

                metBIndexThisCycle = false;
            }
        }

        /// <summary>
        /// The tolerance is inclusive and matches the default used for the border tests.
        /// </summary>
        private static bool NearlyEqual(float a, float b, float tolerance = 0.001f)
        {
            return Mathf.Abs(a - b) <= tolerance;
        }
    }
}
