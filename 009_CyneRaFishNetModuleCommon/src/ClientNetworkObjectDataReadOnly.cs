/*
 * Reports FN_ClientNetworkObjectData to FishNet through ICustomSync as the type this sync object
 * serializes, adding nothing beyond SyncBase.
 */
using UnityEngine;

using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Object.Synchronizing.Internal;



namespace CyneRa.FishNetModule.Common
{
    public class ClientNetworkObjectDataReadOnly : SyncBase, ICustomSync
    {
        public object GetSerializedType()
        {
            return typeof(FN_ClientNetworkObjectData);
        }
    }
}
