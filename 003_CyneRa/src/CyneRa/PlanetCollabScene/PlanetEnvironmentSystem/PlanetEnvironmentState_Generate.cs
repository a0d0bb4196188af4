/*
 * Builds terrain GameObjects from prebuilt chunk vertex and triangle lists, each with a mesh,
 * renderer, collider and culling source component. Enter starts one coroutine per cell of a fixed
 * 4 by 4 grid. It then replaces the chunk data on the blackboard with the list of chunk
 * transforms, which fills in as the coroutines run. Each coroutine increments a shared counter,
 * and Execute reports completion once that counter reaches 16.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NGS.AdvancedCullingSystem.Dynamic;

using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{

    public class PlanetEnvironmentState_Generate : PlanetEnvironmentState
    {
        public const string StateName = "PlanetEnvironmentState_Generate";
        public override string GetStateName { get => StateName; }
        private Material _terrainMat;
        /// <summary>
        /// Counts finished chunks; it is reset in Enter and moved past 16 by Execute once
        /// completion has been sent.
        /// </summary>
        private int chunkCounter;
        private List<Transform> _chunkTransforms = new List<Transform>();

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Enter " + GetStateName);
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Spawning in the world chunks~");

            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out object configObj)) return;
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Chunks", out object chunkArray)) return;

            PlanetEnvironment_Chunk[,] tmpArray = chunkArray as PlanetEnvironment_Chunk[,];

            chunkCounter = 0;

            _terrainMat = AddressableCommonLoader.GetTerrainMaterial();
            // The chunk array must be at least 4 by 4; 16 matches the count checked in Execute.
            for (int x = 0; x < 4; x++)
            {
                for (int y = 0; y < 4; y++)
                {
                    StartCoroutine(GenerateChunk(tmpArray[x, y]));
                }
            }

            // The transform list is published while still empty; because it is the same instance,
            // later states see the chunks added by the coroutines.
            _localDataBlackBoard.TryRemoveData("PlanetEnvironmentFSM_Chunks");
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_ChunksTransforms", _chunkTransforms);
        }

        public override void Execute(object dataObj)
        {
            // Completion fires once all 16 chunks are finished; the counter is then moved past 16
            // so the notify is sent only once.
            if (chunkCounter == 16)
            {
                chunkCounter++;
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            // The state drops its reference by taking a fresh list; the blackboard entry keeps
            // the published list with its chunk transforms.
            _chunkTransforms = new List<Transform>();
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Exit " + GetStateName);
        }

        IEnumerator GenerateChunk(PlanetEnvironment_Chunk thisChunk)
        {
            // Waiting one frame lets Enter finish and publish the transform list before any chunk
            // is built.
            yield return null;
            Mesh chunkMesh = new Mesh();
            chunkMesh.vertices = thisChunk.chunkVertices.ToArray();
            chunkMesh.triangles = thisChunk.chunkTris.ToArray();

            GameObject chunkObj = new GameObject("Chunk: " + thisChunk.chunkX + " : " + thisChunk.chunkY);
            chunkObj.transform.parent = this.transform;
            _chunkTransforms.Add(chunkObj.transform);

            MeshFilter meshFilter = chunkObj.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = chunkObj.AddComponent<MeshRenderer>();
            MeshCollider meshCollider = chunkObj.AddComponent<MeshCollider>();
            chunkObj.layer = LayerMask.NameToLayer("3DScene");
            // Adds the culling system's source component so the chunk is handled by its dynamic
            // culling.
            chunkObj.AddComponent<DC_SourceSettings>();

            // Normals and tangents are computed after vertices and triangles have been set, since
            // both depend on them.
            chunkMesh.RecalculateNormals();
            chunkMesh.RecalculateTangents();

            meshFilter.mesh = chunkMesh;
            // The collider and filter share the mesh, so raycasts in later states hit the same
            // surface that is drawn.
            meshCollider.sharedMesh = chunkMesh;
            meshRenderer.material = _terrainMat;
            // This increment is the only completion signal; Execute checks for 16.
            chunkCounter++;
        }
    }
}
