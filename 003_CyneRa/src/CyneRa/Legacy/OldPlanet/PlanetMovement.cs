/*
 * Drives an avatar that walks over a spherical planet. Each Update turns raw input into a smoothed
 * camera-space move vector in _moveAmount, refreshes the animator, turns the mesh and handles
 * jumping, then updates the grounded flag and water state. FixedUpdate rotates that vector into
 * world space, flattens it onto the planet's tangent plane and moves the rigidbody. Because
 * _isGrounded is set after HandleJump, a jump tests the previous frame's ground check. Spawn and
 * SpawnAtLocation find ground by raycasting toward the planet, and they pause the avatar around
 * each teleport.
 */
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlanetMovement : MonoBehaviour
    {
        public bool isNPC;
        public GravityBody gravityBody;
        public Transform cameraFocus;
        public Animator anim;
        public Camera cam;
        public Rigidbody body;
        public Transform mesh;
        public Transform feet;
        public Transform planetTransform;
        public LayerMask groundMask;

        public float moveSpeed = 1;
        public float animSpeed = 0.8f;
        public float rotationSpeed = 180;
        public float smoothTime = 0.15f;
        public float jumpForce = 150;
        public float waterLevel = 0;
        public float exitWaterDelta = 0;
        public float particleOffset = 0.75f;
        public float sphereCastLength = 0.5f;
        public float sphereCastRadius = 0.1f;

        public GameObject splashPrefab;

        private Vector3 _moveAmount;
        private Vector3 _smoothMoveVelocity;

        private bool _isGrounded;
        private bool _inWater;

        private void Start()
        {
            // NPC instances take their camera and planet from the PlanetManager singleton instead
            // of from inspector references.
            if (isNPC)
            {
                cam = PlanetManager.Instance.cam;
                planetTransform = PlanetManager.Instance.planetParent;
            }
        }

        private void Update()
        {
            float x = Input.GetAxisRaw("Horizontal");
            float y = Input.GetAxisRaw("Vertical");


            // Normalizing keeps diagonals at the same speed: input (1, 1) becomes about (0.707,
            // 0.707), so the target length is moveSpeed rather than 1.41 × moveSpeed.
            Vector3 moveDirection = new Vector3(x, y, 0).normalized;
            Vector3 targetMoveAmount = moveDirection * moveSpeed;
            // SmoothDamp keeps its velocity in _smoothMoveVelocity from frame to frame and eases
            // _moveAmount toward the target over roughly smoothTime seconds, for both speeding up
            // and stopping.
            _moveAmount = Vector3.SmoothDamp(_moveAmount, targetMoveAmount, ref _smoothMoveVelocity, smoothTime);

            UpdateAnimator(x, y);
            FaceDirection();
            HandleJump();

            // This runs after HandleJump, so the jump check in the same frame uses the result from
            // the frame before.
            _isGrounded = GetGroundedState();

            HandleWater();
        }

        private void FixedUpdate()
        {
            // The 0.1 threshold matches the animator's "move" flag, so the small tail that
            // SmoothDamp leaves behind does not creep the body.
            if (_moveAmount.magnitude > 0.1f)
            {
                Vector3 localUp = (transform.position - planetTransform.transform.position).normalized;
                // _moveAmount is in the camera's local axes, so horizontal input maps to camera
                // right and vertical input to camera up before the projection below.
                Vector3 force = cam.transform.TransformDirection(_moveAmount);
                // Removing the component along the radial up keeps motion tangent to the surface,
                // so the input never pushes the body into or away from the planet.
                Vector3 projected = Vector3.ProjectOnPlane(force, localUp);
                // Multiplying by fixedDeltaTime makes moveSpeed a speed in units per second for
                // each physics step.
                body.MovePosition(body.position + projected * Time.fixedDeltaTime);
            }
        }

        private void FaceDirection()
        {
            Vector3 delta = (body.position + cam.transform.TransformDirection(_moveAmount) - transform.position).normalized;
            Vector3 localUp = (transform.position - planetTransform.transform.position).normalized;
            delta = Vector3.ProjectOnPlane(delta, localUp);
            // The signed angle about transform.up, between the flattened mesh forward and the
            // flattened move direction, is the yaw the mesh still needs, and it is applied in full
            // in a single frame.
            float rotation = Vector3.SignedAngle(Vector3.ProjectOnPlane(mesh.transform.forward, localUp), delta, transform.up);
            mesh.transform.Rotate(Vector3.up, rotation, Space.Self);
        }

        private void HandleJump()
        {
            if (Input.GetButtonDown("Jump") && _isGrounded)
            {
                anim.SetTrigger("jump");
                // AddForce uses the default ForceMode.Force but is called for a single frame only,
                // so the jump height depends on jumpForce and the physics timestep.
                body.AddForce(transform.up * jumpForce);

                GhostRecorder recorder = GetComponent<GhostRecorder>();
                if (recorder != null)
                {
                    recorder.Jumped();
                }
            }
        }

        private bool GetGroundedState()
        {
            // The ray starts one radius above the pivot because SphereCast ignores colliders that
            // the sphere already overlaps at its start point.
            Ray ray = new Ray(transform.position + transform.up * sphereCastRadius, -transform.up);
            return Physics.SphereCast(ray, sphereCastRadius, sphereCastLength, groundMask);
        }

        private void UpdateAnimator(float x, float y)
        {
            Vector2 animationVector = new Vector2(x, y);
            // The raw input length is capped at 1, so diagonal input (length 1.41) still gives
            // animSpeed × 1, which is 0.8 by default.
            anim.SetFloat("vely", animSpeed * Mathf.Min(animationVector.magnitude, 1));
            anim.SetBool("move", _moveAmount.magnitude > 0.1f);
        }

        public void PauseAvatar()
        {
            // While paused, Update and FixedUpdate stop, and the kinematic body ignores forces
            // while its position is set directly; UnpauseAvatar undoes each of these four steps.
            this.enabled = false;
            gravityBody.enabled = false;
            anim.enabled = false;
            body.isKinematic = true;
        }

        public void UnpauseAvatar()
        {
            this.enabled = true;
            gravityBody.enabled = true;
            anim.enabled = true;
            body.isKinematic = false;
        }

        private void HandleWater()
        {
            // Distance is measured from the world origin, not from planetTransform.
            float dist = Vector3.Distance(transform.position, Vector3.zero);
            // The gap between the two thresholds prevents flicker. With waterLevel 50 and
            // exitWaterDelta 0.5, the avatar enters at 50 or below and leaves only above 50.5.
            if (dist <= waterLevel && !_inWater)
            {
                EnteredWater();
            }
            else if (dist > waterLevel + exitWaterDelta && _inWater)
            {
                LeftWater();
            }
        }

        public void EnteredWater()
        {
            if (_inWater)
            {
                return;
            }

            if (PlanetManager.Instance.generatedPlanet.oceanData == null)
            {
                _inWater = true;
                return;
            }

            // The splash goes on the water sphere along the avatar's radial direction,
            // particleOffset units beyond waterLevel.
            Vector3 target = (transform.position - Vector3.zero).normalized * (waterLevel + particleOffset);
            Instantiate(PlanetManager.Instance.generatedPlanet.oceanData.splashPrefab, target, transform.rotation);
            // A hazardous ocean deactivates the avatar and leaves _inWater false, so touching the
            // water again after a respawn splashes again.
            if (PlanetManager.Instance.generatedPlanet.oceanData.isHazardous)
            {
                Die();
            }
            else
            {
                _inWater = true;
            }
        }

        public void LeftWater()
        {
            _inWater = false;
        }

        private void Die()
        {
            gameObject.SetActive(false);
        }

        public void Spawn()
        {
            // Random.Range(int, int) excludes its upper bound, so each component lies in 0 to
            // 0.99. The direction therefore always falls in the octant where all three axes are
            // non-negative.
            Vector3 dir = new Vector3(Random.Range(0, 100) * 0.01f, Random.Range(0, 100) * 0.01f, Random.Range(0, 100) * 0.01f).normalized;
            // The ray starts 900 units out along dir and runs 1000 units inward, which reaches 100
            // units past the origin.
            Ray ray = new Ray(dir * 900, -dir);
            if (Physics.Raycast(ray, out RaycastHit hit, 1000f, groundMask))
            {
                PauseAvatar();
                // The avatar is set 4 units above the hit along the outward direction. If nothing
                // is hit, the avatar is left unchanged.
                Vector3 spawnPoint = hit.point + dir * 4f;
                gameObject.transform.position = spawnPoint;
                gameObject.SetActive(true);
                UnpauseAvatar();
            }
        }

        public void SpawnAtLocation(Vector3 point)
        {
            Vector3 dir = (point - planetTransform.transform.position).normalized;
            // The ray starts 100 units outward from the requested point and casts back toward the
            // planet. Unlike Spawn, the avatar is then placed exactly on the hit point.
            Ray ray = new Ray(point + dir * 100, -dir);
            if (Physics.Raycast(ray, out RaycastHit hit, 1000f, groundMask))
            {
                PauseAvatar();
                gameObject.transform.position = hit.point;
                gameObject.SetActive(true);
                UnpauseAvatar();
            }
        }

        public void ShowPath()
        {
            GhostRecorder recorder = GetComponent<GhostRecorder>();
            // This uses Unity's object truth test, so a destroyed recorder counts as missing.
            if (recorder)
            {
                recorder.DisplayPath();
            }
        }

        public void HidePath()
        {
            GhostRecorder recorder = GetComponent<GhostRecorder>();
            if (recorder)
            {
                recorder.HidePath();
            }
        }
    }
}
