/*
 * A single scene-wide instance displays one tooltip panel that follows the mouse. Showing assigns
 * the localisation key, sizes the background from the text's preferred size plus padding,
 * positions the panel and plays the tweener's show, while hiding is instant. Update repositions
 * the panel every frame while the tweener's target is active. The static helpers go through
 * Instance, so one manager must have run Awake before any tooltip item calls them.
 */
using SmartLocalization.Editor;
using UnityEngine;
using TMPro;

namespace Custom.Tool
{ 
    public class TooltipManager : MonoBehaviour
    {
        public static TooltipManager Instance;
        public static float DelayTriggerTime => Instance.delayToolTipDisplay;
        [Header("Settings")] 
        public float delayToolTipDisplay = 0.1f;
        public float textPaddingSize = 4f;
        
        [Header("External Components")] 
        [SerializeField] protected Camera _uiCamera;
        [SerializeField] protected RectTransform _parentRootRectTransform;
        
        [Header("Internal Components")]
        [SerializeField] protected RectTransform _tweenerRootRectTransform;
        [SerializeField] protected RectTransform _backgroundRectTransform;
        [SerializeField] protected TextMeshProUGUI _tooltipText;
        [SerializeField] protected FadeMoveTweener _tweener;
        [SerializeField] protected LocalisedTextExtension _localisedTextExtention;
        
        protected Vector2 _backgroundSize;
        protected Vector2 _tempToolTipPos;
        
        protected void Awake()
        {
            // The first instance to wake wins; a later one destroys only this component, not its
            // GameObject.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = this;
        }
        
        protected virtual void Start()
        {
            // Overwrites any camera assigned in the inspector with the main camera.
            _uiCamera = Camera.main;
        }
       
        protected virtual void Update()
        {
            if (!_tweener.tweenTarget.activeSelf)
                return;
            UpdateToolTipPosition();
        }
        
        protected virtual void UpdateToolTipPosition()
        {
            // Converts the mouse position into the parent rect's local space and places the panel
            // there. Past the parent's pivot on the right (x > 0), the tweener root shifts left by
            // the background width plus 30, so a 200-wide panel sits at -230. Otherwise it sits at
            // the cursor.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRootRectTransform, Input.mousePosition, _uiCamera, out _tempToolTipPos);
            transform.localPosition = _tempToolTipPos;
            if (_tempToolTipPos.x > 0)
            {
                _tweenerRootRectTransform.localPosition = new Vector3(-_backgroundSize.x - 30, _tweenerRootRectTransform.localPosition.y, _tweenerRootRectTransform.localPosition.z);
            }
            else
            {
                _tweenerRootRectTransform.localPosition = Vector3.zero;
            }
        }

        protected virtual void ShowToolTip(string toolTipLocalisationKey)
        {
            _localisedTextExtention.LocalisedKey = toolTipLocalisationKey;
            // Reads the text's preferred size straight after assigning the key and pads both
            // sides, so 100×20 text with padding 4 gives a 108×28 background.
            _backgroundSize = new Vector2(_tooltipText.preferredWidth + textPaddingSize * 2, _tooltipText.preferredHeight + textPaddingSize * 2);
            _backgroundRectTransform.sizeDelta = _backgroundSize;
            UpdateToolTipPosition();
            _tweener.ShowUI();
        }

        protected virtual void HideToolTip()
        {
            _tweener.InstantHide();
        }

        public static void ShowToolTipStatic(string toolTipLocalisationKey)
        {
            Instance.ShowToolTip(toolTipLocalisationKey);
        }

        public static void HideToolTipStatic()
        {
            Instance.HideToolTip();
        }
    }
}
