// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state only; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { }
        // The old emission members (kept values only).
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;

        public MainModule main { get; } = new MainModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();

        public class MainModule
        {
            public MinMaxCurve startSize { get; set; } = new MinMaxCurve(1f);
            public float duration { get; set; } = 5f;
        }

        public class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public float speedModifierMultiplier { get; set; } = 1f;
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set { constantMin = value; constantMax = value; } }
        }
    }
}
