/*
 * Two callbacks an implementing object receives, each passed the Collider that entered or left.
 */
using UnityEngine;


namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public interface IDetectable
    {
        void OnDetectableObjectEnter(Collider enterObject);
        void OnDetectableObjectExit(Collider exitObject);
    }
}
