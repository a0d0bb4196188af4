/*
 * Plays a looping slideshow of sprites on two stacked image layers. Each photo gets its own
 * sequence that fades in, drifts from the start position to the end position and fades out. When
 * the fade-out begins, the sequence calls NextPhoto, which loads the next sprite into the other
 * layer so the two crossfade. BeginPlay starts the chain; StopPlay ends it by setting a flag that
 * NextPhoto checks, then fades both layers out.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetsCollab_LoadingViewPhotoPlayer : MonoBehaviour
    {
        [SerializeField] private List<Sprite> _photoList;

        [SerializeField] private Image _photoOne;
        [SerializeField] private CanvasGroup _photoOneCanvas;
        [SerializeField] private Image _photoTwo;
        [SerializeField] private CanvasGroup _photoTwoCanvas;

        /// <summary>
        /// Index of the next sprite to show; it wraps to 0 after the last sprite.
        /// </summary>
        private int _photoIndex = 0;
        
        [SerializeField] private float _displayTime;
        [SerializeField] private float _transitionTime;

        [SerializeField] private Vector3 _initialLocalPos;
        [SerializeField] private Vector3 _finalLocalPos;

        private Sequence _cacheSequenceOne, _cacheSequenceTwo;
        private bool _stopped;

        public void BeginPlay()
        {
            // An empty list shows nothing and leaves the chain unstarted.
            if(_photoList.Count <= 0) return;
            
            _photoIndex = 0;
            _photoOne.color = Color.white;
            _photoTwo.color = Color.white;
            _stopped = false;

            NextPhoto();
        }

        public void StopPlay()
        {
            _stopped = true;
            if(_cacheSequenceOne != null) _cacheSequenceOne.Kill();
            if(_cacheSequenceTwo != null) _cacheSequenceTwo.Kill();
            _photoOneCanvas.DOFade(0f, 1f);
            _photoTwoCanvas.DOFade(0f, 1f);
        }

        /// <summary>
        /// Flips the layer parity at each wrap when the count is odd, so the first photo never
        /// lands on the layer the last photo is still fading out.
        /// </summary>
        int _oddOffset = 0;
        private void NextPhoto()
        {
            if(_stopped)    return;
            

            if (_photoIndex >= _photoList.Count)
            {
                // For example, with 3 photos, indexes 0, 1 and 2 use layers one, two and one; the
                // offset becomes (0+3)%2=1, so index 0 goes to layer two. With an even count the
                // offset stays the same.
                _oddOffset = (_oddOffset + _photoList.Count) % 2;
                _photoIndex = 0;
            }
            
            if ((_photoIndex + _oddOffset) % 2 == 0)
            {
                _photoOneCanvas.alpha = 0f;
                if(_cacheSequenceOne != null) DOTween.Kill(_cacheSequenceOne);
                _cacheSequenceOne = DOTween.Sequence();
                _photoOne.sprite = _photoList[_photoIndex];
                _photoOneCanvas.transform.localPosition = _initialLocalPos;

                _cacheSequenceOne.Append(_photoOneCanvas.DOFade(1f, _transitionTime));
                // With a display time of 5 s and a transition time of 1 s: fade in from 0 to 1 s,
                // move from 0 to 5 s, then fade out and start the next photo at 4 s, so photos
                // change every 4 s. The timing assumes the display time is at least the transition
                // time.
                _cacheSequenceOne.Insert(0f, _photoOneCanvas.transform.DOLocalMove(_finalLocalPos, _displayTime).SetEase(Ease.OutSine));
                _cacheSequenceOne.Insert(_displayTime - _transitionTime, _photoOneCanvas.DOFade(0f, _transitionTime));
                _cacheSequenceOne.InsertCallback(_displayTime - _transitionTime, NextPhoto);
                _cacheSequenceOne.OnComplete(() =>
                {
                    _photoOneCanvas.alpha = 0f;
                });
                
                _cacheSequenceOne.Play();
            }
            else
            {
                _photoTwoCanvas.alpha = 0f;
                if(_cacheSequenceTwo != null) DOTween.Kill(_cacheSequenceTwo);
                _cacheSequenceTwo = DOTween.Sequence();
                _photoTwo.sprite = _photoList[_photoIndex];
                _photoTwoCanvas.transform.localPosition = _initialLocalPos;

                _cacheSequenceTwo.Append(_photoTwoCanvas.DOFade(1f, _transitionTime));
                _cacheSequenceTwo.Insert(0f, _photoTwoCanvas.transform.DOLocalMove(_finalLocalPos, _displayTime).SetEase(Ease.OutSine));
                _cacheSequenceTwo.Insert(_displayTime - _transitionTime, _photoTwoCanvas.DOFade(0f, _transitionTime));
                _cacheSequenceTwo.InsertCallback(_displayTime - _transitionTime, NextPhoto);
                _cacheSequenceTwo.OnComplete(() =>
                {
                    _photoTwoCanvas.alpha = 0f;
                });
                
                _cacheSequenceTwo.Play();
            }

            _photoIndex++;
        }
    }
}
