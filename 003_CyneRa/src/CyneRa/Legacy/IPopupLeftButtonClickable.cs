/*
 * Contract for a popup that reacts to its left button being clicked.
 */
namespace CyneRa.Legacy
{
    public interface IPopupLeftButtonClickable
    {
        void OnLeftButtonClicked();
    }
}
