/*
 * Scrolls one UILabel sideways with an NGUI TweenPosition when its text is wider than the
 * enclosing UIPanel, and returns it to its original x when the text fits again. Update polls the
 * label text every frame and calls OnLabelTextChanged on any change. All positions are measured
 * from the local position cached in Awake.
 */
using UnityEngine;
namespace CyneRa.Legacy
{
    public class LabelScroller : MonoBehaviour
    {
        private TweenPosition _cachedTweener;

        public float arStartX = 200f;
        public float arStartY = -7f;
        public float pixelsPerSecond = 10.0f;
        [SerializeField] private UILabel _label;

        /// <summary>
        /// Falls back to the UILabel on this GameObject when none is serialized.
        /// </summary>
        public UILabel TargetLabel
        {
            get
            {
                if (_label == null)
                {
                    _label = gameObject.GetComponent<UILabel>();
                }
                return _label;
            }
        }

        public string previousText = "";
        public Vector2 CachedDefaultStartLocalPos { get; private set; }
        public float startX;
        public AnimationCurve animCurve;
        public bool centerAligned;
        void Awake()
        {
            // Cached before any tween moves the label, so every scroll and reset starts from the
            // original x.
            CachedDefaultStartLocalPos = new Vector2(transform.localPosition.x, transform.localPosition.y);
        }
        
        void Start()
        {
            if (_label == null)
            {
                _label = gameObject.GetComponent<UILabel>();
            }
        }

        void OnEnable()
        {
            if(_cachedTweener != null)
            {
                _cachedTweener.ResetToBeginning();
            }
        }

        public void OnLabelTextChanged()
        {
            // Recording the text first means Update calls this only once per change.
            previousText = TargetLabel.text;

            int width = TargetLabel.width;
            UIPanel panel = NGUITools.FindInParents<UIPanel>(TargetLabel.gameObject);
            startX = CachedDefaultStartLocalPos.x;
            bool arabicText = ArabicSupport.ArabicFixer.HasArabicCharacters(TargetLabel.text);
            float positionX = startX;
            float positionY = transform.localPosition.y;

            if (panel != null)
            {
                // Left-aligned labels scroll when wider than the panel minus 10; centred labels
                // scroll only when wider than the panel itself.
                if ((!centerAligned && width > panel.width - 10f) || (centerAligned && width > panel.width))
                {
                    // The tween is added once and then reused; later calls only recompute its x
                    // range and duration.
                    TweenPosition p = TargetLabel.GetComponent<TweenPosition>();
                    if (p == null)
                    {
                        p = TargetLabel.gameObject.AddComponent<TweenPosition>();
                        p.from.x = positionX;
                        p.from.y = positionY;
                        p.to.y = positionY;
                        p.style = UITweener.Style.BounceOnce;
                        p.animationCurve = animCurve;
                    }
                    if (p != null)
                    {
                        p.enabled = true;
                        if (centerAligned)
                        {
                            // Centred labels swing evenly around the start. Width 300 in a 200
                            // panel gives (100 + 20) / 2 = 60, so x runs from start - 60 to start
                            // + 60.
                            float distanceToMove = ((width - panel.width) + 20) / 2;
                            p.from.x = positionX - distanceToMove;
                            p.to.x = positionX + distanceToMove;
                        }
                        else
                        {
                            // Left-aligned labels move left by the overflow plus 20. Width 300,
                            // panel 200 and start 0 give to.x = -120.
                            p.to.x = positionX - (width - panel.width) - 20;
                        }
                        // Duration is travel divided by speed. Both examples travel 120 pixels, so
                        // at 10 pixels per second each takes 12 seconds.
                        p.duration = Mathf.Abs(p.to.x-(centerAligned ? p.from.x : positionX))/pixelsPerSecond;

                        // Text containing Arabic characters plays the tween in reverse, so it runs
                        // from the opposite end.
                        if (arabicText)
                        {
                            p.PlayReverse();
                        }
                        else
                        {
                            p.PlayForward();
                        }

                        p.ResetToBeginning();
                    }
                }
                else
                {
                    // When the text fits, an enabled tween is turned off and the label is put back
                    // at the cached x.
                    TweenPosition p = TargetLabel.GetComponent<TweenPosition>();
                    if (p != null)
                    {
                        if (p.enabled)
                        {
                            p.enabled = false;
                            TargetLabel.transform.localPosition = new Vector3(CachedDefaultStartLocalPos.x, positionY, 0.0f);
                        }
                    }
                }
            }
        }

        void Update()
        {
            if (TargetLabel != null)
            {
                if (previousText != TargetLabel.text)
                {
                    OnLabelTextChanged();
                }
            }
        }
    }
}
