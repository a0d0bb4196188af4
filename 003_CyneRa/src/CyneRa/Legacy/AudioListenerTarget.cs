/*
 * While the editor hero exists and is active, and the My Designs tab is not selected, this object
 * follows the hero's position every frame.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AudioListenerTarget : MonoBehaviour
    {
        private void Update()
        {
            if (ShouldMove())
            {
                base.transform.position = ReferenceManagerSplash.Instance.editorHero.transform.position;
            }
        }

        private bool ShouldMove()
        {
            return ReferenceManagerSplash.Instance && ReferenceManagerSplash.Instance.editorHero != null && ReferenceManagerSplash.Instance.editorHero.gameObject.activeSelf && !HomeMenu.Instance.myDesignsTab.isSelected;
        }
    }
}
