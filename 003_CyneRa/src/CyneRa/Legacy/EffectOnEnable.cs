/*
 * Plays an entrance effect each time the object is enabled. Effect 1 spins it by -1 on y over 0.5
 * s; effect 0 grows it from zero scale with a random-pitch whoosh. A coroutine snaps the object to
 * its final rotation or scale after one second. OnDisable stops the tween and resets it, and the
 * TweenPosition is re-enabled only when the scale-up completes.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EffectOnEnable : MonoBehaviour
    {
        public int effect;
        private TweenPosition _tween;

        private void Awake()
        {
            _tween = GetComponent<TweenPosition>();
        }

        private void OnEnable()
        {
            if (effect == 1)
            {
                iTween.RotateBy(gameObject, iTween.Hash("y", -1f, "time", 0.5f));
            }
            else if (effect == 0)
            {
                transform.localScale = Vector3.zero;
                // iTween calls ScaleComplete on this gameObject when the scale-up ends.
                iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBack", "oncomplete", "ScaleComplete", "oncompletetarget",
                    gameObject));

                MasterAudio.PlaySoundAndForget("Woosh", 1, UnityEngine.Random.Range(1.1f, 1.88f), 0, "Woosh4");
            }

            // Starts for any effect value, but changes the transform only for 0 or 1.
            StartCoroutine(EnsureTweenCompletes(1f));
        }

        IEnumerator EnsureTweenCompletes(float fTime)
        {
            yield return new WaitForSeconds(fTime);
            if (effect == 1)
            {
                transform.rotation = Quaternion.identity;
            }
            else if (effect == 0)
            {
                transform.localScale = Vector3.one;
            }
        }

        private void OnDisable()
        {
            iTween.Stop(gameObject);
            // Removes the iTween component so the next OnEnable starts a fresh tween.
            Destroy(GetComponent<iTween>());
            
            if (_tween)
            {
                _tween.enabled = false;
            }
            
            if (effect == 1)
            {
                transform.rotation = Quaternion.identity;
            }
            else if (effect == 0)
            {
                transform.localScale = Vector3.one;
            }
        }

        private void ScaleComplete()
        {
            if (_tween)
            {
                _tween.enabled = true;
            }
        }
    }
}
