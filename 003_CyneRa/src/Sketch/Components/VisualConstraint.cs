/*
 * Base component for visual constraints: an id plus empty virtual hooks that subclasses may
 * override.
 */
using UnityEngine;

namespace Sketch.Components
{
    public class VisualConstraint : MonoBehaviour
    {
        public int UniqueId { get; protected set; }

        public virtual void ForceUpdateTransform()
        {
        }

        public virtual void CleanUp()
        {
        }
    }
}
