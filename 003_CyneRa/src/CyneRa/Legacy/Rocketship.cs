/*
 * Shows the player's rocket design, makes its meshes clickable to launch, and animates the rocket
 * flying away. Update loads the rocket design once the display is idle, registers click targets
 * once it is ready, and moves the rocket each frame. There are two motion paths: StartLaunch runs
 * a timed sequence through StartEngine and TakeOff via Invoke to reach the Launching state, and
 * Launch(bool) switches a separate upward acceleration. Click targets call DesignClicked, which
 * passes through CanLaunchFromDesignClick before asking IsoWorld to launch.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace CyneRa.Legacy
{
    public class Rocketship : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every Rocketship and changed by Update and Clear.
        /// </summary>
        public static bool hasRocketDesign = false;

        /// <summary>
        /// Largest allowed bounds dimension after scaling; zero or less turns the clamp off.
        /// </summary>
        public float maxDesignDisplaySize = 40f;
        public float launchMagnitude = 1f;
        public float launchDuration = 2f;
        public GameObject engineParticle;
        public DesignDisplay design;
        /// <summary>
        /// Scale captured in Awake and restored before each design load, so clamping never
        /// compounds across loads.
        /// </summary>
        private Vector3 _designBaseScale;
        [FormerlySerializedAs("particle")]
        public ParticleSystem launchParticle;
        public ParticleSystem warpParticle;
        public AmbientSound ambientSound;
        public AnimationCurve launchVelocityCurve;
        /// <summary>
        /// launchActive, launchVel and origPosition belong to the Launch(bool) path, apart from
        /// flightState.
        /// </summary>
        private bool launchActive = false;
        private float launchVel = 0;
        private Vector3 origPosition = Vector3.zero;
        /// <summary>
        /// Prevents click targets being added again on every frame while the display stays Ready.
        /// </summary>
        private bool designClickTargetsRegistered;

        public FlightState flightState = FlightState.Idle;
        /// <summary>
        /// Any state after Idle counts, including StaticFlight and Landing.
        /// </summary>
        public bool IsLaunching => flightState > FlightState.Idle;
        /// <summary>
        /// Delays for Invoke: engine start comes this long after StartLaunch, takeoff timeToLaunch
        /// seconds later.
        /// </summary>
        public float timeToFireThrusters = 1f;
        public float timeToLaunch = 0.66f;

        private float _launchTimer;

        public enum FlightState
        {
            Idle,
            LaunchPreparation,
            Launching,
            SlowingToStop,
            StaticFlight,
            ApproachingLand,
            Landing
        }

        private void Awake()
        {
            if (design != null)
            {
                _designBaseScale = design.transform.localScale;
            }
        }

        /// <summary>
        /// Removes click targets, resets the display and stops launch particles and ambient sound.
        /// </summary>
        public void Clear()
        {
            ClearDesignClickTargets();
            if (design != null)
            {
                design.CleanUpAndReset();
            }

            hasRocketDesign = false;
            if (launchParticle)
            {
                launchParticle.Stop();
            }

            if (ambientSound)
            {
                ambientSound.enabled = false;
            }
        }

        // Update is called once per frame
        void Update()
        {
            // This check repeats each frame the display reports Idle and the player owns at least
            // one design.
            if (design != null && design.state == DesignDisplay.State.Idle && DesignManager.Instance.ownedDesigns.Count > 0)
            {
                DesignInfo rocketDesign = ChallengeManager.Instance.GetRocketshipDesign();

                if (rocketDesign != null)
                {
                    ClearDesignClickTargets();
                    design.correctForRotation = true;
                    design.transform.localScale = _designBaseScale;
                    design.DisplayDesign(rocketDesign.globalUID, rocketDesign.modificationDate, 25, false, OnRocketDesignLoaded);
                    hasRocketDesign = true;
                    TODOList.Instance.DidTask(TODOList.Objective.BuildRocket);

                    if (engineParticle)
                    {
                        engineParticle.SetActive(true);
                    }

                    if (ambientSound)
                    {
                        ambientSound.enabled = true;
                    }

                    // Records the rocket challenge as complete only if no local record exists for
                    // this user, challenge and design.
                    if (MakerAssets.Instance.GetLocalUserChallenge(SocialManager.Instance.m_nUserID, ChallengeManager.Instance.GetRocketShipChallenge().id, rocketDesign.globalUID) == null)
                        MakerAssets.Instance.UpdateUserChallenge(ChallengeManager.Instance.GetRocketShipChallenge(), SocialManager.Instance.m_nUserID, rocketDesign.globalUID, "complete");
                }
            }

            // Retries registration on each frame while Ready, which covers designs whose colliders
            // appear after loading.
            if (design != null && design.state == DesignDisplay.State.Ready)
            {
                RegisterDesignClickTargets();
            }

            if (flightState == FlightState.Launching)
            {
                _launchTimer += Time.deltaTime;
                // t is clamped to 0..1, so after launchDuration the curve's last value keeps the
                // rocket moving. launchMagnitude is a distance per frame at the 30 fps the app
                // runs at (PerfManager), so the step is scaled by deltaTime * 30 to keep that
                // speed at any frame rate.
                float t = Mathf.InverseLerp(0f, launchDuration, _launchTimer);
                var velocity = launchVelocityCurve.Evaluate(t) * launchMagnitude;
                transform.Translate(Vector3.back * (velocity * Time.deltaTime * 30f), Space.Self);
            }

            if (launchActive)
            {
                // Velocity grows by 50 per second plus twice itself per second; with dt 0.02 it
                // goes 0, 1, 2.04, and the rocket moves by the previous velocity times dt.
                this.transform.localPosition += Vector3.up * (launchVel * Time.deltaTime);
                launchVel += Time.deltaTime * 50f + 2f * Time.deltaTime * launchVel;
            }
        }

        /// <summary>
        /// Starts or stops the shared launch particle and resets position and velocity, so the
        /// rocket falls back to its start on stop.
        /// </summary>
        public void Launch(bool active)
        {
            if (active)
            {
                IsoWorld.Instance.launchParticle.Play();
                MasterAudio.PlaySoundAndForget("RocketBlastOff");
            }
            else
            {
                IsoWorld.Instance.launchParticle.Stop();
            }

            // The first call records the start position; a stored position of exactly zero counts
            // as not yet recorded.
            if (origPosition == Vector3.zero)
                origPosition = this.transform.localPosition;
            else
            {
                this.transform.localPosition = origPosition;
            }
            launchVel = 0;
            launchActive = active;
        }

        /// <summary>
        /// Detaching from the parent lets the rocket fly in world space during the timed launch
        /// sequence.
        /// </summary>
        public void StartLaunch()
        {
            flightState = FlightState.LaunchPreparation;
            transform.parent = null;
            Invoke("StartEngine", timeToFireThrusters);
        }

        /// <summary>
        /// The engine particle plays before takeoff; TakeOff then resets the timer that drives the
        /// velocity curve.
        /// </summary>
        private void StartEngine()
        {
            launchParticle.Play();
            Invoke("TakeOff", timeToLaunch);
        }

        void TakeOff()
        {
            _launchTimer = 0;
            warpParticle.Play();
            flightState = FlightState.Launching;
        }

        /// <summary>
        /// Only sets the state; Update moves the rocket only while Launching, so motion stops once
        /// this is called.
        /// </summary>
        public void SlowToStop()
        {
            flightState = FlightState.SlowingToStop;
        }

        /// <summary>
        /// Adds a PhysicsRaycaster to the world camera when it has none and limits it to the Hero
        /// layer so pointer clicks hit the design's colliders.
        /// </summary>
        private void OnRocketDesignLoaded(GameObject loadedDesignRoot)
        {
            ClampDesignDisplaySize();

            var raycaster = IsoWorld.Instance.isoWorldCamera.gameObject.GetComponent<PhysicsRaycaster>();
            if (raycaster == null)
            {
                raycaster = IsoWorld.Instance.isoWorldCamera.gameObject.AddComponent<PhysicsRaycaster>();
            }

            raycaster.eventMask = LayerMask.GetMask("Hero");
            RegisterDesignClickTargets();
        }

        /// <summary>
        /// Scales the design down to fit maxDesignDisplaySize, skipping auto-scaled, failed or
        /// empty designs.
        /// </summary>
        private void ClampDesignDisplaySize()
        {
            if (maxDesignDisplaySize <= 0f || design == null)
            {
                return;
            }

            // AutoScale targets HeroPlinth2; do not stack another resize on top (avoids log ladder + runaway LocalScale).
            if (design.autoScale)
            {
                return;
            }

            if (design.state == DesignDisplay.State.Failed)
            {
                return;
            }

            Bounds bounds = design.GetBounds();
            float maxDimension = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
            if (maxDimension <= 0f || float.IsInfinity(maxDimension))
            {
                return;
            }

            // Hierarchy scale to be; raw mesh extents can be wrong if the loader still applied authored scales.
            float currentDimension = maxDimension * design.transform.localScale.x;
            if (currentDimension > maxDesignDisplaySize)
            {
                design.transform.localScale *= maxDesignDisplaySize / currentDimension;
            }
        }

        /// <summary>
        /// Gives hero-layer meshes without colliders a MeshCollider, then puts a click target on
        /// every collider under the design.
        /// </summary>
        private void RegisterDesignClickTargets()
        {
            if (designClickTargetsRegistered || design == null || design.state == DesignDisplay.State.Idle || design.state == DesignDisplay.State.Failed)
            {
                return;
            }

            int heroLayer = LayerMask.NameToLayer("Hero");
            MeshFilter[] meshFilters = design.GetComponentsInChildren<MeshFilter>(true);

            foreach (MeshFilter meshFilter in meshFilters)
            {
                if (meshFilter.gameObject.layer == heroLayer && meshFilter.sharedMesh != null && meshFilter.GetComponent<Collider>() == null)
                {
                    meshFilter.gameObject.AddComponent<MeshCollider>().sharedMesh = meshFilter.sharedMesh;
                }
            }

            Collider[] colliders = design.GetComponentsInChildren<Collider>(true);

            // With no colliders the flag stays false, so the next Update tries again.
            if (colliders.Length == 0)
            {
                return;
            }

            foreach (Collider collider in colliders)
            {
                RocketshipDesignClickTarget clickTarget = collider.GetComponent<RocketshipDesignClickTarget>();
                if (clickTarget == null)
                {
                    clickTarget = collider.gameObject.AddComponent<RocketshipDesignClickTarget>();
                }

                clickTarget.Initialise(this);
            }

            designClickTargetsRegistered = true;
        }

        /// <summary>
        /// Resetting the flag first lets registration run again for the next design; added
        /// colliders are left in place.
        /// </summary>
        private void ClearDesignClickTargets()
        {
            designClickTargetsRegistered = false;

            if (design == null)
            {
                return;
            }

            RocketshipDesignClickTarget[] clickTargets = design.GetComponentsInChildren<RocketshipDesignClickTarget>(true);

            foreach (RocketshipDesignClickTarget clickTarget in clickTargets)
            {
                if (clickTarget != null)
                {
                    Destroy(clickTarget);
                }
            }
        }

        internal void DesignClicked()
        {
            if (!CanLaunchFromDesignClick())
            {
                return;
            }

            IsoWorld.Instance.LaunchRocket();
        }

        /// <summary>
        /// A click launches only when the design is ready, no launch is running, the world is
        /// visible, no popup is open and the game is not paused.
        /// </summary>
        private bool CanLaunchFromDesignClick()
        {
            if (design == null || design.state != DesignDisplay.State.Ready)
            {
                return false;
            }

            if (launchActive || IsLaunching)
            {
                return false;
            }

            if (IsoWorld.Instance == null || !IsoWorld.Instance.visible)
            {
                return false;
            }

            if (PopupManager.Instance != null && PopupManager.Instance.CurrentPopup != null)
            {
                return false;
            }

            if (PauseManager.Instance != null && PauseManager.Instance.IsPaused)
            {
                return false;
            }

            return true;
        }
    }
}
