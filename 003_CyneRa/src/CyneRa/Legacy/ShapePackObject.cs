/*
 * Drives one shape pack card in the shape explorer. Awake links its drag camera, and while the
 * card is enabled its clicks go to ShapeExplorer.SelectPack. A flip spins the card half a turn
 * with iTween and hides the front texture a third of the way through; a second flip is refused
 * until iTween reports the first one complete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    
    public class ShapePackObject : MonoBehaviour
    {
        public ShapeExplorer.ShapePackData packData;
        public UITexture frontTexture;

        public float packFlipTime = 0.5f;
        public GameObject loadingIndicator;

        /// <summary>
        /// Tracks which face is meant to show; BeginFlip toggles it and ResetToFrontFace clears it.
        /// </summary>
        private bool _isFlipped = false;
        /// <summary>
        /// Set by BeginFlip and cleared only in FlipComplete, so overlapping flips are refused.
        /// </summary>
        private bool _flipping = false;

        public bool IsFlipping => _flipping;

        void Awake()
        {
            GetComponent<UIDragCamera>().draggableCamera = ShapeExplorer.Instance.featuredDraggableCamera;
        }

        void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps one handler per enabled
            // period.
            UIEventListener.Get(gameObject).onClick += ShapeExplorer.Instance.SelectPack;
        }

        void OnDisable()
        {
            UIEventListener.Get(gameObject).onClick -= ShapeExplorer.Instance.SelectPack;
        }

        public void SetData(ShapeExplorer.ShapePackData packData)
        {
            this.packData = packData;
            LoadPackInfo();
        }

        public void LoadPackInfo()
        {
            
        }

        public void CreateCards()
        {

        }

        #region Pack flip

        public void ResetToFrontFace()
        {
            transform.localRotation = Quaternion.identity;
            frontTexture.gameObject.SetActive(true);
            _isFlipped = false;
        }

        public void BeginFlip(float delay = 0)
        {
            if (_flipping)
                return;

            _flipping = true;
            _isFlipped = !_isFlipped;

            // pack horizontal rotate
            iTween.RotateBy(gameObject, iTween.Hash("y", 0.5f, "delay", delay, "islocal", true, "time", packFlipTime, "easetype", "easeOutCubic", "oncomplete", "FlipComplete", "oncompletetarget", gameObject));

            StartCoroutine(FlipPackUVs(delay));
        }

        IEnumerator FlipPackUVs(float delay)
        {
            // With the default 0.5 s flip, the front is swapped about 0.17 s after the delay.
            yield return new WaitForSeconds(delay + (packFlipTime / 3.0f));
            frontTexture.gameObject.SetActive(!_isFlipped);
        }

        /// <summary>
        /// iTween calls this by its name through oncomplete, so renaming it would leave _flipping
        /// stuck true.
        /// </summary>
        void FlipComplete()
        {
            _flipping = false;
        }

        #endregion

        public void UnlockMesh(string meshId)
        {
            packData.meshIdsInPack.Contains(meshId);
        }

        public void ShowMorePressed(GameObject go = null)
        {
            ShapeExplorer.Instance.featuredUiButton.ChangeSelection(false);
        }
    }
}
