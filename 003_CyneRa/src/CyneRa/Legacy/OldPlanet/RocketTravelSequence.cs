/*
 * Drives the rocket's launch and landing. StartLaunchSequence places the launch transform at the
 * current mission control's landing point, starts the launch and, once the launch timings have
 * passed, clears the current planet and asks PlanetManager to prepare the next one.
 * StartLandSequence snaps the rocket above the landing point, and its tween completions chain
 * StartDescent and then DescentComplete, which spawns the avatar and returns play to Playing.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy.OldPlanet
{
    public class RocketTravelSequence : MonoBehaviour
    {
        public Transform rocketUpTransform;
        public float descentHeight = 50f;
        public float descentSnapDuration = 0.33f;
        public float descentDuration = 2.5f;
        public Ease descentEase = Ease.OutSine;

        public void StartLaunchSequence()
        {
            rocketUpTransform.SetPositionAndRotation(PlanetManager.Instance.currentMissionControl.rocketLandingPoint.position, PlanetManager.Instance.currentMissionControl.rocketLandingPoint.rotation);
            PlanetManager.Instance.playerRocket.StartLaunch();
            // The loading view goes live once the rocket has taken off and flown its launch.
            var rocket = PlanetManager.Instance.playerRocket;
            // The delay is the sum of the three rocket timings; for example, 1 + 2 + 3 gives 6
            // seconds.
            Invoke(nameof(LoadingCameraLive), rocket.timeToFireThrusters + rocket.timeToLaunch + rocket.launchDuration);
        }

        public void LoadingCameraLive()
        {
            PrepareNextPlanet();
        }

        private void PrepareNextPlanet()
        {
            PlanetManager.Instance.playerRocket.SlowToStop();
            PlanetGenerator.Instance.ClearAllPlanets();
            ShapeManager.Instance.ClearCanvas(true, true);
            PlanetManager.Instance.PrepareNextPlanet();
        }

        public void StartLandSequence()
        {
            // The offset runs against the landing point's forward axis: with the point at (0,0,0),
            // forward (0,0,1) and descentHeight 50, the start is (0,0,-50).
            Vector3 startDescentPos = PlanetManager.Instance.currentMissionControl.rocketLandingPoint.position + -PlanetManager.Instance.currentMissionControl.rocketLandingPoint.forward * descentHeight;
            // Only the move tween chains StartDescent; the rotation runs beside it for the same
            // duration.
            PlanetManager.Instance.playerRocket.transform.DOMove(startDescentPos, descentSnapDuration).OnComplete(StartDescent);
            PlanetManager.Instance.playerRocket.transform.DORotate(PlanetManager.Instance.currentMissionControl.rocketLandingPoint.eulerAngles, descentSnapDuration);
        }

        public void StartDescent()
        {
            PlanetManager.Instance.playerRocket.transform.DOMove(PlanetManager.Instance.currentMissionControl.rocketLandingPoint.position, descentDuration).SetEase(descentEase).OnComplete(DescentComplete);
            PlanetManager.Instance.playerRocket.warpParticle.Stop();
        }

        public void DescentComplete()
        {
            // The avatar appears 10 units along the landing point's negative up axis.
            Vector3 spawnPoint = PlanetManager.Instance.currentMissionControl.rocketLandingPoint.position + -PlanetManager.Instance.currentMissionControl.rocketLandingPoint.up * 10;
            PlanetManager.Instance.avatarMovement.SpawnAtLocation(spawnPoint);
            // Parenting keeps the landed rocket moving with the landing point.
            PlanetManager.Instance.playerRocket.transform.SetParent(PlanetManager.Instance.currentMissionControl.rocketLandingPoint);
            PlanetManager.Instance.planetState = PlanetManager.PlanetState.Playing;
        }
    }
}
