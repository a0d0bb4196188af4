/*
 * Contract for handling a reply passed as one untyped request data object.
 */
namespace CyneRa.Common.SocialEvents
{
    public interface IHandleReplies
    {
        void HandleReplies(object requestDataObject);
    }
}
