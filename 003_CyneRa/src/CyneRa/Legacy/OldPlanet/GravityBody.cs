/*
 * Turns off Unity's gravity and physics-driven rotation on the body, then asks the assigned
 * attractor each physics step to pull and orient it.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class GravityBody : MonoBehaviour {
        public GravityAttractor planet; 
        public Rigidbody body;        
 
        void Awake () {
            body.useGravity = false;
            body.constraints = RigidbodyConstraints.FreezeRotation;
            
        }
    
        void FixedUpdate () {
            if (enabled && planet != null)
                planet.Attract(body);
        }
    }
}
