// Stand-in for ECM2.Character (Easy Character Movement 2): a kinematic character moved each frame by its movement direction times maxWalkSpeed; it stands on the colliders below it (of its movement's collision layers, its own and those the movement's filter rejects aside): walking keeps it on that ground, up or down a step, a step higher than that stops it, and with no ground under it it falls under gravity times gravityScale until it lands; jumping rises with jumpImpulse; crouch, pause and the rotation modes are kept and their events raised. No wall collision.
using System;
using UnityEngine;

namespace ECM2
{
    public class Character : MonoBehaviour
    {
        public enum MovementMode { None, Walking, Falling, Flying, Swimming, Custom }
        public enum RotationMode { None, OrientToMovement, OrientToCamera, RootMotionRotation, Custom }

        public float maxWalkSpeed = 5f;
        public float jumpImpulse = 6.5f;
        public float rotationRate = 540f;
        public float gravityScale = 1f;
        public bool useRootMotion;
        public Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public int jumpMaxCount = 1;
        public float mass = 1f;
        public bool enablePhysicsInteraction;
        public float maxAcceleration = 20f;
        public float brakingDeceleration = 20f;
        public float maxFlySpeed = 10f;

        [SerializeField] Camera _camera;
        [SerializeField] protected MovementMode _movementMode = MovementMode.Walking;
        [SerializeField] protected RotationMode _rotationMode = RotationMode.OrientToMovement;

        public event Action<Vector3> Landed;
        public event Action Jumped;
        public event Action Crouched;
        public event Action UnCrouched;

        Vector3 m_MovementDirection;
        Vector3 m_Velocity;
        bool m_Crouched;
        bool m_PauseMovement;

        public Camera camera { get => _camera; set => _camera = value; }
        public Transform cameraTransform => _camera != null ? _camera.transform : null;
        public MovementMode movementMode => _movementMode;
        public RotationMode rotationMode => _rotationMode;
        public CharacterMovement characterMovement { get; private set; }
        public bool isPaused { get; private set; }

        protected virtual void Awake()
        {
            characterMovement = GetComponent<CharacterMovement>();
            if (characterMovement == null) characterMovement = gameObject.AddComponent<CharacterMovement>();
        }

        protected virtual void Start() { }

        protected virtual void OnTriggerEnter(Collider other) { }
        protected virtual void OnTriggerExit(Collider other) { }

        /// <summary>The movement runs in the physics step, so a subclass's own Update leaves it running.</summary>
        protected virtual void FixedUpdate()
        {
            if (isPaused && m_PauseMovement) return;
            float deltaTime = Time.fixedDeltaTime;
            Simulate(deltaTime);
            UpdateRotation(deltaTime);
        }

        void Simulate(float deltaTime)
        {
            Vector3 horizontal = m_MovementDirection * maxWalkSpeed;
            switch (_movementMode)
            {
                case MovementMode.Walking:
                    m_Velocity = horizontal;
                    break;
                case MovementMode.Falling:
                    m_Velocity = new Vector3(horizontal.x, m_Velocity.y + gravity.y * gravityScale * deltaTime, horizontal.z);
                    break;
                case MovementMode.Flying:
                case MovementMode.Swimming:
                    m_Velocity = horizontal;
                    break;
                default:
                    m_Velocity = Vector3.zero;
                    break;
            }

            Vector3 start = transform.position;
            transform.position += m_Velocity * deltaTime;

            if (_movementMode == MovementMode.Walking)
            {
                // Walking keeps to the ground within a step of the feet; a higher one stops the move, and none at all starts a fall.
                bool found = FindGround(transform.position + Vector3.up * Height, Height + StepOffset, out float ground);
                if (found && ground > transform.position.y + StepOffset) transform.position = start;
                else if (found) transform.position = new Vector3(transform.position.x, ground, transform.position.z);
                else _movementMode = MovementMode.Falling;
            }
            else if (_movementMode == MovementMode.Falling && m_Velocity.y <= 0f)
            {
                float top = start.y + StepOffset;
                if (FindGround(new Vector3(transform.position.x, top, transform.position.z), top - transform.position.y, out float ground))
                {
                    Vector3 landingVelocity = m_Velocity;
                    transform.position = new Vector3(transform.position.x, ground, transform.position.z);
                    m_Velocity.y = 0f;
                    _movementMode = MovementMode.Walking;
                    Landed?.Invoke(landingVelocity);
                }
            }
        }

