/*
 * Builds the planet terrain from a JSON file on disk. On entry it reads the config, root and
 * data-path entries from the local blackboard, deserializes the file into per-chunk mesh data and
 * creates a 4-by-4 grid of chunk GameObjects, each with a mesh, collider, the shared terrain
 * material and a culling source component. The chunk transforms are published to the blackboard
 * for the FSM's cleanup, and then OnStateComplete is raised.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;
using Custom.Tool;
using NGS.AdvancedCullingSystem.Dynamic;
using System.IO;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_CustomGenerate : PlanetEnvironmentState
    {
        public new const string StateName = "PlanetEnvironmentState_CustomGenerate";
        public override string GetStateName => StateName;

        [SerializeField] private Material _terrainMaterial;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Enter " + GetStateName);
            // If any of these three entries is missing, the state returns without raising
            // OnStateComplete.
            if(!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out var configData)) return;
            if(!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Root", out var planetEnvRootData)) return;
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_DataPath", out var dataPath)) return;
            string path = dataPath as string;
            _terrainMaterial = AddressableCommonLoader.GetTerrainMaterial();
            List<Transform> chunkTransforms = new List<Transform>();
            
            var fromJson = JsonConvert.DeserializeObject<PlanetEnvironmentData>(File.ReadAllText(path));
            // The chunk index is u * 4 + v, so the file must hold at least 16 chunks; for example,
            // u = 2 and v = 3 read chunkData[11].
            for (int u = 0; u < 4; u++)
            {
                for (int v = 0; v < 4; v++)
                {
                    //Set up chunk and parent it to main planet object
                    GameObject chunkObj = new GameObject("Chunk: "+u +" : "+v);
                    // Chunks are parented to this state's own transform.
                    chunkObj.transform.parent = transform;
                    chunkObj.layer = LayerMask.NameToLayer("3DScene");
                        
                    //Set up mesh for chunk
                    Mesh mesh = new Mesh();
                    mesh.vertices = fromJson.chunkData[u * 4 + v].customVertices;
                    mesh.triangles = fromJson.chunkData[u * 4 + v].customTris;
                    mesh.uv = fromJson.chunkData[u * 4 + v].customUVs;
                    // Normals are computed before tangents because tangent calculation uses the
                    // mesh's normals and UVs.
                    mesh.RecalculateNormals();
                    mesh.RecalculateTangents();
                    chunkTransforms.Add(chunkObj.transform);

                    // Setup components
                    chunkObj.AddComponent<MeshFilter>().mesh = mesh;
                    // The same Mesh instance backs both the renderer and the collider.
                    chunkObj.AddComponent<MeshCollider>().sharedMesh = mesh;
                    chunkObj.AddComponent<MeshRenderer>().material = _terrainMaterial;
                    chunkObj.AddComponent<DC_SourceSettings>();
                }
            }
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_ChunksTransforms", chunkTransforms);
            
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        public override void Execute(object dataObj)
        {
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Exit " + GetStateName);
        }
    }
}
