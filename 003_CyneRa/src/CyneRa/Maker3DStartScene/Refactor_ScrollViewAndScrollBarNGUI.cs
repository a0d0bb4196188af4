using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Keeps an NGUI scroll bar within a minimum and maximum value and shows or hides
    /// the scroll view and bar together with this component.
    /// </summary>
    public class Refactor_ScrollViewAndScrollBarNGUI : MonoBehaviour
    {
        [SerializeField] private UIScrollView _packsScrollView;
    
        [SerializeField] private UIScrollBar _packsScrollBar;
    
        /// <summary>
        /// The defaults keep the bar just short of 0 and 1.
        /// </summary>
        [SerializeField] private float _scrollBarMinValue = 0.01f;
        [SerializeField] private float _scrollBarMaxValue = 0.99f;
    
    
        private void Start()
        {
            // Start runs after the first OnEnable, so this overrides any position set by that
            // reset.
            _packsScrollBar.value = 0f;
        }
    
        private void OnEnable()
        {
            _packsScrollView.ResetPosition();
            
            _packsScrollBar.gameObject.SetActive(true);
            _packsScrollView.gameObject.SetActive(true);
        }
    
        private void OnDisable()
        {
            _packsScrollView.ResetPosition();
    
            _packsScrollBar.gameObject.SetActive(false);
            _packsScrollView.gameObject.SetActive(false);
        }
    
        public void OnScrollBarValueChanged()
        {
            var value = _packsScrollBar.value;

            // Writing the value back may trigger this handler again, but the clamped value is then
            // unchanged.
            _packsScrollBar.value = Mathf.Clamp(value, _scrollBarMinValue, _scrollBarMaxValue);
        }
    }
}
