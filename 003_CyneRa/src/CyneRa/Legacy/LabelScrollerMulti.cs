/*
 * Scrolls a row of UILabels as one unit by tweening the parent of the first label when their
 * combined width overflows the panel. Update compares each label's text with previousTexts and
 * calls OnLabelTextChanged once if any text changed. startX is recorded from the parent's position
 * when the tween is first created, and every later run reuses it.
 */
using UnityEngine;
namespace CyneRa.Legacy
{
    public class LabelScrollerMulti : MonoBehaviour
    {
        public UILabel[] labels;
        public string[] previousTexts;
        public float startX;
        public float pixelsPerSecond = 10.0f;
        public AnimationCurve animCurve;
        public bool centerAligned;

        void Start()
        {
            // With no labels assigned, the UILabel on this GameObject becomes the only entry.
            if (labels.Length == 0)
            {
                labels = new UILabel[1];
                labels[0] = gameObject.GetComponent<UILabel>();
            }
        }

        public void OnLabelTextChanged()
        {
            if (labels.Length == 0)
            {
                return;
            }

            int totalWidth = 0;
            // Null and inactive labels are left out of the total, so hiding one can stop the
            // scroll.
            for (int i = 0; i < labels.Length; ++i)
            {
                if (labels[i] != null && labels[i].gameObject.activeSelf)
                {
                    totalWidth += labels[i].width;
                }
            }

            // Only this parent moves, so all labels are expected to sit under the first label's
            // parent.
            Transform parentTransform = labels[0].transform.parent;
            UIPanel panel = NGUITools.FindInParents<UIPanel>(labels[0].gameObject);

            if (panel != null)
            {
                if ((!centerAligned && totalWidth > panel.width - 10f) || (centerAligned && totalWidth > panel.width))
                {
                    TweenPosition p = parentTransform.GetComponent<TweenPosition>();
                    if (p == null)
                    {
                        p = parentTransform.gameObject.AddComponent<TweenPosition>();
                        // startX is captured only here, before the new tween moves the parent; the
                        // fit branch restores the parent to it.
                        startX = parentTransform.localPosition.x;
                        p.from.x = startX;
                        p.from.y = parentTransform.localPosition.y;
                        p.to.y = parentTransform.localPosition.y;
                        p.style = UITweener.Style.BounceOnce;
                        p.animationCurve = animCurve;
                    }
                    if (p != null)
                    {
                        p.enabled = true;
                        if (centerAligned)
                        {
                            // Same maths as a single label: labels totalling 300 in a 200 panel
                            // swing 60 either side of startX, which takes 12 seconds at 10 pixels
                            // per second.
                            float distanceToMove = ((totalWidth - panel.width) + 20) / 2;
                            p.from.x = startX - distanceToMove;
                            p.to.x = startX + distanceToMove;
                        }
                        else
                        {
                            p.to.x = startX - (totalWidth - panel.width) - 20;
                        }
                        p.duration = Mathf.Abs(p.to.x - (centerAligned ? p.from.x : startX)) / pixelsPerSecond;
                        p.PlayForward();
                    }
                }
                else
                {
                    TweenPosition p = parentTransform.GetComponent<TweenPosition>();
                    if (p != null)
                    {
                        if (p.enabled)
                        {
                            p.enabled = false;
                            parentTransform.localPosition = new Vector3(startX, parentTransform.localPosition.y, 0.0f);
                        }
                    }
                }
            }
        }

        void Update()
        {
            bool updated = false;
            if (labels.Length != previousTexts.Length)
            {
                // A resized array starts full of nulls, so every label with non-null text counts
                // as changed this frame.
                previousTexts = new string[labels.Length];
            }

            for (int i = 0; i < labels.Length; ++i)
            {
                if (labels[i] != null && labels[i].text != previousTexts[i])
                {
                    previousTexts[i] = labels[i].text;
                    updated = true;
                }
            }

            if (updated)
            {
                OnLabelTextChanged();
            }
        }
    }
}
