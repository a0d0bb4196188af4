/*
 * Reports FN_ClientNetworkAnimatorParameter to FishNet through ICustomSync as the type this sync
 * object serializes.
 */
using FishNet.Object.Synchronizing;
using FishNet.Object.Synchronizing.Internal;


namespace CyneRa.FishNetModule.Common
{
    public class ClientNetowrkAnimatorParameterReadOnly : SyncBase, ICustomSync
    {
        public object GetSerializedType()
        {
            return typeof(FN_ClientNetworkAnimatorParameter);
        }
    }
}
