/*
 * Asset grouping effects that the particle handler spawns either all at once or, when isSequence
 * is true, one after another, waiting each item's timeToNextEffect between them.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    [CreateAssetMenu(fileName = "PlanetParticleEffectCollection", menuName = "CyneRaPlanetParticleSystem/PlanetParticleEffectCollection")]
    public class PlanetParticleEffectCollection : ScriptableObject
    {
        public PlanetParticleEffect[] planetParticleEffectCollection;
        public bool isSequence = true;
    }
}
