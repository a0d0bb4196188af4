/*
 * Tracks which IDetectable objects are inside this GameObject's trigger and tells this
 * GameObject's own IDetectable when one first arrives or finally leaves. Unity's OnTriggerEnter
 * and OnTriggerExit fire once per collider, so an object with several colliders would otherwise
 * report many times. A per-object collider count makes each object report one enter and one exit.
 * Nothing is tracked or reported unless this GameObject itself has an IDetectable component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDetectableObjectDetector : MonoBehaviour
    {
        /// <summary>
        /// Detectables currently in range, in order of arrival; each appears at most once.
        /// </summary>
        public List<IDetectable> nearbyDetectableObject { get; private set; } = new List<IDetectable>();

        // Number of colliders of each detectable currently inside the trigger.
        private readonly Dictionary<IDetectable, int> insideColliderCounts = new Dictionary<IDetectable, int>();

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out IDetectable detectable) &&
                TryGetComponent(out IDetectable self))
            {
                // TryGetValue leaves count at 0 for a new key. For an object with two colliders,
                // the first enter gives 0 to 1, then is added and reported; the second gives 1 to
                // 2 and reports nothing.
                insideColliderCounts.TryGetValue(detectable, out int count);
                insideColliderCounts[detectable] = count + 1;
                if (!nearbyDetectableObject.Contains(detectable))
                {
                    nearbyDetectableObject.Add(detectable);
                    // The collider that triggered the first enter is passed on, not the detectable
                    // itself.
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
                // exits paired, and only once its last collider has left.
                insideColliderCounts.TryGetValue(detectable, out int count);
                // Continuing the two-collider example, the first exit gives 2 to 1 and keeps the
                // object in range; the second exit removes the count entry and reports the exit.
                if (count > 1)
                    insideColliderCounts[detectable] = count - 1;
                else
                    insideColliderCounts.Remove(detectable);
                if (count <= 1 && nearbyDetectableObject.Contains(detectable))
                {
                    nearbyDetectableObject.Remove(detectable);
                    // The reported collider is the last one to leave, which can differ from the
                    // one passed at enter.
                    self.OnDetectableObjectExit(other);
                }
            }
        }
    }
}
