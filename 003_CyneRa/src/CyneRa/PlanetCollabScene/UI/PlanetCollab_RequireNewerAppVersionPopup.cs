/*
 * Popup asking for a newer app version; it accepts popup data but ignores it.
 */
using CyneRa.Common.EventNotifiedPopups;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_RequireNewerAppVersionPopup : MonoBehaviour, IPopupData
    {
        public void SetData(object dataObj)
        {
        }
    }
}
