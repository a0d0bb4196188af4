/*
 * Shows one primitive mesh as a draggable thumbnail tile in the stereo view. InitMeshData binds
 * the tile to a mesh, subscribes to its texture changes and shows any texture it already has.
 * Otherwise, when online, FetchMeshThumbnail downloads the texture through the social manager. The
 * loading icon stays on while mesh data or image data is pending, and _isClickable, recomputed in
 * RefreshLoadingState, gates clicks and drag starts. During a drag the tile is lifted to a higher
 * parent and scaled up.
 */
using CyneRa.Legacy;
using Sketch.Helper;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class StereoView_PrimitiveFakeDraggableItemUI : FakeDraggableItemUI
    {
        [Header("Internal Components")]
        [SerializeField] private Image _meshImage;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image _outlineImage;
        [SerializeField] private GameObject _loadingIcon;
        [SerializeField] private EventTrigger _localEventTrigger;

        /// <summary>
        /// The mesh the tile currently shows. Fetches compare against it to tell whether the tile
        /// was rebound in the meantime.
        /// </summary>
        private DataModelMesh _targetMeshData;
        /// <summary>
        /// Non-null while a fetch runs for this tile, which keeps the tile to one fetch at a time.
        /// </summary>
        private Coroutine _fetchMeshThumbnailCoroutine;
        /// <summary>
        /// Set from outside through SetMeshDataLoading, and combined with _isWaitingForImageData to
        /// drive the loading icon.
        /// </summary>
        private bool _isWaitingForMeshData;
        private bool _isWaitingForImageData;
        private bool _isClickable;

        [Header("Internal Settings")]
        [SerializeField] private float _highlightScaleFactor = 1.2f;

        private void OnDestroy()
        {
            if (_targetMeshData != null)
            {
                _targetMeshData.onTextureChangedE -= OnTextureChanged;
            }
        }

        public void SetMeshDataLoading(bool isLoading)
        {
            _isWaitingForMeshData = isLoading;
            RefreshLoadingState();
        }

        public void InitMeshData(DataModelMesh targetMeshData)
        {
            // Removing the old mesh's handler first means a rebound tile never reacts to a mesh it
            // no longer shows.
            if (_targetMeshData != null)
            {
                _targetMeshData.onTextureChangedE -= OnTextureChanged;
            }

            _targetMeshData = targetMeshData;
            // A null mesh clears the image and ends the image wait, which leaves the tile
            // unclickable.
            if (_targetMeshData == null)
            {
                _isWaitingForImageData = false;
                ClearMeshImage();
                RefreshLoadingState();
                return;
            }

            _targetMeshData.onTextureChangedE += OnTextureChanged;

            if (TrySetMeshImage())
            {
                _isWaitingForImageData = false;
                RefreshLoadingState();
                return;
            }

            // Offline, or without a social manager, the tile stops waiting and becomes clickable
            // with its image hidden.
            if (SocialManager.Instance != null && SocialManager.IsConnectedToInternet)
            {
                _isWaitingForImageData = true;
                RefreshLoadingState();
                // If a fetch for an earlier mesh is still running, none is started here. That
                // fetch's finally block sees the change and starts one for this mesh.
                if (_fetchMeshThumbnailCoroutine == null)
                {
                    _fetchMeshThumbnailCoroutine = StartCoroutine(FetchMeshThumbnail());
                }
            }
            else
            {
                _isWaitingForImageData = false;
                RefreshLoadingState();
            }
        }

        /// <summary>
        /// Builds a sprite over the whole texture with a centred pivot. For example, a 256 by 128
        /// texture gives a rect from (0,0) to (256,128). A mesh without a texture hides the image
        /// and returns false.
        /// </summary>
        private bool TrySetMeshImage()
        {
            if (_targetMeshData == null || _meshImage == null)
            {
                return false;
            }

            var texture = _targetMeshData.GetTexture();
            if (texture == null)
            {
                ClearMeshImage();
                return false;
            }

            var rect = new Rect(0f, 0f, texture.width, texture.height);
            var pivot = new Vector2(0.5f, 0.5f);
            _meshImage.sprite = Sprite.Create(texture, rect, pivot);
            _meshImage.enabled = true;
            return true;
        }

        private IEnumerator FetchMeshThumbnail()
        {
            // The mesh is captured at the start, so every later step refers to the mesh this fetch
            // began with even if the tile is rebound.
            var meshData = _targetMeshData;
            var socialManager = SocialManager.Instance;
            if (meshData == null || socialManager == null)
            {
                _isWaitingForImageData = false;
                _fetchMeshThumbnailCoroutine = null;
                RefreshLoadingState();
                yield break;
            }

            // Another tile is already downloading this mesh's texture; this tile is updated
            // through onTextureChangedE when it arrives, and waits for that download to end so a
            // failed one does not leave it loading.
            if (meshData.isTextureRequestRunning)
            {
                yield return new WaitWhile(() => meshData.isTextureRequestRunning);
                _fetchMeshThumbnailCoroutine = null;
                // The tile still shows the same mesh, so its wait ends whether the other download
                // delivered a texture or not.
                if (_targetMeshData == meshData)
                {
                    _isWaitingForImageData = false;
                    RefreshLoadingState();
                }
                else if (_isWaitingForImageData)
                {
                    _fetchMeshThumbnailCoroutine = StartCoroutine(FetchMeshThumbnail());
                }
                yield break;
            }

            // Setting the flag before the first yield lets other tiles that show this mesh wait
            // instead of starting a second download.
            meshData.isTextureRequestRunning = true;
            // Without a picture URL the path is built from the unique ID, so an ID of abc gives
            // img/mesh/thumbnail/abc.jpg. A location ending in neither .jpg nor .png gets .jpg
            // appended, so foo/bar becomes foo/bar.jpg.
            var location = !string.IsNullOrEmpty(meshData.pictureUrl)
                ? meshData.pictureUrl
                : "img/mesh/thumbnail/" + meshData.uniqueID + ".jpg";

            if (!location.EndsWith(".jpg") && !location.EndsWith(".png"))
            {
                location += ".jpg";
            }

            try
            {
                yield return StartCoroutine(socialManager.LoadTexturePerformQuery(location, "", 2));

                // The texture is read from the manager's requested-texture table and then removed
                // from it. If no texture is found, the tile ends up with no image.
                Texture2D tex = null;
                if (socialManager != null &&
                    socialManager.m_dRequestedTextures.TryGetValue(location, out tex))
                {
                    socialManager.m_dRequestedTextures.Remove(location);
                }

                if (tex != null)
                {
                    meshData.SetTexture(tex, true, false);
                    if (_targetMeshData == meshData)
                    {
                        TrySetMeshImage();
                    }
                }
            }
            finally
            {
                // Runs whether or not a texture arrived, so the shared flag is cleared and the
                // loading state is refreshed in both cases.
                meshData.isTextureRequestRunning = false;
                _fetchMeshThumbnailCoroutine = null;
                if (_targetMeshData == meshData)
                {
                    _isWaitingForImageData = false;
                    TrySetMeshImage();
                    RefreshLoadingState();
                }
                else if (_isWaitingForImageData)
                {
                    // The tile was handed another mesh while this fetch ran, and InitMeshData left
                    // its picture to this fetch; it is fetched now.
                    _fetchMeshThumbnailCoroutine = StartCoroutine(FetchMeshThumbnail());
                }
            }
        }

        private void OnTextureChanged()
        {
            // Only a texture that can be shown ends the image wait. Otherwise the state is left as
            // it is.
            if (TrySetMeshImage())
            {
                _isWaitingForImageData = false;
                RefreshLoadingState();
            }
        }

        private void ClearMeshImage()
        {
            if (_meshImage == null)
            {
                return;
            }

            _meshImage.sprite = null;
            _meshImage.enabled = false;
        }

        /// <summary>
        /// For example, with a mesh bound and its data loaded but the image still downloading, the
        /// icon shows and the tile can be neither clicked nor dragged. Once the image wait ends, it
        /// becomes clickable.
        /// </summary>
        private void RefreshLoadingState()
        {
            var isLoading = _isWaitingForMeshData || _isWaitingForImageData;
            if (_loadingIcon != null)
            {
                _loadingIcon.SetActive(isLoading);
            }

            _isClickable = !isLoading && _targetMeshData != null;
        }

        public void ConfigureEventData(Action<PointerEventData, string> insertEvent, string meshID)
        {
            // Reuses the first PointerClick entry or adds one, so repeated calls do not pile up
            // entries.
            EventTrigger.Entry localEvent = null;
            foreach (var trigger in _localEventTrigger.triggers)
            {
                if (trigger.eventID == EventTriggerType.PointerClick)
                {
                    localEvent = trigger;
                    break;
                }
            }

            if (localEvent == null)
            {
                localEvent = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                _localEventTrigger.triggers.Add(localEvent);
            }

            // The click check happens when the click fires, not when it is registered, so a
            // listener added while loading begins working once loading ends. A tile configured
            // again drops its earlier listener, so a click inserts only the last mesh ID.
            localEvent.callback.RemoveAllListeners();
            localEvent.callback.AddListener((eventData) =>
            {
                if (!_isClickable)
                    return;

                insertEvent.Invoke((PointerEventData)eventData, meshID);
            });
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // A drag can start only on a clickable tile.
            if (!_isClickable)
                return;

            base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            // A drag already under way continues even if the tile stops being clickable. Only
            // drags that never started are ignored.
            if (!_isClickable && _currentDragStatus == DraggableStatusType.None)
                return;

            base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            // Only started drags are ended, so a drag refused in OnBeginDrag never reaches the
            // base end logic.
            if (_currentDragStatus == DraggableStatusType.None)
                return;

            base.OnEndDrag(eventData);
        }

        protected override void CachedAndReParent()
        {
            // Parent and sibling index are cached so the base ResetParent can put the tile back
            // where it was.
            _cachedParent = transform.parent;
            _cachedIndex = transform.GetSiblingIndex();
            transform.parent = _cachedParent.parent.parent; //Buttons & Thumbnails & Row
            ToggleHighlightBehaviour(true);
        }

        protected override void ResetParent()
        {
            base.ResetParent();
            ToggleHighlightBehaviour(false);
        }

        private void ToggleHighlightBehaviour(bool to)
        {
            // Resetting to unit scale first keeps repeated calls from compounding. On gives the
            // highlight factor, and off leaves the scale at one.
            transform.localScale = Vector3.one;
            if (to)
            {
                transform.localScale = Vector3.one * _highlightScaleFactor;
            }
        }
    }
}
