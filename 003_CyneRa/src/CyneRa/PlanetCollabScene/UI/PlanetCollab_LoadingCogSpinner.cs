/*
 * Spins this object's RectTransform without end using DOTween. Each loop rotates by rotationVector
 * with in-out easing, and Incremental looping adds that rotation again so the angle keeps growing.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_LoadingCogSpinner : MonoBehaviour
    {
        /// <summary>
        /// Seconds per loop, so larger values spin slower.
        /// </summary>
        public float rotateSpeed = 3;
        public Vector3 rotationVector = new Vector3(0, 0, 360);
        private RectTransform rt;

        public void Start()
        {
            rt = this.GetComponent<RectTransform>();
            rt.DORotate(rotationVector, rotateSpeed, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental)
                .SetEase(Ease.InOutQuad).OnComplete(() =>
                {
                    return;
                });
            }
        }
}
