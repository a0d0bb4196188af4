/*
 * Animates an add-item pop-up menu through RectTransformResize components. Open runs a one-time
 * Initialise that zeroes every height, then grows the background; ShowTail grows the tail on one
 * side; SelectItem acts on a string item id and then closes the menu. Close shrinks the
 * background, and its completion hides the sub-menu and the whole object.
 */
using DataModel;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class UIAddItem : MonoBehaviour
    {
        public RectTransform widget;
        public float yOffset = 0f;
        public RectTransformResize topTail;
        public RectTransformResize bottomTail;
        public RectTransformResize backgroundResizer;
        public RectTransformResize subMenuResizer;
        public float backgroundHeight;
        public float tailHeight;
        public float sizeUpDuration;
        public float sizeDownDuration;

        /// <summary>
        /// False until the first Open zeroes all heights and hides the sub-menu.
        /// </summary>
        private bool _init;

        public void Open()
        {
            if (!_init)
            {
                Initialise();
            }

            gameObject.SetActive(true);
            // Both tails start at zero on each Open; ShowTail then grows one of them.
            topTail.SetHeightManual(0);
            bottomTail.SetHeightManual(0);
            backgroundResizer.ResizeHeight(backgroundHeight, sizeUpDuration);
        }

        public void ShowTail(bool pointingUp)
        {
            if (pointingUp)
            {
                // Growing one tail zeroes the other at once, so only one side shows a tail.
                topTail.ResizeHeight(tailHeight, sizeUpDuration, sizeUpDuration);
                bottomTail.SetHeightManual(0);
            }
            else
            {
                bottomTail.ResizeHeight(tailHeight, sizeUpDuration, sizeUpDuration);
                topTail.SetHeightManual(0);
            }
        }

        private void Initialise()
        {
            backgroundResizer.SetHeightManual(0);
            subMenuResizer.SetHeightManual(0);
            topTail.SetHeightManual(0);
            bottomTail.SetHeightManual(0);
            subMenuResizer.gameObject.SetActive(false);
            _init = true;
        }

        public void Close()
        {
            backgroundResizer.ResizeHeight(0, sizeDownDuration, DownTweenComplete);
            // The marker is hidden at once, not when the shrink finishes.
            PlanetManager.Instance.marker.gameObject.SetActive(false);
        }

        public void DownTweenComplete()
        {
            // Closes the sub-menu instantly, since the whole object is deactivated straight after.
            CloseSubMenu(true);
            topTail.SetHeightManual(0);
            bottomTail.SetHeightManual(0);
            gameObject.SetActive(false);
        }

        public void SelectItem(string item)
        {
            // "Build" only opens the sub-menu and leaves the menu open; every other value,
            // including an unmatched one, ends in Close.
            if (item == "Build")
            {
                OpenSubMenu();
                return;
            }

            if (item == "Character")
            {
                PlanetManager.Instance.PlaceNewItem(ItemType.Character, "");
            }
            else if (item == "NewDesign")
            {
                PlanetManager.Instance.BuildAtCurrentPoint();
            }
            else if (item == "ChooseDesign")
            {
                PlanetManager.Instance.planetState = PlanetManager.PlanetState.ChoosingDesign;
                // Design picking happens in the design browser; closing the browser calls
                // PlanetManager's CancelChooseDesign.
                DesignManager.Instance.ShowDesignBrowser(true).SetOnClose(PlanetManager.Instance.CancelChooseDesign);
            }
            else if (item == "MissionControl")
            {
                PlanetManager.Instance.PlaceNewItem(ItemType.MissionControl, "");
            }

            Close();
        }

        public void OpenSubMenu()
        {
            subMenuResizer.gameObject.SetActive(true);
            subMenuResizer.ResizeHeight(backgroundHeight, sizeUpDuration);
        }

        public void CloseSubMenu(bool instant)
        {
            if (instant)
            {
                subMenuResizer.SetHeightManual(0);
                subMenuResizer.gameObject.SetActive(false);
            }
            else
            {
                // The tweened close deactivates the sub-menu only once its height reaches zero,
                // through SubMenuClosed.
                subMenuResizer.ResizeHeight(0, sizeDownDuration, SubMenuClosed);
            }
        }

        private void SubMenuClosed()
        {
            subMenuResizer.gameObject.SetActive(false);
        }
    }
}
