/*
 * Serves as the base for in-scene UI elements, holding references to their input, label and
 * sprites and tinting the background by which world axis a selection control vector lies along.
 * UpdateBackgroundColor calls InitColor first, so the three cached colours are parsed lazily, once
 * per instance, before any tint is applied.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class SceneUIBase : MonoBehaviour
    {

        /// <summary>
        /// This chooses which control vector UpdateBackgroundColor reads; types other than Width,
        /// Height and Rotate leave the background colour unchanged.
        /// </summary>
        public InSceneUIType sceneUIType;
        public UIInput uiInput;
        public UILabel uiLabel;
        public UISprite backgroundSprite;
        public UISprite outlineSprite;
        public bool HasInitColors { get; private set; } = false;
        public GameObject childRoot;

        /// <summary>
        /// This reads activeSelf, so it can be true while an inactive parent still hides the
        /// object.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        protected Color _cachedRed, _cachedGreen, _cachedBlue;

        public virtual void UpdateBackgroundColor()
        {
            InitColor();
            switch (sceneUIType)
            {
                case InSceneUIType.Width:
                    // Width tests x, then y, then falls back to z; for example, right = (0,0,-1)
                    // selects _cachedBlue.
                    backgroundSprite.color = ShapeManager.Instance.selectionControlsRightNormalised.x != 0 ? _cachedRed :
                        ShapeManager.Instance.selectionControlsRightNormalised.y != 0 ? _cachedGreen : _cachedBlue;
                    break;
                case InSceneUIType.Height:
                    backgroundSprite.color = ShapeManager.Instance.selectionControlsUpNormalised.x != 0 ? _cachedRed :
                        ShapeManager.Instance.selectionControlsUpNormalised.y != 0 ? _cachedGreen : _cachedBlue;
                    break;
                case InSceneUIType.Rotate:
                    // Rotate tests in the reverse order, z first, then y, with red as the
                    // fallback.
                    backgroundSprite.color = ShapeManager.Instance.selectionControlsForwardNormalised.z != 0 ? _cachedBlue :
                        ShapeManager.Instance.selectionControlsForwardNormalised.y != 0 ? _cachedGreen : _cachedRed;
                    break;
            }
        }

        public virtual void InitColor()
        {
            if (!HasInitColors)
            {
                // The flag is set before parsing, so later calls skip the parse even when a
                // subclass overrides the colours.
                HasInitColors = true;
                ColorUtility.TryParseHtmlString("#EF3742", out _cachedRed);
                ColorUtility.TryParseHtmlString("#82BC00", out _cachedGreen);
                ColorUtility.TryParseHtmlString("#2BABE3", out _cachedBlue);
            }
        }
    }
}
