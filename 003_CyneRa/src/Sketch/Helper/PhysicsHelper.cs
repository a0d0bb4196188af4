using System.Collections.Generic;
using UnityEngine;

namespace Sketch.Helper
{
    /// <summary>Ray casts that look for the nearest collider carrying a given tag.</summary>
    public static class PhysicsHelper
    {
        public static bool RaycastDidHit(Ray ray, string tag, out RaycastHit hit)
        {
            return RaycastDidHitAny(ray, new List<string> { tag }, out hit);
        }

        /// <summary>The nearest hit whose collider has one of the tags.</summary>
        public static bool RaycastDidHitAny(Ray ray, List<string> tags, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            foreach (var candidate in Physics.RaycastAll(ray))
            {
                if (candidate.collider == null || tags == null || !tags.Contains(candidate.collider.tag))
                    continue;
                if (found && candidate.distance >= hit.distance)
                    continue;
                hit = candidate;
                found = true;
            }
            return found;
        }
    }
}