        /// <summary>The character's height and the highest step it walks up or down.</summary>
        const float Height = 2f, StepOffset = 0.5f;

        /// <summary>The height of the highest ground a ray down from origin meets within distance: the colliders the character collides with.</summary>
        bool FindGround(Vector3 origin, float distance, out float height)
        {
            height = float.NegativeInfinity;
            var filter = characterMovement.colliderFilterCallback;
            foreach (var hit in Physics.RaycastAll(origin, Vector3.down, distance, characterMovement.collisionLayers, QueryTriggerInteraction.Ignore))
                if (!hit.collider.transform.IsChildOf(transform) && (filter == null || !filter(hit.collider)) && hit.point.y > height) height = hit.point.y;
            return !float.IsNegativeInfinity(height);
        }

        public void SetMovementDirection(Vector3 movementDirection) { m_MovementDirection = Vector3.ClampMagnitude(movementDirection, 1f); }
        public Vector3 GetMovementDirection() { return m_MovementDirection; }
        public Vector3 GetVelocity() { return m_Velocity; }
        public float GetSpeed() { return m_Velocity.magnitude; }
        public float GetMaxSpeed() { return maxWalkSpeed; }
        public Vector3 GetUpVector() { return transform.up; }
        public Animator GetAnimator() { return GetComponentInChildren<Animator>(); }
        public Component GetRootMotionController() { return null; }

        public bool IsGrounded() { return _movementMode == MovementMode.Walking; }
        public bool IsWalking() { return _movementMode == MovementMode.Walking; }
        public bool IsFalling() { return _movementMode == MovementMode.Falling; }
        public bool IsFlying() { return _movementMode == MovementMode.Flying; }
        public bool IsSwimming() { return _movementMode == MovementMode.Swimming; }
        public bool IsCrouched() { return m_Crouched; }

        public void SetMovementMode(MovementMode newMovementMode) { _movementMode = newMovementMode; }
        public void SetRotationMode(RotationMode newRotationMode) { _rotationMode = newRotationMode; }

        /// <summary>From the ground: rises with jumpImpulse and raises Jumped.</summary>
        public void Jump()
        {
            if (!IsGrounded() || (isPaused && m_PauseMovement)) return;
            m_Velocity.y = jumpImpulse;
            _movementMode = MovementMode.Falling;
            Jumped?.Invoke();
        }

        public void StopJumping() { }

        public void Crouch()
        {
            if (m_Crouched) return;
            m_Crouched = true;
            Crouched?.Invoke();
        }

        public void UnCrouch()
        {
            if (!m_Crouched) return;
            m_Crouched = false;
            UnCrouched?.Invoke();
        }

        public void Pause(bool pause, bool pauseCharacterMovement = true)
        {
            isPaused = pause;
            m_PauseMovement = pause && pauseCharacterMovement;
        }

        /// <summary>Turns towards the direction (in the ground plane when isPlanar) by at most rotationRate degrees a second.</summary>
        public void RotateTowards(Vector3 worldDirection, float deltaTime, bool isPlanar = true)
        {
            Vector3 direction = isPlanar ? Vector3.ProjectOnPlane(worldDirection, Vector3.up) : worldDirection;
            if (direction.sqrMagnitude < 0.000001f) return;
            Quaternion target = Quaternion.LookRotation(direction.normalized, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target, rotationRate * deltaTime);
        }

        public void RotateWithRootMotion() { }

        protected virtual void CustomRotationMode(float deltaTime) { }

        protected virtual void UpdateRotation(float deltaTime)
        {
            switch (_rotationMode)
            {
                case RotationMode.OrientToMovement:
                    RotateTowards(m_MovementDirection, deltaTime);
                    break;
                case RotationMode.OrientToCamera:
                    if (_camera != null) RotateTowards(cameraTransform.forward, deltaTime);
                    break;
                case RotationMode.Custom:
                    CustomRotationMode(deltaTime);
                    break;
            }
        }
    }
}
