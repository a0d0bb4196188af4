/*
 * On each enable, snaps the object's scale to zero, plays a sound at a random pitch between 1.1
 * and 1.88, and tweens the scale to 1 over 0.75 seconds with overshoot; on disable, kills the
 * tween so it stops mid-scale.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ScaleOnEnable : MonoBehaviour
    {
        private void OnEnable()
        {
            transform.localScale = Vector3.zero;
            MasterAudio.PlaySoundAndForget("Woosh", 1, Random.Range(1.1f, 1.88f), 0, "Woosh4");
            transform.DOScale(1, 0.75f).SetEase(Ease.OutBack);
        }

        private void OnDisable()
        {
            transform.DOKill();
        }
    }
}
