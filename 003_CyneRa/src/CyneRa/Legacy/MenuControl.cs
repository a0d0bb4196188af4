/*
 * Runs a pop-out tool menu. Toggle switches between Popout, which tweens the controls that suit
 * the current design out to fixed stack points, and Close, which tweens them back to the origin
 * button and hides each one as it arrives. Blocker controls are used for voxel designs and shaper
 * controls for every other design. StopTweens runs at the start of each open or close, so a new
 * move does not fight one that is still running.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy {
public class MenuControl : MonoBehaviour
{
	[SerializeField]
    public UIButtonSelectable buttonSelectable;
	
    public Transform origin;
    public Vector3[] stackPoints;

	public UISprite[] validHelpButtons;
	
	public float tweenTime = 0.3f;
	public float delay = 0.05f;

    public bool open;

    [System.Serializable]
    public struct Control
    {
        public GameObject o;
        public bool blocker;
        public bool shaper;
    }
    public Control[] controls;

    void Awake()
    {
        // Registers the first seven controls in ShapeManager's UI cache by index, so controls must
        // hold at least seven entries in this order.
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.DeleteIcon] = controls[0].o;
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuBooleanIcon] = controls[1].o;
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.SnappingIcon] = controls[2].o;
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.FlipIcon] = controls[3].o;
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.DuplicateIcon] = controls[4].o;
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.GroupIcon] = controls[5].o;
        ShapeManager.Instance.cachedShapeUIs[ShapeUIType.CaptureIcon] = controls[6].o;
    }

    public void Popout()
    {
        StopTweens();
        // j counts only the controls that are shown, so stackPoints needs one entry for each
        // matching control. For example, if only controls 0 and 2 match, control 0 goes to
        // stackPoints[0] with no delay and control 2 goes to stackPoints[1] after 0.05 seconds.
        int j = 0;
        bool isDesignVoxel = ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel;
        for (int i = 0; i < controls.Length; i++)
        {
            if ((controls[i].blocker && isDesignVoxel) || (controls[i].shaper && !isDesignVoxel))
            {
                Control control = controls[i];
                control.o.SetActive(true);
                control.o.transform.DOLocalMove(stackPoints[j], tweenTime, false).SetEase(Ease.OutBack).SetDelay(j * delay);
                j++;
            }
            else
                controls[i].o.SetActive(false);
        }
        MasterAudio.PlaySoundAndForget("OpenPopup");
        origin.gameObject.SetActive(false);
        open = true;
    }

    public void Close()
    {
        StopTweens();
        bool isDesignVoxel = ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel;
        for (int i = 0; i < controls.Length; i++)
        {
            if ((controls[i].blocker && isDesignVoxel) || (controls[i].shaper && !isDesignVoxel))
            {
                // The delay here is based on the control index i, not on the count of shown
                // controls. oncompleteparams passes i to Retracted so that it can hide that
                // control.
                iTween.MoveTo(controls[i].o, iTween.Hash("position", origin.transform.localPosition, "islocal", true, "time", tweenTime, "easetype", "easeOutCubic", "delay", i * delay, "oncomplete", "Retracted", "oncompletetarget", this.gameObject, "oncompleteparams", i));
            }
        }
        MasterAudio.PlaySoundAndForget("ClosePopup");
        open = false;
    }

    /// <summary>
    /// Snaps every control back and hides it whatever its type, then shows the origin button again
    /// and clears the button's selection.
    /// </summary>
    public void CloseInstant()
    {
        StopTweens();
        for (int i = 0; i < controls.Length; i++)
        {
            controls[i].o.transform.localPosition = origin.transform.localPosition;
            controls[i].o.SetActive(false);
        }
        origin.gameObject.SetActive(true);
        buttonSelectable.ChangeSelection(false);
        open = false;
    }

    void Retracted(int idx)
    {
        controls[idx].o.SetActive(false);
        // The origin button reappears when the first control finishes retracting; later callbacks
        // find it already active.
        if (!origin.gameObject.activeSelf)
            origin.gameObject.SetActive(true);
    }

    public void Toggle()
    {
        // With AR enabled, an open menu closes instantly instead of animating.
        if (open && ARManager.Instance.isAREnabled)
        {
            CloseInstant();
            return;
        }
        if (open)
            Close();
        else
            Popout();
    }

    private void StopTweens()
    {
        foreach (var item in controls)
        {
            item.o.transform.DOKill();
            iTween.Stop(item.o);
        }
    }
}
}
