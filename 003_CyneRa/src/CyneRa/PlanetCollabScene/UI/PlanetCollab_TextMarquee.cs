/*
 * Loops a Scrollbar's value from 0 to 1 and back forever with a DOTween tween, so the linked text
 * scrolls back and forth. StartTextMarquee creates the loop, replacing it only when the label text
 * differs from the text cached at the last start; OnDisable kills the tween and forgets the text,
 * so the next start begins fresh.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    using DG.Tweening;
    using UnityEngine.UI;
    public class PlanetCollab_TextMarquee : MonoBehaviour
    {
        [SerializeField]
        private float _characterScrollSpeed = 5f;
        [SerializeField]
        private Scrollbar _scrollBar;
        [SerializeField]
        private TMP_Text _textField;

        private string _cachedText;
        private Tween _cachedTween;

        public void StartTextMarquee()
        {
            // An existing tween is kept for unchanged text; for new text it is replaced with one
            // timed to the new length.
            if (_cachedTween != null)
            {
                if (_cachedText == _textField.text) return;
                ResetTextMarquee();
                _cachedText = _textField.text;
                return;
            }
            // Duration grows with text length: 20 characters at the default 5 per second gives 4 s
            // per pass.
            var _duration = _textField.text.Length / _characterScrollSpeed;
            _cachedText = _textField.text;
            _cachedTween = DOTween.To(x => _scrollBar.value = x, 0f, 1f, _duration).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
        }
        public void ResetTextMarquee()
        {
            _cachedTween.Kill();
            _cachedTween = null;
            var _duration = _textField.text.Length / _characterScrollSpeed;
            _cachedTween = DOTween.To(x => _scrollBar.value = x, 0f, 1f, _duration).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable()
        {
            if(_cachedTween!=null)
            {
                _cachedTween.Kill();
                _cachedTween = null;
            }
            _cachedText = null;
        }
    }
}
