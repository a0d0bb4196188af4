/*
 * Base for scroll-view item components: every virtual hook is a no-op and IsCurrentUIDMatch
 * returns false, so subclasses override only the hooks they need.
 */
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class ScrollViewObjectBase : MonoBehaviour
    {
        public virtual void Init() { }
        public virtual void Init(DesignInfo ItemData) { }
        public virtual void SetItemData(DesignInfo itemData) { }
        public virtual void DeactivateLoadingImage() { }
        public virtual void ActivateLoadingImage() { }
        public virtual void PreLoadInformation(DesignInfo itemData,GameObject callbackObject) { }
        public virtual bool IsCurrentUIDMatch(string uid) { return false; }
    }
}
