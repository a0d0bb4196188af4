/*
 * Turns legacy Input Manager axes and keys into commands for PlanetPlayerController once per
 * frame. Nothing runs while the controller's MovementEnabled is false. C and Space map to crouch
 * and jump on press and to uncrouch and stop-jumping on release. A touch stick, if the controller
 * has one, replaces the keyboard axes. The input becomes a movement direction: while flying it
 * follows the camera's forward and right axes, and on the ground it is made relative to the camera
 * around the character's up vector.
 */
using ECM2;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem
{
    public class PlanetPlayerInput : MonoBehaviour
    {
        [Tooltip("Character to be controlled.\nIf not assigned, this will look into this GameObject.")]
        [SerializeField] private PlanetPlayerController _playerController;

        private int _cursorMode;

        private void HandleInputOldInputSystem()
        {
            if (!_playerController.MovementEnabled)
            {
                return;
            }
            var input = new Vector2
            {
                x = Input.GetAxisRaw("Horizontal"),
                y = Input.GetAxisRaw("Vertical")
            };

            if (Input.GetKeyDown(KeyCode.C))
            {
                _playerController.Crouch();
            }
            else if (Input.GetKeyUp(KeyCode.C))
            {
                _playerController.UnCrouch();
            }
            
            if (Input.GetKeyDown(KeyCode.Space))
            {
                _playerController.Jump();
            }
            else if (Input.GetKeyUp(KeyCode.Space))
            {
                _playerController.StopJumping();
            }

            // When a stick is assigned it always overrides the keyboard, even while it rests at
            // zero.
            if (_playerController.LeftStick != null)
            {
                input.x = _playerController.LeftStick.RawValue.x;
                input.y = _playerController.LeftStick.RawValue.y;
            }

            Vector3 playerMovementDirection = Vector3.zero;

            // Character move in the air (flying)
            if (_playerController.IsFlying())
            {
                // Flying uses the full camera forward, so looking up while pushing forward climbs.
                // Without a camera, world forward and right are used.
                Vector3 cameraForwardDirection = _playerController.cameraTransform
                    ? _playerController.cameraTransform.forward.normalized
                    : Vector3.forward;
                Vector3 cameraRightDirection = _playerController.cameraTransform
                    ? _playerController.cameraTransform.right.normalized
                    : Vector3.right;

                playerMovementDirection += cameraForwardDirection * input.y;
                playerMovementDirection += cameraRightDirection * input.x;
            }
            // Character move on the ground
            else
            {
                playerMovementDirection += Vector3.right * input.x;
                playerMovementDirection += Vector3.forward * input.y;

                if (_playerController.cameraTransform)
                {
                    // Without a camera, the ground direction stays in world axes.
                    playerMovementDirection = playerMovementDirection.relativeTo(_playerController.cameraTransform,
                        _playerController.GetUpVector());
                }
            }

            // Apply the movement direction to the character
            _playerController.SetMovementDirection(playerMovementDirection);
        }
        
        #region MonoBehaviour

        private void Awake()
        {
            // Falls back to a controller on the same GameObject when none is assigned in the
            // inspector.
            if (_playerController == null)
            {
                _playerController = GetComponent<PlanetPlayerController>();
            }
        }

        private void Update()
        {
            HandleInputOldInputSystem();
        }

        #endregion
    }
}
