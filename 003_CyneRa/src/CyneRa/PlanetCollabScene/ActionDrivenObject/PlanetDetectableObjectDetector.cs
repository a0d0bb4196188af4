using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    /// <summary>
    /// Needs a trigger collider and an IDetectable on this same GameObject; without one, contacts
    /// are ignored.
    /// </summary>
    public class PlanetDetectableObjectDetector : MonoBehaviour
    {
        public List<IDetectable> nearbyDetectableObject { get; private set; } = new List<IDetectable>();

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out IDetectable detectable) &&
                TryGetComponent(out IDetectable self))
            {
                // Keeps each detectable once, so an object with several colliders gives one enter
                // until it leaves.
                if (!nearbyDetectableObject.Contains(detectable))
                {
                    nearbyDetectableObject.Add(detectable);
                    self.OnDetectableObjectEnter(other);
                }
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out IDetectable detectable) &&
                TryGetComponent(out IDetectable self))
            {
                // Exit is reported only for objects whose enter was recorded, keeping enters and
                // exits paired.
                if (nearbyDetectableObject.Contains(detectable))
                {
                    nearbyDetectableObject.Remove(detectable);
                    self.OnDetectableObjectExit(other);
                }
            }
        }
    }
}
