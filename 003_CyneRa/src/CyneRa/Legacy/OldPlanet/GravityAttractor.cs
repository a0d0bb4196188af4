/*
 * Pulls a rigidbody toward this object: it turns the body so its up axis points away from the
 * centre and adds force along that axis, and negative gravity attracts.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class GravityAttractor : MonoBehaviour {
    
        public float gravity = -10;
    
        public void Attract (Rigidbody body) {
            Vector3 gravityUp = (body.transform.position - transform.position).normalized;
            Quaternion targetRotation = Quaternion.FromToRotation(body.transform.up, gravityUp) * body.rotation;
            body.rotation = targetRotation;

            body.AddForce(gravityUp * gravity);
        }
    }
}
