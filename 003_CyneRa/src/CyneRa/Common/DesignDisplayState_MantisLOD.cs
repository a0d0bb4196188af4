/*
 * Runs after the mesh merge. On entering, it reads the run's design id, settings, camera and
 * combiner root from the local blackboard. When the settings ask for it, it copies the combined
 * mesh into a separate LOD object placed at the combiner's pose. That object is published on the
 * blackboard and as an event, which the machine forwards through OnStandaloneLODCreated, and the
 * combiner root is hidden. The state then reports completion, or failure when the combiner root is
 * missing, which the machine turns into OnThrowError; Dispose clears the references read on
 * entering.
 */
using Custom.Editor;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Display state after the mesh merge: when the settings ask for a standalone LOD, it builds
    /// an LOD object from the combined mesh, publishes it on the blackboard and as
    /// "DesignDisplayFSMEvent_OnStandaloneLODCreated", then completes.
    /// </summary>
    public class DesignDisplayState_MantisLOD : DesignDisplayState_Base
    {
        public new const string StateName = "DesignDisplayState_MantisLOD";

        protected const string DesignDisplayFSM_StandaloneLODObject = DesignDisplayFSMConstants.DesignDisplayFSM_StandaloneLODObject;
        protected const string DesignDisplayFSMEvent_OnStandaloneLODCreated = DesignDisplayFSMConstants.DesignDisplayFSMEvent_OnStandaloneLODCreated;

        [Header("LOD Settings")]
        [SerializeField] protected GameObject _standaloneLODTemplate;
        /// <summary>
        /// Triangle count below which the design is treated as simple by the LOD runtime. The count
        /// is the index count divided by three, so 9000 indices make 3000 triangles, which is not
        /// below the default and counts as not simple.
        /// </summary>
        [SerializeField] protected int _isSimpleDesignTotalTrianglesCountThreshold = 3000;

        [Header("Runtime Datas")]
        [InspectorReadOnly, SerializeField] protected string _targetDesignID;
        [InspectorReadOnly, SerializeField] protected Transform _combinerRoot;
        [InspectorReadOnly, SerializeField] protected Camera _targetCamera;
        [InspectorReadOnly, SerializeField] protected DesignDisplayFSMSettings _designDisplayFSMSettings;

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            if (!GetRuntimeDatas())
            {
                // Without a combiner root there is no combined mesh to copy, so the run fails
                // here.
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }

            if (_designDisplayFSMSettings != null && _designDisplayFSMSettings.standaloneLOD)
            {
                InitStandaloneLODs();
            }

            // Success is reported whether or not an LOD was built; null settings simply skip the
            // build.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        public override void Dispose()
        {
            base.Dispose();
            _targetDesignID = string.Empty;
            _combinerRoot = null;
            _targetCamera = null;
            _designDisplayFSMSettings = null;
        }

        protected bool GetRuntimeDatas()
        {
            if (_localDataBlackBoard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_DesignId, out object id)) _targetDesignID = id as string;
            if (_localDataBlackBoard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_Settings, out object settings)) _designDisplayFSMSettings = settings as DesignDisplayFSMSettings;
            if (_localDataBlackBoard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_TargetCamera, out object cam)) _targetCamera = cam as Camera;
            if (_localDataBlackBoard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_CombinerRoot, out object root)) _combinerRoot = root as Transform;

            // Only the combiner root is required; a missing id, camera or settings leaves that
            // field null and the state still runs.
            return _combinerRoot != null;
        }

        /// <summary>
        /// Builds the LOD root at the combiner parent's pose with a copy of the combined mesh and
        /// its materials, and hides the combiner root.
        /// </summary>
        protected virtual void InitStandaloneLODs()
        {
            // The root is made before the mesh check, so an LOD root is placed and published even
            // when no mesh is found.
            GameObject lodRoot = new GameObject($"LOD_{_targetDesignID}");
            var sourceFilter = _combinerRoot.GetComponentInChildren<MeshFilter>();
            if (sourceFilter != null && sourceFilter.sharedMesh != null)
            {
                var sourceMats = sourceFilter.GetComponent<MeshRenderer>().sharedMaterials;
                var mats = new Material[sourceMats.Length];
                for (int i = 0; i < sourceMats.Length; i++)
                {
                    // The mesh and materials are copies, so the LOD keeps its own assets while the
                    // combiner root is hidden; null material slots stay null so the slot order is
                    // kept.
                    mats[i] = sourceMats[i] != null ? Instantiate(sourceMats[i]) : null;
                }
                CreateLODObject(_targetDesignID, Instantiate(sourceFilter.sharedMesh), mats, lodRoot.transform);
            }
            else
            {
                CreateLODObject(_targetDesignID, null, null, lodRoot.transform);
            }

            DesignDisplayFSMHelper.SetNestedLayer(lodRoot, _combinerRoot.gameObject.layer);
            // The LOD root has no parent, so it takes the pose of the combiner's parent, or of the
            // combiner itself when it has none, to appear where the design was shown.
            Transform poseSource = _combinerRoot.parent != null ? _combinerRoot.parent : _combinerRoot;
            lodRoot.transform.position = poseSource.position;
            lodRoot.transform.rotation = poseSource.rotation;
            lodRoot.transform.localScale = poseSource.localScale;
            // Hidden so that only the LOD renders.
            _combinerRoot.gameObject.SetActive(false);

            _localDataBlackBoard.TryAddData(DesignDisplayFSM_StandaloneLODObject, lodRoot);
            _localEventNotifier.NotifyEvent(DesignDisplayFSMEvent_OnStandaloneLODCreated, lodRoot);
        }

        /// <summary>
        /// The LOD object is the template's copy when one is set (its DesignDisplayLOD_Runtime gets
        /// the mesh), otherwise a plain mesh object.
        /// </summary>
        protected virtual void CreateLODObject(string designId, Mesh targetMesh, Material[] targetMats, Transform parentRoot)
        {
            // With no settings both flags are false, even though forceRegenerate defaults to true
            // on a settings object.
            bool enableCollision = _designDisplayFSMSettings != null && _designDisplayFSMSettings.enableCollision;
            bool forceRegenerate = _designDisplayFSMSettings != null && _designDisplayFSMSettings.forceRegenerate;

            if (_standaloneLODTemplate != null)
            {
                GameObject lodObject = Instantiate(_standaloneLODTemplate, parentRoot);
                lodObject.transform.localPosition = Vector3.zero;
                lodObject.transform.localRotation = Quaternion.identity;
                lodObject.transform.localScale = Vector3.one;
                var runtime = lodObject.GetComponent<DesignDisplayLOD_Runtime>();
                // A null mesh counts as not simple.
                bool isSimpleDesign = targetMesh != null && targetMesh.triangles.Length / 3 < _isSimpleDesignTotalTrianglesCountThreshold;
                runtime?.SetRuntimeDatas(designId, _targetCamera, targetMesh, targetMats, enableCollision, isSimpleDesign, forceRegenerate);
                return;
            }

            GameObject plain = new GameObject($"LOD0_{designId}");
            plain.transform.SetParent(parentRoot, false);
            plain.AddComponent<MeshFilter>().sharedMesh = targetMesh;
            var renderer = plain.AddComponent<MeshRenderer>();
            if (targetMats != null)
            {
                renderer.sharedMaterials = targetMats;
            }
            if (enableCollision && targetMesh != null)
            {
                plain.AddComponent<MeshCollider>().sharedMesh = targetMesh;
            }
        }
    }
}
