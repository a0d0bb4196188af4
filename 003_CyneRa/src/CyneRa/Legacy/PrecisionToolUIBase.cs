/*
 * Shared base for the precision side panels. Update refreshes the display every frame while
 * anchorRoot is active. TogglePrecisionToolUI shows or hides anchorRoot, fires
 * OnPreciseToolUIStateChanged only when the state actually changes, and refreshes the display
 * whenever it shows the panel. The other virtuals are empty hooks for subclasses.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PrecisionToolUIBase : MonoBehaviour
    {
        public GameObject anchorRoot;
        [SerializeField] protected UIInput _inputX;
        [SerializeField] protected UIInput _inputY;
        [SerializeField] protected UIInput _inputZ;

        protected void Update()
        {
            if (anchorRoot && anchorRoot.activeSelf && anchorRoot.activeInHierarchy)
            {
                UpdateUIDisplay();
            }
        }

        public virtual void TogglePrecisionToolUI(bool to)
        {
            if (anchorRoot.activeSelf != to)
            {
                anchorRoot.SetActive(to);
                OnPreciseToolUIStateChanged();
            }

            if (to)
            {
                UpdateUIDisplay();
            }
        }

        public virtual void OnPreciseToolUIStateChanged()
        {
        }

        public virtual void InitPrecisionUI()
        {
        }

        public virtual void UpdateUIDisplay()
        {
        }

        public virtual void ResetUISettings()
        {
        }
    }
}
