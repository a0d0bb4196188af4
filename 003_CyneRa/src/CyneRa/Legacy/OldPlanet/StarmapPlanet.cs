/*
 * Gives a star map planet its motion and click handling: each frame it orbits orbitTransform, if
 * one is set, and spins on rotationAxis, and a mouse click passes the planet to its Starmap.
 * Initialise must run before the first click.
 */
using DG.Tweening;
using Shapes;
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class StarmapPlanet : MonoBehaviour
    {
        public Transform orbitTransform;
        public float orbitSpeed;
        public float rotateSpeed;
        public Vector3 rotationAxis = new Vector3(0, 1, 0);

        private Starmap _starmap;
        private Planet _planet;

        private void Awake()
        {
            // OnMouseDown needs a collider, so one of radius 0.3 is added here.
            SphereCollider collider = gameObject.AddComponent<SphereCollider>();
            collider.radius = 0.3f;
        }

        private void Update()
        {
            if (orbitTransform != null)
            {
                // Speeds are in degrees per second, so an orbitSpeed of 2 takes 180 seconds per
                // full orbit.
                transform.RotateAround(orbitTransform.position, orbitTransform.up, orbitSpeed * Time.deltaTime);
            }

            transform.Rotate(rotationAxis, rotateSpeed * Time.deltaTime);
        }

        public void Initialise(Planet planet, Starmap starmap, Transform orbitTransform, float orbitSpeed, float rotateSpeed, Vector3 rotationAxis)
        {
            this.orbitTransform = orbitTransform;
            this.orbitSpeed = orbitSpeed;
            this.rotateSpeed = rotateSpeed;
            this.rotationAxis = rotationAxis;

            _starmap = starmap;
            _planet = planet;
        }

        private void OnMouseDown()
        {
            _starmap.SelectPlanet(_planet);
        }
    }
}
