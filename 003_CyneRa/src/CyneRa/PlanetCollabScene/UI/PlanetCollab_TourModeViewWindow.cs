/*
 * A single thumbnail window in the tour-mode view. Init sets its index, design ID and parent,
 * fades the window in and asks the parent for its texture. The texture arrives through
 * ReceieveTextureDirect, which shows it or a fallback and hides the loading overlay. Clicks ask
 * the parent to go to the design, and Delete releases the texture before destroying the window.
 */
using Custom.PriorityEventService;
using DG.Tweening;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_TourModeViewWindow : MonoBehaviour
    {
        public int index;
        private string _planetDesignIDS;
        public RawImage displayPreview;
        public PlanetCollab_TourModeViewUI masterParent;
        [SerializeField] private GameObject loadingScreen;
        /// <summary>
        /// Cached in Init, so Move and Scale need Init to have run first.
        /// </summary>
        private RectTransform rTransform;
        [SerializeField] private Texture2D failTexture;
        [SerializeField] private CanvasGroup alphaGrouped;
        [SerializeField] private GameObject pressedOverlay;


        public string GetPlanetDesignID()
        {
            return _planetDesignIDS;
        }

        public void Move(Vector3 pos)
        {
            rTransform.position = pos;
        }

        public void Scale(Vector3 scale)
        {
            rTransform.localScale = scale;
        }

        public void Init(int i, string id, PlanetCollab_TourModeViewUI parent)
        {
            index = i;
            _planetDesignIDS = id;
            masterParent = parent;
            rTransform = GetComponent<RectTransform>();
            alphaGrouped.DOFade(1, 0.5f);
            GetTexture();
        }

        public void ReceieveTextureDirect(Texture2D display)
        {
            // A null texture shows failTexture instead; either way the loading overlay is hidden
            // and the canvas group is disabled, so its alpha no longer applies.
            if (display != null)
            {
                displayPreview.texture = display;
                loadingScreen.SetActive(false);
                alphaGrouped.enabled = false;
            }
            else
            {
                displayPreview.texture = failTexture;
                loadingScreen.SetActive(false);

                alphaGrouped.enabled = false;
            }
        }

        private void HandleReplies(object data)
        {
            if (data == null)
            {
                return;
            }
            // The payload must box a (string, int, Texture2D) tuple; any other type becomes null
            // here and shows the fail texture.
            var textureInfo = data as (string planetID, int index, Texture2D snapshot)?;
            if (textureInfo == null)
            {
                Debug.Log($"Texture fetching for {index} indexed window has failed");
                loadingScreen.SetActive(false);
                displayPreview.texture = failTexture;
                alphaGrouped.enabled = false;
                return;
            }
            ReceieveTextureDirect(textureInfo.Value.snapshot);
            loadingScreen.SetActive(false);
            alphaGrouped.enabled = false;
            // Tells the parent that this design's texture has arrived.
            masterParent.WindowTextureCallback(_planetDesignIDS);
        }

        public void ReleaseTexture()
        {
            masterParent.RequestReleaseTexture(_planetDesignIDS);
            // Shows the loading overlay again and re-enables the canvas group so its alpha applies
            // once more.
            loadingScreen.SetActive(true);
            alphaGrouped.enabled = true;
        }

        public void GetTexture()
        {
            masterParent.RequestTexture(_planetDesignIDS, this);
        }

        public void OnMouseDown()
        {
            masterParent.GoToDesign(_planetDesignIDS);
            pressedOverlay.SetActive(true);
        }

        public void OnMouseUp()
        {
            pressedOverlay.SetActive(false);
        }

        public void Delete()
        {
            // Kills the tweens on the canvas group first, so the fade started in Init does not run
            // on a destroyed object.
            DOTween.Kill(alphaGrouped);
            ReleaseTexture();
            Destroy(gameObject);
        }
    }
}
