/*
 * Drives an avatar from a NavMeshAgent while the transform is moved in OnAnimatorMove, so the
 * agent only plans positions. Each frame, Update projects the gap to the agent's next position
 * onto the avatar's right and forward axes and smooths it. It turns this into a velocity and feeds
 * the move flag and velocity to the Animator. The first time the avatar is found not moving while
 * a handler is attached, initMove is only set. On a later such frame OnComplete fires once and is
 * cleared, so handlers must be re-added for each move.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AvatarMovement : MonoBehaviour
    {
        public delegate void OnCompleteEvent();

        public event OnCompleteEvent OnComplete;

        private UnityEngine.AI.NavMeshAgent _agent;
        private Animator _anim;
        private Vector2 _smoothDeltaPosition = Vector2.zero;
        private Vector2 _velocity = Vector2.zero;

        public bool initMove;

        private void Awake()
        {
            _agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            _anim = GetComponent<Animator>();
            // The agent keeps simulating nextPosition without moving the transform, leaving that
            // to OnAnimatorMove.
            _agent.updatePosition = false;
        }

        private void Update()
        {
            var worldDeltaPosition = _agent.nextPosition - transform.position;
            var dx = Vector3.Dot(transform.right, worldDeltaPosition);
            var dy = Vector3.Dot(transform.forward, worldDeltaPosition);
            var deltaPosition = new Vector2(dx, dy);

            // The blend weight grows with frame time and is capped at 1. At 0.03 s per frame it is
            // 0.2, so each frame closes a fifth of the gap.
            var smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
            _smoothDeltaPosition = Vector2.Lerp(_smoothDeltaPosition, deltaPosition, smooth);

            // Very small frame times are skipped, which keeps the previous velocity instead of
            // dividing by almost zero.
            if (Time.deltaTime > 1e-5f)
                _velocity = _smoothDeltaPosition / Time.deltaTime;

            // Movement needs both a speed above 0.5 and more path left than the agent's radius.
            var need_to_move = _velocity.magnitude > 0.5f && _agent.remainingDistance > _agent.radius;

            if (!need_to_move && OnComplete != null)
            {
                if (!initMove)
                {
                    initMove = true;
                }
                else
                {
                    OnComplete();
                    OnComplete = null;
                }
            }
            
            _anim.SetBool("move", need_to_move);
            _anim.SetFloat("velx", _velocity.x);
            _anim.SetFloat("vely", _velocity.y);
        }

        private void OnAnimatorMove()
        {
            transform.position = _agent.nextPosition;
        }
    }
}
