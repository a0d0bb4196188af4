/*
 * A serializable record describing a networked object: identifiers, an initialisation flag,
 * transform values in serializable vector and quaternion types, two sync flags and a free-form
 * JSON string.
 */
using UnityEngine;

using FishNet.Object.Synchronizing;
using FishNet.Component.Transforming;



namespace CyneRa.FishNetModule.Common
{
    [System.Serializable]
    public class FN_ClientNetworkObjectData
    {
        public string uniqueId;
        public bool hasInitialized;

        public string objectId;
        public SerializableVector3 position;
        public SerializableQuaternion rotation;
        public SerializableVector3 scale;

        public bool syncTransform;
        public bool syncAnimator;
        public string customJson;
    }
}
