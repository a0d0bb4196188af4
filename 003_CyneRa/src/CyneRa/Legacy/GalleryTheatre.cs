/*
 * Raises OnGalleryVisibilityChanged with true on enable and false on disable. The true event is
 * skipped while a manager is missing or login is in progress.
 */
using UnityEngine;
namespace CyneRa.Legacy
{
    public class GalleryTheatre : MonoBehaviour
    {
        public delegate void OnGalleryVisibilityChangedEvent(bool isVisible);
        public event OnGalleryVisibilityChangedEvent OnGalleryVisibilityChanged;

        private void OnEnable()
        {
            if (DesignManager.Instance == null || ShapeManager.Instance == null || LoginManager.Instance.inLoginProcess)
            {
                return;
            }

            OnGalleryVisibilityChanged?.Invoke(true);
        }

        private void OnDisable()
        {
            OnGalleryVisibilityChanged?.Invoke(false);
        }
    }
}
