/*
 * Each frame, if the transform has been flagged as changed, this turns the object to face its
 * horizontal direction of travel and sets the animator's "Forward" float to 1 when the position
 * moved since the last check, or 0 when it did not. The animator is supplied through SetAnimator,
 * and nothing happens until it is set. The last-seen world position is the only state carried
 * between frames.
 */
using UnityEngine;
using Custom.Editor;

namespace CyneRa.PlanetCollabScene
{
    public class Debug_AutoClientAnimator : MonoBehaviour
    {
        [Header("Components")]
        [InspectorReadOnly]
        [SerializeField] private Animator _localAnimator;

        [InspectorReadOnly]
        [SerializeField] private Vector3 _lastWorldPosition;

        private const string AnimatorParameter_Forward = "Forward";
        
        private void Update()
        {
            SyncTransformToAnimation();
        }

        private void SyncTransformToAnimation()
        {
            if(_localAnimator == null) { return; }
            if(transform.hasChanged == false) { return; }
            
            //Check local position to decide whether to forward animation or vice versa
            if (_lastWorldPosition != transform.position)
            {
                // The direction is normalized before y is zeroed. A straight vertical move such as
                // (0,2,0) becomes (0,1,0) and then zero, so rotation is skipped but Forward is
                // still set to 1.
                var localRotationDirection = (transform.position - _lastWorldPosition).normalized;
                localRotationDirection.y = 0;
                if (localRotationDirection != Vector3.zero)
                {
                    var rotationValue = Quaternion.LookRotation(localRotationDirection);
                    
                    transform.rotation = rotationValue;
                }
                _localAnimator.SetFloat(AnimatorParameter_Forward, 1);
                
                //Then cache the transform position
                _lastWorldPosition = transform.position;
            }
            else
            {
                _localAnimator.SetFloat(AnimatorParameter_Forward, 0);
            }
            
            // Setting rotation above also flags hasChanged. Clearing it here means the next frame
            // reacts only to new movement.
            transform.hasChanged = false; //Reset transform change, prevent update continuously globally
        }

        public void SetAnimator(Animator targetAnimator)
        {
            _localAnimator = targetAnimator;
        }
    }
}
