/*
 * Special-mode side panel; InitUI replaces the cancel and apply click handlers with ShapeManager's
 * cancel and apply special-mode methods.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class GroupingSidePanelUI : SpecialModeUIBase
    {
        [SerializeField] private UIButton _cancelBtn;
        [SerializeField] private UIButton _applyBtn;


        public override void InitUI()
        {
            EventDelegate.Set(_cancelBtn.onClick, ShapeManager.Instance.CancelSpecialMode);
            EventDelegate.Set(_applyBtn.onClick, ShapeManager.Instance.ApplyChangesFromSpecialMode);
        }
    }
}
