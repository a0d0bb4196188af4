/*
 * Plays a ping marker. The trail starts _height above this object and is tweened down to its
 * origin with DOTween over _trailDuration. The burst particle fires after _burstDelay, and the
 * object destroys itself 0.1 s after the burst's main duration.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerCommunication
{
    public class PingEffect : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private TrailRenderer _trail;
        [SerializeField] private ParticleSystem _burstParticle;

        [Header("Settings")]
        [SerializeField] private float _height;
        [SerializeField] private float _trailDuration;
        [SerializeField] private Ease _trailEase;
        [SerializeField] private float _burstDelay;

        private void Awake()
        {
            // The trail stays off until Start has moved it to its raised starting point, so that
            // jump leaves no trail segment.
            _trail.enabled = false;
        }

        private void Start()
        {
            _trail.transform.localPosition = (Vector3.up * _height);
            _trail.enabled = true;
            _trail.transform.DOLocalMove(Vector3.zero, _trailDuration).SetEase(_trailEase);
            Invoke("Ping", _burstDelay);
        }

        private void Ping()
        {
            _burstParticle.Play();
            // For example, a burst duration of 1 s means the object is destroyed 1.1 s after Ping.
            Invoke("DelayDestroy", _burstParticle.main.duration + .1f);
        }

        private void DelayDestroy()
        {
            Destroy(this.gameObject);
        }
    }
}
