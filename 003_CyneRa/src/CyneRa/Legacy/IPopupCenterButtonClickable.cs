/*
 * Contract for a popup that reacts to its center button being clicked.
 */
namespace CyneRa.Legacy
{
    public interface IPopupCenterButtonClickable
    {
        void OnCenterButtonClicked();
    }
}
