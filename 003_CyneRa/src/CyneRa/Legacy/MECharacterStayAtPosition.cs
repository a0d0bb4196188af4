/*
 * Keeps an MECharacter near its starting spot. About once a second it measures the distance from
 * that origin and sends the character back through its NavMeshAgent when it has strayed
 * returnAtDistance or more. It stops the return once the character is within 2 units. Each frame,
 * while the character is neither returning nor engaged, its rotation eases back to the starting
 * one.
 */
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Legacy
{
    [RequireComponent(typeof (MECharacter))]
    public class MECharacterStayAtPosition : MonoBehaviour
    {
        public float returnAtDistance;
        public ParticleSystem movingBackParticle;

        private MECharacter _character;

        private Vector3 _origin;
        private Quaternion _rot;
        
        float _lastCheck;
        bool _returning;
        
        void Awake()
        {
	        _character = GetComponent<MECharacter>();
	        _lastCheck = Time.time;
        }
        
        void Start()
        {
	        // Recorded in Start, so placement done in other components' Awake calls becomes part
	        // of the origin.
	        _origin = transform.position;
	        _rot = transform.rotation;
        }

        void Update()
        {
	        // _lastCheck changes only inside CheckPosition, which limits the check to roughly once
	        // per second.
	        if (Time.time > _lastCheck + 1f)
	        {
		        CheckPosition();
	        }

	        if (!_returning && !_character.IsEngaged)
	        {
		        // A factor of 3 × deltaTime closes about 5% of the remaining angle per frame at 60
		        // fps.
		        transform.rotation = Quaternion.Slerp(transform.rotation, _rot, 3f * Time.deltaTime);
	        }
        }

        private void CheckPosition()
        {
	        float dist = Vector3.Distance(transform.position, _origin);

	        if (_returning)
	        {
		        if (dist <= 2)
		        {
			        BackAtOrigin();
		        }
	        }
	        else
	        {
		        if (dist >= returnAtDistance)
		        {
			        ReturnToOrigin();
		        }
	        }

	        _lastCheck = Time.time;
        }

        void ReturnToOrigin()
        {
	        _returning = true;
	        
	        _character.navMeshAgent.SetDestination(_origin);
	        _character.anim.SetBool("move", true);
	        _character.anim.SetFloat("velx", 0.1f);
	        // Restarts the agent, since BackAtOrigin stops it.
	        _character.navMeshAgent.isStopped = false;

	        if (movingBackParticle)
	        {
		        movingBackParticle.Play();
	        }
        }

        void BackAtOrigin()
        {
	        _character.anim.SetFloat("velx", 0);
	        _character.anim.SetBool("move", false);
	        _character.navMeshAgent.isStopped = true;
	        _returning = false;
        }
    }
}
