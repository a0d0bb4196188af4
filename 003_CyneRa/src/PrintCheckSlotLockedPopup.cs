/*
 * Button handlers for the selected design: unlocking takes it out of the print queue and reopens
 * it; copying starts the editor in "Customise" mode.
 */
using UnityEngine;
using CyneRa.Legacy;

public class PrintCheckSlotLockedPopup : MonoBehaviour {
    public void OnUnlockButtonPressed() {
        // The local flag and saved metadata are updated next to the social request, and the
        // browser item, when one exists, is refreshed to match.
        SocialManager.Instance.RemoveDesignFromPrintQueue(DesignManager.Instance.selectedDesign.globalUID, HandleSocialEvents.Instance.gameObject);
        DesignManager.Instance.selectedDesign.isInPrintQueue = false;
        DesignManager.Instance.selectedDesign.SaveMetadata(true);
        var browserItem = DesignManager.Instance.GetBrowserItemByDesignUid(DesignManager.Instance.selectedDesign.globalUID);
        if (browserItem != null) {
            browserItem.RefreshDesignInfo(true);
        }
        SelectedGalleryItem.Instance.OpenDesign();
    }

    public void OnCopyButtonPressed() {
        DesignManager.Instance.StartGoToEditor("Customise", SelectedGalleryItem.Instance.customiseButtonSmall, false, EnuDesignType.NoModule, false);
    }
}
