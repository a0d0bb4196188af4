/*
 * Contract for a popup that reacts to its right button being clicked.
 */
namespace CyneRa.Legacy
{
    public interface IPopupRightButtonClickable
    {
        void OnRightButtonClicked();
    }
}
