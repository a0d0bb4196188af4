/*
 * Editor tool, run from the component's context menu, that turns every direct child of this object
 * so a chosen local axis points at the stickTo transform's position. The axis is picked from
 * localUpAxis by exact ±1 components, and the same choice drives the red gizmo rays, so the scene
 * view shows each child's alignment. A collider on stickTo must exist before anything is rotated,
 * though only its presence is checked.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class EditorAlignWithPlanet: MonoBehaviour
    {
        public Transform stickTo;
        public Vector3 localUpAxis; //(0.1.0) set up axis in local space
        private Collider _stickToCollider;

        #region Editor Method

        [ExecuteInEditMode]
        [ContextMenu("Align children with origin")]
        public void AlignChildren()
        {
            //warning
            if (stickTo == null)
            {
                Debug.LogError("you haven't assigned stickTo on this script");
                return;
            }

            _stickToCollider = stickTo.GetComponent<Collider>();
            if (_stickToCollider == null)
            {
                Debug.LogError($"you need to add a collider to {stickTo.name}");
                return;
            }


            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                Vector3 toOrigin =
                    (stickTo.position - child.position).normalized; //get direction from child to stickTo- normalized
                // Checked in the order x, y, z, and only components of exactly 1 or -1 count. So
                // (1,1,0) uses right, and a vector with no such component, such as (0,0.5,0),
                // falls through to -forward.
                Quaternion alignRotation = Quaternion.FromToRotation(
                    localUpAxis.x == 1
                        ? child.right
                        : localUpAxis.x == -1
                            ? -child.right
                            : localUpAxis.y == 1
                                ? child.up
                                : localUpAxis.y == -1
                                    ? -child.up
                                    : localUpAxis.z == 1
                                        ? child.forward
                                        : -child.forward,
                    toOrigin); //get rotation delta value
                // The delta is applied on the left, in world space, so the child keeps its twist
                // about the aligned axis. Example: localUpAxis (0,1,0) makes child.up point at
                // stickTo.
                child.rotation =
                    alignRotation *
                    child.rotation; //rotate current rotation with delta rotation - so the aligned on same axis
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                // The ray is negated and has unit length, so after alignment each ray points away
                // from stickTo.
                var dir = -(localUpAxis.x == 1
                    ? child.right
                    : localUpAxis.x == -1
                        ? -child.right
                        : localUpAxis.y == 1
                            ? child.up
                            : localUpAxis.y == -1
                                ? -child.up
                                : localUpAxis.z == 1
                                    ? child.forward
                                    : -child.forward);
                Gizmos.DrawRay(child.position, dir);
            }
        }

        #endregion
    }
}
