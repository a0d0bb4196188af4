/*
 * Tag chip that shows a coloured label and sizes itself and its collider to the text, capped at
 * the row width of its TagsFlow container. Clicking it starts a tutorial search by its tag, while
 * a button flagged moreButton ignores clicks and state changes.
 */
using UnityEngine;

namespace CyneRa.Legacy {
  public class TagButton : MonoBehaviour {
    public UISprite background;
    public UILabel label;
    public int padding;
    public UISprite overlay;
    public UISprite selectedIcon;
    public Transform pressParent;
    public string tag;
    public TagsFlow container;
    public float width;
    public bool moreButton;

    /// <summary>
    /// The selected icon is switched on only when this tag is the current filter.
    /// </summary>
    public void SetData(Color color, string tag) {
      this.tag = tag;
      background.color = color;
      label.text = tag;
      selectedIcon.gameObject.SetActive(tag == ChallengeManager.Instance.advancedScroller.tag);
      Resize();
    }

    public void OnClick() {
      if (!moreButton) {
        ChallengeManager.Instance.SearchAdvancedTutorialsByTag(this);
      }
    }

    /// <summary>
    /// Unselected tags get the overlay and drop 4 units, unless allActive is set, which shows every
    /// tag raised with no overlay.
    /// </summary>
    public void SetState(bool selected, bool allActive) {
      if (!moreButton) {
        overlay.gameObject.SetActive(!selected && !allActive);
        selectedIcon.gameObject.SetActive(selected);
        pressParent.transform.localPosition = (selected || allActive) ? Vector3.zero : new Vector3(0, -4, 0);
      }
    }

    /// <summary>
    /// Width is label plus padding on both sides, capped at the row width: label 200 and padding 10
    /// give 220, and with a 180 row the label is clamped to 160 and the chip to 180.
    /// </summary>
    void Resize() {
      var labelWidth = this.label.width;
      this.width = labelWidth + (padding * 2);
      if (width > container.rowMaxWidth) {
        label.overflowMethod = UILabel.Overflow.ClampContent;
        this.label.width = (int)container.rowMaxWidth - padding * 2;
        this.width = container.rowMaxWidth;
      }

      this.background.SetDimensions((int)width, this.background.height);
      // The collider must be a BoxCollider for this cast; it is made 30 larger than the chip in
      // each direction.
      var collider = (BoxCollider)GetComponent<Collider> ();
      collider.size = new Vector3(width + 30, this.background.height + 30, collider.size.z);
    }
  }
}
