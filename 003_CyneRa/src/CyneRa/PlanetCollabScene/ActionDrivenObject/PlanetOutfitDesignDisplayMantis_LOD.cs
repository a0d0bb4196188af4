/*
 * Builds the standalone LOD display for an outfit design in the planet scene and hands it to the
 * LOD runtime component. InitStandaloneLODs creates a root object and copies the combined mesh's
 * materials. It then calls CreateLODObject with either the shared mesh (low-memory devices) or a
 * fresh copy of it. CreateLODObject instantiates the LOD template under that root and passes a
 * (designId, FN_ClientNetworkObject) tuple to SetRuntimeDatas, the shape that method casts to. The
 * root is then moved to the combiner root's parent pose, the combiner root is hidden, and the root
 * is published on the blackboard and through an event.
 */
using Cysharp.Threading.Tasks;
using CyneRa.Common;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.DataCaching;
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetOutfitDesignDisplayMantis_LOD : DesignDisplayState_MantisLOD
    {
        [HeaderAttribute("Planet Settings")]
        [SerializeField]
        private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;

        [Custom.Editor.InspectorReadOnly]
        [SerializeField]
        private bool _isDeviceLowMemory;

        /// <summary>
        /// The root starts unparented at the origin with identity rotation and unit scale, so the
        /// children created below sit at a known pose before the root is moved.
        /// </summary>
        protected override void InitStandaloneLODs()
        {
            GameObject tempLODInPlanetObjectsLayer = new GameObject($"LOD_{_targetDesignID}");
            tempLODInPlanetObjectsLayer.transform.parent = null;
            tempLODInPlanetObjectsLayer.transform.position = Vector3.zero;
            tempLODInPlanetObjectsLayer.transform.rotation = Quaternion.identity;
            tempLODInPlanetObjectsLayer.transform.localScale = Vector3.one;

            //Create lod objects
            GetDeviceMemoryTable();
            // GetDeviceMemoryTable has just run, so _isDeviceLowMemory is current for the copy
            // decision below. Materials are always instantiated, keeping the LOD's materials
            // separate from the combined renderer's.
            var tempActivateMeshFilter = _combinerRoot.GetComponentInChildren<MeshFilter>();
            if (tempActivateMeshFilter != null)
            {
                var tempActivateMeshRenderer = tempActivateMeshFilter.GetComponent<MeshRenderer>();
                Material[] tempActivateRendererMats = tempActivateMeshRenderer.sharedMaterials;
                Material[] tempDuplicateMats = new Material[tempActivateRendererMats.Length];
                for (int i = 0; i < tempActivateRendererMats.Length; i++)
                {
                    tempDuplicateMats[i] = Instantiate(tempActivateRendererMats[i]);
                }

                // Low-memory devices reuse the combined mesh instead of allocating a copy, so the
                // LOD shares that mesh with the hidden combiner root.
                if (_isDeviceLowMemory)
                {
                    CreateLODObject(_targetDesignID, tempActivateMeshFilter.sharedMesh, tempDuplicateMats,
                        tempLODInPlanetObjectsLayer.transform);
                }
                else
                {
                    CreateLODObject(_targetDesignID, Instantiate(tempActivateMeshFilter.sharedMesh), tempDuplicateMats,
                        tempLODInPlanetObjectsLayer.transform);
                }
            }
            else
            {
                // Without a mesh filter the LOD object is still created, with a null mesh and null
                // materials, which SetRuntimeDatas leaves as the template's own.
                CreateLODObject(_targetDesignID, null, null, tempLODInPlanetObjectsLayer.transform);
            }

            DesignDisplayFSMHelper.SetNestedLayer(tempLODInPlanetObjectsLayer, _combinerRoot.gameObject.layer);
            // The root takes the world pose of the combiner root's parent; the combiner is then
            // deactivated so only the LOD shows.
            var tempTarget = _combinerRoot.parent;
            tempLODInPlanetObjectsLayer.transform.position = tempTarget.position;
            tempLODInPlanetObjectsLayer.transform.rotation = tempTarget.rotation;
            tempLODInPlanetObjectsLayer.transform.localScale = tempTarget.localScale;
            _combinerRoot.gameObject.SetActive(false);

            //Save to black board and event
            _localDataBlackBoard.TryAddData(nameof(DesignDisplayFSM_StandaloneLODObject),
                tempLODInPlanetObjectsLayer);
            _localEventNotifier.NotifyEvent(nameof(DesignDisplayFSMEvent_OnStandaloneLODCreated),
                tempLODInPlanetObjectsLayer);
        }

        /// <summary>
        /// The triangle count is the index count divided by 3, e.g. 30000 indices make 10000
        /// triangles, and the design counts as simple below
        /// _isSimpleDesignTotalTrianglesCountThreshold; a null mesh is never simple. The player
        /// controller's LocalClientNetworkObject is preferred over a network object found directly
        /// in the parents. If neither exists, SetRuntimeDatas is not called.
        /// </summary>
        protected override void CreateLODObject(string designId, Mesh targetMesh, Material[] targetMats,
            Transform parentRoot)
        {
            GameObject tempLODObj = Instantiate(_standaloneLODTemplate, parentRoot);
            //Critical
            tempLODObj.transform.localPosition = Vector3.zero;
            tempLODObj.transform.localRotation = Quaternion.identity;
            tempLODObj.transform.localScale = Vector3.one;
            //Critical
            DesignDisplayFSMHelper.SetNestedLayer(tempLODObj,
                DesignDisplayFSMHelper.ToLayer(_designDisplayFSMSettings.layer.value));
            //Ref again
            DesignDisplayLOD_Runtime tempLODRuntime = tempLODObj.GetComponent<DesignDisplayLOD_Runtime>();
            bool tempIsSimpleDesign = targetMesh != null &&
                                      targetMesh.triangles.Length / 3 < _isSimpleDesignTotalTrianglesCountThreshold;
            PlanetPlayerController tempParentPlayerController =
                GetComponentInParent<PlanetPlayerController>();
            var tempParentFN_ClientNetworkObject = GetComponentInParent<FN_ClientNetworkObject>();
            if (tempParentPlayerController != null)
            {
                tempLODRuntime.SetRuntimeDatas((designId, tempParentPlayerController.LocalClientNetworkObject),
                    _targetCamera,
                    targetMesh,
                    targetMats, _designDisplayFSMSettings.enableCollision, tempIsSimpleDesign,
                    _designDisplayFSMSettings.forceRegenerate);
            }
            else if (tempParentFN_ClientNetworkObject)
            {
                tempLODRuntime.SetRuntimeDatas((designId, tempParentFN_ClientNetworkObject),
                    _targetCamera,
                    targetMesh,
                    targetMats, _designDisplayFSMSettings.enableCollision, tempIsSimpleDesign,
                    _designDisplayFSMSettings.forceRegenerate);
            }
        }

        /// <summary>
        /// Same classification as the runtime component: the 1, 2 and 4 GB classes set
        /// _isDeviceLowMemory, and every other class clears it.
        /// </summary>
        private void GetDeviceMemoryTable()
        {
            DeviceMemorySizeType tempMemoryScoreType =
                PlanetCollabDataCachingHelper.GetDeviceMemoryScore(
                    in _deviceMemorySizeTable.MemorySizeToIntSerializableDictionary,
                    _deviceMemorySizeTable.isDebugMode);
            switch (tempMemoryScoreType)
            {
                case DeviceMemorySizeType.BelowOrEqual_1GB:
                {
                    _isDeviceLowMemory = true;
                    break;
                }
                case DeviceMemorySizeType.BelowOrEqual_2GB:
                {
                    _isDeviceLowMemory = true;
                    break;
                }
                case DeviceMemorySizeType.BelowOrEqual_4GB:
                {
                    _isDeviceLowMemory = true;
                    break;
                }
                case DeviceMemorySizeType.Above_16GB:
                {
                    _isDeviceLowMemory = false;
                    break;
                }
                default:
                {
                    _isDeviceLowMemory = false;
                    break;
                }
            }
        }
    }
}
