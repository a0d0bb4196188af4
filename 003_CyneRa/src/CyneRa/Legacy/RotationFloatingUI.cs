/*
 * World-space readout for rotation: it places its root panel at the pointer plus an offset, prints
 * a degree value, tints its background, and shows or hides the panel.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    using TMPro;

    public class RotationFloatingUI : MonoBehaviour
    {
        public Vector2 offset;
        [SerializeField] private UIPanel _rootPanel;
        [SerializeField] private UISprite _innerBgSprite;
        [SerializeField] private UILabel _valueLabel;

        public bool IsDisplaying
        {
            get
            {
                if (_rootPanel.gameObject.activeSelf)
                    return true;
                return false;
            }
        }

        public void SetFloatingUITFollow(Vector2 mousePos)
        {
            // The offset pointer position is normalised to viewport space and clamped to 0..1,
            // keeping the anchor inside the viewport; for example, x 1950 on a 1920-wide screen
            // becomes 1.
            mousePos.x = Mathf.Clamp01((mousePos.x + offset.x) / Screen.width);
            mousePos.y = Mathf.Clamp01((mousePos.y + offset.y) / Screen.height);

            _rootPanel.transform.position = ReferenceManagerStart.Instance.otherUICamera.ViewportToWorldPoint(mousePos);
        }

        public void UpdateFloatingUIValue(float delta)
        {
            _valueLabel.text = delta.ToString() + "°";
        }

        public void SetFloatingUI(bool to)
        {
            _rootPanel.gameObject.SetActive(to);
        }

        public void SetBackgroundColor(Color color)
        {
            _innerBgSprite.color = color;
        }
    }
}
