/*
 * Plays the particle system and a DOTween rotation shake on shakeTransform together, with
 * duration, strength, vibrato and randomness taken from the serialized fields.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EffectOnCollision : MonoBehaviour
    {
        public ParticleSystem particleSystem;
        public Transform shakeTransform;
        public float shakeDuration;
        public float shakeStrength;
        public float shakeRandomness;
        public int shakeVibrato;

        public void Play()
        {
            particleSystem.Play();
            shakeTransform.DOShakeRotation(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness);
        }
    }
}
