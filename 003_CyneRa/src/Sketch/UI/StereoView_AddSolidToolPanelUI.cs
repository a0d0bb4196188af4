/*
 * Builds a scrollable panel with one button per key of ShapeTransformOffsetDict and, when a button
 * is picked, passes that mesh to the add-primitive sketch state. Each id goes through two stages:
 * its metadata must exist in MeshManager, then its base data must load. Ids missing either stage
 * wait in _pendingMeshInfoIds or _pendingMeshDataIds, are requested through SocialManager, and are
 * rechecked by coroutines that poll every 0.25 realtime seconds, giving up after 70 and 250
 * seconds. Buttons appear at once in a loading state, which is cleared when the data arrives or
 * the wait ends. After additions, two buttons matched by name are moved to the first two slots.
 */
using System.Collections;
using System.Collections.Generic;
using CyneRa.Legacy;
using Sketch.Core;
using Sketch.Core.FSM;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sketch.UI
{
    public class StereoView_AddSolidToolPanelUI : MonoBehaviour
    {
        /// <summary>
        /// Keys are the mesh ids that get buttons; values give the position, rotation and scale
        /// offsets used when that mesh is picked.
        /// </summary>
        public TransformSerializableDictionary ShapeTransformOffsetDict = new  TransformSerializableDictionary();
        
        [SerializeField] private GameObject _buttonPrefab;
        [SerializeField] private GameObject _meshButtonScrollContent;
        /// <summary>
        /// Ids whose button has base data loaded; once an id is here, TryAddMeshButton only clears
        /// its loading flag.
        /// </summary>
        private readonly HashSet<string> _addedMeshIds = new HashSet<string>();
        /// <summary>
        /// One button per id, kept across retries so a later attempt reuses the button instead of
        /// creating a second one.
        /// </summary>
        private readonly Dictionary<string, StereoView_PrimitiveFakeDraggableItemUI> _meshButtonUIs =
            new Dictionary<string, StereoView_PrimitiveFakeDraggableItemUI>();
        /// <summary>
        /// Ids whose metadata MeshManager did not have; the metadata request and its poller work
        /// through this list.
        /// </summary>
        private readonly List<string> _pendingMeshInfoIds = new List<string>();
        /// <summary>
        /// Ids with metadata whose base data is not loaded yet; WaitForPendingMeshData drains this
        /// list.
        /// </summary>
        private readonly List<string> _pendingMeshDataIds = new List<string>();
        /// <summary>
        /// Ids already sent a GetMeshData request; nothing in this class removes an entry, so each
        /// id is requested at most once per panel instance.
        /// </summary>
        private readonly HashSet<string> _requestedMeshDataIds = new HashSet<string>();
        private Coroutine _pendingMeshInfoCoroutine;
        private Coroutine _pendingMeshDataCoroutine;
        /// <summary>
        /// True while a metadata request is outstanding; OnBasicMeshInfoDataReceived ignores
        /// responses while it is false.
        /// </summary>
        private bool _waitingForMeshInfo;
        
        void Start()
        {
            InitComponents();
        }

        private void OnEnable()
        {
            // Restarts the poller that deactivation stopped, for ids still waiting for base data.
            if (_pendingMeshDataIds.Count > 0 && _pendingMeshDataCoroutine == null)
                _pendingMeshDataCoroutine = StartCoroutine(WaitForPendingMeshData());
        }

        private void OnDisable()
        {
            // Deactivation stops running coroutines, so the handle is cleared to let the next
            // request start the poller again.
            _pendingMeshDataCoroutine = null;
        }
        
        private void OnDestroy()
        {
            // The event is static, so it would keep calling this destroyed component if it were
            // not removed here.
            HandleSocialEvents.OnGetBasicMeshInfoDataReceived -= OnBasicMeshInfoDataReceived;
            if (_pendingMeshInfoCoroutine != null)
            {
                StopCoroutine(_pendingMeshInfoCoroutine);
                _pendingMeshInfoCoroutine = null;
            }

            if (_pendingMeshDataCoroutine != null)
            {
                StopCoroutine(_pendingMeshDataCoroutine);
                _pendingMeshDataCoroutine = null;
            }
        }
        
        /// <summary>
        /// Ids for which TryAddMeshButton returns false (no metadata yet) are queued, then a single
        /// batched metadata request is sent for all of them.
        /// </summary>
        private void InitComponents()
        {
            var meshIds = new List<string>(ShapeTransformOffsetDict.Keys);
            foreach (var meshId in meshIds)
            {
                if (TryAddMeshButton(meshId))
                    continue;

                _pendingMeshInfoIds.Add(meshId);
            }

            RequestMissingMeshInfo();
            RequestMissingMeshData();
            ReorderPrimitiveButtons();
        }

        /// <summary>
        /// Returns false only when MeshManager has no metadata, meaning the id must stay in the
        /// metadata queue. For example, an id with metadata but no base data gets a loading button,
        /// is queued for base data, and returns true so it leaves the metadata queue.
        /// </summary>
        private bool TryAddMeshButton(string meshID)
        {
            // Empty ids count as handled, so they drop out of the queues without getting a button.
            if (string.IsNullOrEmpty(meshID))
                return true;

            var itemObject = EnsureMeshButton(meshID);
            if (_addedMeshIds.Contains(meshID))
            {
                itemObject.SetMeshDataLoading(false);
                return true;
            }

            var meshData = MeshManager.Instance.GetMeshData(meshID);
            if (meshData == null)
            {
                itemObject.InitMeshData(null);
                itemObject.SetMeshDataLoading(true);
                return false;
            }

            itemObject.InitMeshData(meshData);
            // IsMeshBaseDataReady may start a load itself, so it can succeed here without any
            // request.
            if (!IsMeshBaseDataReady(meshData))
            {
                itemObject.SetMeshDataLoading(true);
                QueueMissingMeshData(meshID);
                return true;
            }

            itemObject.SetMeshDataLoading(false);
            _addedMeshIds.Add(meshID);
            return true;
        }

        /// <summary>
        /// A stored button is reused unless Unity has destroyed it. The "Mesh_" name prefix is what
        /// ReorderChild searches for.
        /// </summary>
        private StereoView_PrimitiveFakeDraggableItemUI EnsureMeshButton(string meshID)
        {
            if (_meshButtonUIs.TryGetValue(meshID, out var existingButton) && existingButton != null)
                return existingButton;

            var meshButtonGo = Instantiate(_buttonPrefab);
            meshButtonGo.name = "Mesh_" + meshID;
            meshButtonGo.transform.SetParent(_meshButtonScrollContent.transform);
            // SetParent keeps the world transform by default, so the local scale is reset to one
            // after reparenting.
            meshButtonGo.transform.localScale = Vector3.one;
            var itemObject = meshButtonGo.GetComponent<StereoView_PrimitiveFakeDraggableItemUI>();
            itemObject.InitData(AdvanceModuleUIManager.Instance.MasterCanvas);
            itemObject.ConfigureEventData(OnSolidItemSelected, meshID);
            itemObject.SetMeshDataLoading(true);
            _meshButtonUIs[meshID] = itemObject;
            return itemObject;
        }

        private void RequestMissingMeshInfo()
        {
            if (_pendingMeshInfoIds.Count == 0)
                return;

            // When offline, the queued ids stay in the list, so a later click can still retry;
            // only their loading indicators are cleared.
            if (SocialManager.Instance == null ||
                HandleSocialEvents.Instance == null ||
                !SocialManager.IsConnectedToInternet)
            {
                LogPendingMeshesSkipped("mesh metadata is not available locally and the app is offline");
                return;
            }

            _waitingForMeshInfo = true;
            // Removing before adding leaves exactly one subscription when this method runs again.
            HandleSocialEvents.OnGetBasicMeshInfoDataReceived -= OnBasicMeshInfoDataReceived;
            HandleSocialEvents.OnGetBasicMeshInfoDataReceived += OnBasicMeshInfoDataReceived;
            // Passes a copy, so removing ids from the queue later does not change the list given
            // to the request.
            SocialManager.Instance.GetBasicMeshInfo(new List<string>(_pendingMeshInfoIds), HandleSocialEvents.Instance.gameObject);

            // A running poller is replaced, which restarts its 70-second window.
            if (_pendingMeshInfoCoroutine != null)
                StopCoroutine(_pendingMeshInfoCoroutine);

            _pendingMeshInfoCoroutine = StartCoroutine(WaitForPendingMeshInfo());
        }

        /// <summary>
        /// One response does not mean every id arrived, so the queue is rechecked and the wait ends
        /// early only when the queue is empty; otherwise the poller keeps checking.
        /// </summary>
        private void OnBasicMeshInfoDataReceived(Dictionary<string, object> data)
        {
            if (!_waitingForMeshInfo || data == null || !data.ContainsKey("request_type"))
                return;

            if ((string)data["request_type"] != "GetBasicMeshInfo")
                return;

            AddAvailablePendingMeshButtons();
            ReorderPrimitiveButtons();
            RequestMissingMeshData();

            if (_pendingMeshInfoIds.Count == 0)
                StopWaitingForMeshInfo();
        }

        /// <summary>
        /// Uses realtime so a zero time scale does not stall it. On exit, leftover ids get their
        /// loading flag cleared and the event subscription is removed.
        /// </summary>
        private IEnumerator WaitForPendingMeshInfo()
        {
            var startTime = Time.realtimeSinceStartup;
            while (_pendingMeshInfoIds.Count > 0 && Time.realtimeSinceStartup - startTime < 70f)
            {
                AddAvailablePendingMeshButtons();
                RequestMissingMeshData();

                if (_pendingMeshInfoIds.Count == 0)
                    break;

                yield return new WaitForSecondsRealtime(0.25f);
            }

            if (_pendingMeshInfoIds.Count > 0)
                LogPendingMeshesSkipped("mesh metadata was not returned by the server");

            HandleSocialEvents.OnGetBasicMeshInfoDataReceived -= OnBasicMeshInfoDataReceived;
            _waitingForMeshInfo = false;
            _pendingMeshInfoCoroutine = null;
        }

        private void AddAvailablePendingMeshButtons()
        {
            // Walks backwards so RemoveAt does not shift indices that have not been visited yet.
            for (var pendingIndex = _pendingMeshInfoIds.Count - 1; pendingIndex >= 0; pendingIndex--)
            {
                if (TryAddMeshButton(_pendingMeshInfoIds[pendingIndex]))
                    _pendingMeshInfoIds.RemoveAt(pendingIndex);
            }
        }

        private bool IsMeshBaseDataReady(DataModelMesh meshData)
        {
            if (meshData == null)
                return false;

            // Fast path; otherwise GetBaseData(true) must both report success and leave the loaded
            // flag set.
            if (meshData.isBaseDataLoaded)
                return true;

            return meshData.GetBaseData(true) && meshData.isBaseDataLoaded;
        }

        private void QueueMissingMeshData(string meshID)
        {
            // Skips ids that are already ready or already queued, so the list holds no duplicates.
            if (string.IsNullOrEmpty(meshID) || _addedMeshIds.Contains(meshID) || _pendingMeshDataIds.Contains(meshID))
                return;

            _pendingMeshDataIds.Add(meshID);
            RequestMissingMeshData();
        }

        /// <summary>
        /// Sends one request per queued id not yet requested. The poller starts only if none is
        /// running, so repeated calls share one 250-second window rather than restarting it.
        /// </summary>
        private void RequestMissingMeshData()
        {
            if (_pendingMeshDataIds.Count == 0)
                return;

            if (SocialManager.Instance == null ||
                HandleSocialEvents.Instance == null ||
                !SocialManager.IsConnectedToInternet)
            {
                // Only clears loading indicators; the ids stay queued.
                LogPendingMeshesSkipped(_pendingMeshDataIds, "mesh base data is not available locally and the app is offline");
                return;
            }

            foreach (var meshId in _pendingMeshDataIds)
            {
                if (_requestedMeshDataIds.Contains(meshId))
                    continue;

                _requestedMeshDataIds.Add(meshId);
                SocialManager.Instance.GetMeshData(meshId, HandleSocialEvents.Instance.gameObject);
            }

            if (_pendingMeshDataCoroutine == null)
                _pendingMeshDataCoroutine = StartCoroutine(WaitForPendingMeshData());
        }

        private IEnumerator WaitForPendingMeshData()
        {
            var startTime = Time.realtimeSinceStartup;
            while (_pendingMeshDataIds.Count > 0 && Time.realtimeSinceStartup - startTime < 250f)
            {
                // Reorders only when a button actually became ready, since new buttons are
                // appended at the end.
                if (AddAvailablePendingMeshDataButtons())
                    ReorderPrimitiveButtons();

                if (_pendingMeshDataIds.Count == 0)
                    break;

                yield return new WaitForSecondsRealtime(0.25f);
            }

            if (_pendingMeshDataIds.Count > 0)
                LogPendingMeshesSkipped(_pendingMeshDataIds, "mesh base data was not returned by the server");

            _pendingMeshDataCoroutine = null;
        }

        /// <summary>
        /// Removes a ready id before calling TryAddMeshButton, which then marks it added and
        /// returns true. The method returns whether any id became ready during this pass.
        /// </summary>
        private bool AddAvailablePendingMeshDataButtons()
        {
            var addedAnyButton = false;
            for (var pendingIndex = _pendingMeshDataIds.Count - 1; pendingIndex >= 0; pendingIndex--)
            {
                var pendingMeshId = _pendingMeshDataIds[pendingIndex];
                var meshData = MeshManager.Instance.GetMeshData(pendingMeshId);
                if (!IsMeshBaseDataReady(meshData))
                    continue;

                _pendingMeshDataIds.RemoveAt(pendingIndex);
                addedAnyButton |= TryAddMeshButton(pendingMeshId);
            }

            return addedAnyButton;
        }

        /// <summary>
        /// Called when a response emptied the queue before the poller ran out.
        /// </summary>
        private void StopWaitingForMeshInfo()
        {
            HandleSocialEvents.OnGetBasicMeshInfoDataReceived -= OnBasicMeshInfoDataReceived;
            _waitingForMeshInfo = false;
            if (_pendingMeshInfoCoroutine != null)
            {
                StopCoroutine(_pendingMeshInfoCoroutine);
                _pendingMeshInfoCoroutine = null;
            }
        }

        /// <summary>
        /// Shorthand for the metadata queue.
        /// </summary>
        private void LogPendingMeshesSkipped(string reason)
        {
            LogPendingMeshesSkipped(_pendingMeshInfoIds, reason);
        }

        /// <summary>
        /// Turns off the loading indicator for each listed id that has a live button; the ids
        /// themselves stay queued.
        /// </summary>
        private void LogPendingMeshesSkipped(List<string> meshIds, string reason)
        {
            foreach (var meshId in meshIds)
            {
                if (_meshButtonUIs.TryGetValue(meshId, out var itemObject) && itemObject != null)
                    itemObject.SetMeshDataLoading(false);
            }
        }
        
        /// <summary>
        /// The first call runs before the second, so the button placed at index 0 is not moved by
        /// the second call.
        /// </summary>
        private void ReorderPrimitiveButtons()
        {
            ReorderChild(_meshButtonScrollContent.transform, "Mesh_b62bcad7", 0);
            ReorderChild(_meshButtonScrollContent.transform, "Mesh_dceb7fdd", 1);
        }
        
        /// <summary>
        /// Moves the first child whose name contains partialName to newPosition, clamped to the
        /// child range. For example, with 5 children, a target at index 2 and newPosition 9: the
        /// clamp gives 4, detaching leaves 4 children, 4 is not below 4, so the child is reattached
        /// as last, which is index 4.
        /// </summary>
        private void ReorderChild(Transform parentTransform, string partialName, int newPosition)
        {
            var childCount = parentTransform.childCount;
            Transform targetChild = null;
            var currentIndex = -1;

            // Buscar el hijo que contiene el nombre parcial
            for (var i = 0; i < childCount; i++)
            {
                var child = parentTransform.GetChild(i);
                if (child.name.Contains(partialName))
                {
                    targetChild = child;
                    currentIndex = i;
                    break;
                }
            }

            // Si se encontró el hijo, reubicarlo
            if (targetChild != null && currentIndex != -1)
            {
                newPosition = Mathf.Clamp(newPosition, 0, childCount - 1);

                if (newPosition != currentIndex)
                {
                    // Detaching shrinks childCount by one, which is why the check below compares
                    // against the current count rather than the one captured earlier.
                    targetChild.SetParent(null);

                    // Si newPosition está dentro del rango actual, insertar en esa posición
                    if (newPosition < parentTransform.childCount)
                    {
                        targetChild.SetParent(parentTransform);
                        targetChild.SetSiblingIndex(newPosition);
                    }
                    else
                    {
                        // Si newPosition es igual al childCount, colocarlo como último hijo
                        targetChild.SetParent(parentTransform);
                        targetChild.SetAsLastSibling();
                    }
                }
            }
        }

        /// <summary>
        /// A click on a mesh that is not ready only requeues it and sends a request. Otherwise the
        /// offsets default to zero position and rotation and a scale of 3 when the id has no
        /// dictionary entry.
        /// </summary>
        public void OnSolidItemSelected(PointerEventData eventData, string meshID)
        {
            var meshData = MeshManager.Instance.GetMeshData(meshID);
            if (meshData == null)
            {
                // Guards against a duplicate entry, because AddAvailablePendingMeshButtons would
                // otherwise handle the same id twice.
                if (!_pendingMeshInfoIds.Contains(meshID))
                    _pendingMeshInfoIds.Add(meshID);

                RequestMissingMeshInfo();
                return;
            }

            if (!IsMeshBaseDataReady(meshData))
            {
                QueueMissingMeshData(meshID);
                return;
            }
            

            var tmpPosOffset = Vector3.zero;
            var tmpRotOffset = Vector3.zero;
            var tmpScaleOffset = 3f;

            if (ShapeTransformOffsetDict.ContainsKey(meshID))
            {
                tmpPosOffset = ShapeTransformOffsetDict[meshID].Position;
                tmpRotOffset = ShapeTransformOffsetDict[meshID].Rotation;
                tmpScaleOffset = ShapeTransformOffsetDict[meshID].Scale;
            }

            // The state is switched before CurrentState is read, so the cast below finds the
            // add-primitive state; if the cast fails, nothing is spawned.
            if (DrawingManager.CurrentSketchState != SketchStateType.AddPrimitiveSolid)
            {
                DrawingManager.ChangeSketchState(SketchStateType.AddPrimitiveSolid);
            }

            var sketchState = DrawingManager.SketchStateHandler.CurrentState as SketchDrawingState_AddPrimitiveShape;
            if (sketchState != null)
            {
                sketchState.SetCandidateToSpawn(meshID, tmpPosOffset, tmpRotOffset, tmpScaleOffset);
            }
        }
    }
}
