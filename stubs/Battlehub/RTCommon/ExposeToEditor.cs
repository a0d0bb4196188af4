// Stand-in for Battlehub.RTCommon.ExposeToEditor (Battlehub Runtime Editor): marks an object the runtime editor may select; reports enable/disable.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class ExposeToEditor : MonoBehaviour
    {
        public bool ShowSelectionGizmo = true;
        public bool CanTransform = true;

        void OnEnable()
        {
            (IOC.Resolve<IRTE>()?.Object as RuntimeObjects)?.RaiseEnabled(this);
        }

        void OnDisable()
        {
            (IOC.Resolve<IRTE>()?.Object as RuntimeObjects)?.RaiseDisabled(this);
        }
    }
}
