/*
 * Snap indicator that also carries a collider reference for its visual.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AttachmentHandler : SnapIndicator
    {
        public Collider visualCollider;
    }
}
