/*
 * Contract for a popup that receives its content as one untyped object.
 */
namespace CyneRa.Common.EventNotifiedPopups
{
    public interface IPopupData
    {
        void SetData(object dataObj);
    }
}
