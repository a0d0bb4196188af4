/*
 * Keeps a small orientation cube in step with the editor shapes camera's orbit and lets the user
 * steer that camera through it. Each frame, Update copies the camera's rotation onto the cube,
 * with y negated and a settable offset added. Drags are passed to the camera's orbit, and a click
 * on a named face tweens the camera to that face's fixed rotation plus the same offset.
 */
using UnityEngine;
using CyneRa.PlanetCollabScene.PlanetCameraSystem;
using Obvious.Soap;
using DarkTonic.MasterAudio;
using CyneRa.Extensions;

namespace CyneRa.Legacy {
    public class CameraCubeController : MonoBehaviour {
        private struct CameraOrientation {
            public string colliderName;
            public Vector2 setTo;

            public CameraOrientation(string name, Vector2 to) {
                setTo = to;
                colliderName = name;
            }
        }

        private Vector2 offset = Vector3.zero;
        
        /// <summary>
        /// Maps face collider names to camera rotations; for example, "cameracubeyplus" with a zero
        /// offset tweens to (270, 0).
        /// </summary>
        private CameraCubeController.CameraOrientation[] cardinals = new CameraCubeController.CameraOrientation[6] {
            new CameraCubeController.CameraOrientation("cameracubexminus", new Vector2(0f, 90f)),
            new CameraCubeController.CameraOrientation("cameracubexplus", new Vector2(0f, -90f)),
            new CameraCubeController.CameraOrientation("cameracubeyminus", new Vector2(90f, 0f)),
            new CameraCubeController.CameraOrientation("cameracubeyplus", new Vector2(270f, 0f)),
            new CameraCubeController.CameraOrientation("cameracubezminus", new Vector2(0f, 0f)),
            new CameraCubeController.CameraOrientation("cameracubezplus", new Vector2(180f, 0f))
        };

        private CameraOrbit _camera;

        /// <summary>
        /// Static handle, set to the latest instance in both Awake and Start.
        /// </summary>
        public static CameraCubeController Instance;

        private void Start() {
            Instance = this;
            _camera = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
        }

        private void Awake() {
            Instance = this;
            _camera = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
        }

        private void Update() {
            Vector2 cameraRotation = _camera.GetRotation();
            transform.localRotation = Quaternion.Euler(new Vector3(cameraRotation.x + offset.x, -cameraRotation.y + offset.y, 0f));
        }

        public void SetOffset(Vector2 offset) {
            this.offset = offset;
        }

        public void MouseDrag(Vector2 deltaMouse) {
            _camera.DoOrbit(deltaMouse);
        }

        public void MouseClick(string hitName) {
            // Clicks are ignored while the active game locks the camera or the controls.
            if (GameMaker.Instance && GameMaker.Instance.ActiveGame != null && (GameMaker.Instance.ActiveGame.cameraLocked || GameMaker.Instance.ActiveGame.controlsLocked)) {
                return;
            }

            for (var i = 0; i < cardinals.Length; i++) {
                if (hitName == cardinals[i].colliderName) {
                    MasterAudio.PlaySoundAndForget("Woosh", 1, null, 0, "Woosh3");
                    _camera.tweenToRotation(cardinals[i].setTo + offset);
                }
            }
        }
    }
}
