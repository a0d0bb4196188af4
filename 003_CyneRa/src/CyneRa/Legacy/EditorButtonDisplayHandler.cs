/*
 * Shows only the buttons whose buttonType, cast to ItemType, is in the given list, and hides the
 * rest. Scrolling is switched on or off with the scroll view on this object and the drag collider
 * together.
 */
using System.Collections.Generic;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EditorButtonDisplayHandler : MonoBehaviour
    {
        public List<UIButtonSelectable> buttons;
        public GameObject dragCollider;

        public void ShowCorrectButtons(List<ItemType> validList, bool scrollable = false)
        {
            foreach (UIButtonSelectable b in this.buttons)
            {
                if (validList.Contains((ItemType)b.buttonType))
                {
                    b.gameObject.SetActive(true);
                }
                else
                {
                    b.gameObject.SetActive(false);
                }
            }
            // GetComponent needs a UIScrollView on this same GameObject.
            this.gameObject.GetComponent<UIScrollView>().enabled = scrollable;
            dragCollider.SetActive(scrollable);
        }
    }
}
