/*
 * Hides its own GameObject when OnClickDisable is called while it is active.
 */
using UnityEngine;

namespace CyneRa.Legacy {
    public class ClickToDismiss : MonoBehaviour {
        public void OnClickDisable() {
            if (gameObject && gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }
    }
}
