/*
 * Base class for the camera states of a CustomEventStateGeneric state machine. It holds the follow
 * target, camera, input reader, collision mask and collision distances that derived states read.
 * Derived states override UpdateCameraTransform to move the camera.
 */
using Custom.Tool;
using CyneRa.PlanetCollabScene.InputSystem;

namespace CyneRa.PlanetCollabScene.CameraSystem
{
    using UnityEngine;

    public class CameraBaseState : CustomEventStateGeneric
    {
        public const string StateName = "CameraBaseState";
        public override string GetStateName => StateName;

        [Header("Base Settings")]
        [SerializeField] protected Transform _followTarget;
        [SerializeField] protected Camera _mainCamera;
        [SerializeField] protected PlanetCameraInputReader _inputsReader;
        protected Vector2 _sensitivity;
        /// <summary>
        /// ~0 sets every bit, so collision queries see all layers unless the mask is changed in the
        /// Inspector or through Layermask.
        /// </summary>
        [SerializeField] protected LayerMask _mask = ~0;
        [SerializeField] protected bool _enableCameraInput = true;

        [SerializeField] protected float _collisionRadius = 0.4f;
        [SerializeField] protected float _minDistanceFromObstacles = 0.1f;
        [SerializeField] protected float _cameraTransitionSpeed = 5f;
        public bool UseUnscaledTime;
        /// <summary>
        /// Unscaled delta keeps advancing while Time.timeScale is zero.
        /// </summary>
        public float DeltaTime => UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

        public LayerMask Layermask
        {
            get => _mask;
            set => _mask = value;
        }

        public virtual void UpdateCameraTransform()
        {
            if (_followTarget == null) return;
            if (_mainCamera == null) return;
        }
    }
}
