/*
 * Builds a standalone LOD copy of a design's combined mesh, places it at the combiner root's
 * parent, then hides the combiner root. The device memory class is checked first and decides
 * whether the copy reuses the source mesh or gets its own clone; materials are cloned in both
 * cases. The finished root is stored on the local blackboard and announced on the local event
 * notifier so later states can use it.
 */
using Custom.PriorityEventService;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.PlanetCollabScene.DataCaching;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignDisplayState_MantisLod : DesignDisplayState_MantisLOD
    {
        [Header("Planet Settings")]
        [SerializeField] private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private bool _isDeviceLowMemory = false;

        protected override void InitStandaloneLODs()
        {
            GameObject lodRoot = new GameObject("LOD_" + this._targetDesignID);
            lodRoot.transform.parent = null;
            lodRoot.transform.position = Vector3.zero;
            lodRoot.transform.rotation = Quaternion.identity;
            lodRoot.transform.localScale = Vector3.one;
            // Must run before the branch below, which reads _isDeviceLowMemory.
            GetDeviceMemoryTable();
            MeshFilter sourceMeshFilter = this._combinerRoot.GetComponentInChildren<MeshFilter>();
            if (sourceMeshFilter != null)
            {
                // Expects a MeshRenderer on the same object as the first MeshFilter found. Each
                // material is cloned so the LOD can change it without touching the source's shared
                // materials.
                Material[] sharedMaterials = sourceMeshFilter.GetComponent<MeshRenderer>().sharedMaterials;
                Material[] lodMaterials = new Material[sharedMaterials.Length];
                for (int index = 0; index < sharedMaterials.Length; ++index)
                    lodMaterials[index] = Object.Instantiate<Material>(sharedMaterials[index]);
                if (_isDeviceLowMemory)
                {
                    // Low-memory devices share the source mesh instead of allocating a copy.
                    this.CreateLODObject(this._targetDesignID, sourceMeshFilter.sharedMesh, lodMaterials, lodRoot.transform);
                }
                else
                {
                    this.CreateLODObject(this._targetDesignID, Object.Instantiate<Mesh>(sourceMeshFilter.sharedMesh), lodMaterials, lodRoot.transform);
                }
            }
            else
                this.CreateLODObject(this._targetDesignID, null, null, lodRoot.transform);

            DesignDisplayFSMHelper.SetNestedLayer(lodRoot, this._combinerRoot.gameObject.layer);
            Vector3 localPosition = Vector3.zero;
            Quaternion localRotation = Quaternion.identity;
            Vector3 localScale = Vector3.one;
            // lodRoot has no parent, so the parent's position and rotation become its world pose
            // and the parent's localScale becomes its scale. _combinerRoot must have a parent
            // here.
            Transform parent = this._combinerRoot.parent;
            localPosition = parent.position;
            localRotation = parent.rotation;
            localScale = parent.localScale;
            lodRoot.transform.position = localPosition;
            lodRoot.transform.rotation = localRotation;
            lodRoot.transform.localScale = localScale;
            // The source is hidden only after the copy is built and placed.
            this._combinerRoot.gameObject.SetActive(false);
            this._localDataBlackBoard.TryAddData("DesignDisplayFSM_StandaloneLODObject", lodRoot);
            this._localEventNotifier.NotifyEvent("DesignDisplayFSMEvent_OnStandaloneLODCreated", lodRoot);
        }

        private void GetDeviceMemoryTable()
        {
            var memoryStatus = PlanetCollabDataCachingHelper.GetDeviceMemoryScore(_deviceMemorySizeTable.MemorySizeToIntSerializableDictionary, _deviceMemorySizeTable.isDebugMode);
            switch (memoryStatus)
            {
                // The 1 GB, 2 GB and 4 GB classes count as low memory. Above_16GB and every other
                // value fall to the default and clear the flag.
                case DeviceMemorySizeType.BelowOrEqual_1GB:
                    this._isDeviceLowMemory = true;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_2GB:
                    this._isDeviceLowMemory = true;
                    break;
                case DeviceMemorySizeType.BelowOrEqual_4GB:
                    this._isDeviceLowMemory = true;
                    break;
                case DeviceMemorySizeType.Above_16GB:
                default:
                    this._isDeviceLowMemory = false;
                    break;
            }
        }
    }
}
