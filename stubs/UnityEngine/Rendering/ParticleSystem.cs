// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state only; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        /// <summary>
        /// withChildren is ignored here; in Unity, true also plays the child particle systems.
        /// </summary>
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// withChildren is ignored here; in Unity, true also stops the child particle systems.
        /// </summary>
        public void Stop(bool withChildren) { isPlaying = false; }
        /// <summary>
        /// Empty because there are no particles; Unity removes the live particles.
        /// </summary>
        public void Clear() { }
        // The old emission members (kept values only).
        public float emissionRate { get; set; } = 10f;
        /// <summary>
        /// Not linked to emission.enabled, unlike Unity, where this old member reads and writes
        /// that module.
        /// </summary>
        public bool enableEmission { get; set; } = true;
        // The old start members (kept values only).
        public Color startColor { get; set; } = Color.white;
        public Vector3 startRotation3D { get; set; }

        public MainModule main { get; } = new MainModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();

        public class MainModule
        {
            public MinMaxCurve startSize { get; set; } = new MinMaxCurve(1f);
            public float duration { get; set; } = 5f;
            public float startSpeedMultiplier { get; set; } = 1f;
            public float startSizeZMultiplier { get; set; } = 1f;
            public MinMaxCurve startDelay { get; set; } = new MinMaxCurve(0f);
            public MinMaxGradient startColor { get; set; } = new MinMaxGradient(Color.white);
        }

        public ShapeModule shape { get; } = new ShapeModule();
        public TrailModule trails { get; } = new TrailModule();

        public class TrailModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient colorOverLifetime { get; set; } = new MinMaxGradient(Color.white);
            public MinMaxGradient colorOverTrail { get; set; } = new MinMaxGradient(Color.white);
        }

        public class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public Vector3 scale { get; set; } = Vector3.one;
            public Vector3 position { get; set; }
            public Vector3 rotation { get; set; }
            public float radius { get; set; } = 1f;
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
            public Color color { get => colorMax; set { colorMin = value; colorMax = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
        }

        public EmissionModule emission { get; } = new EmissionModule();

        public class EmissionModule
        {
            public bool enabled { get; set; } = true;
            readonly System.Collections.Generic.Dictionary<int, Burst> m_Bursts = new System.Collections.Generic.Dictionary<int, Burst>();
            public void SetBurst(int index, Burst burst) { m_Bursts[index] = burst; }
            public Burst GetBurst(int index) { return m_Bursts.TryGetValue(index, out var b) ? b : default; }
        }

        public struct Burst
        {
            public Burst(float time, int count, int cycleCount, float repeatInterval) { this.time = time; this.count = count; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; }
            public float time { get; set; }
            public int count { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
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
            /// <summary>A constant (or the middle of a constant range); curves are not kept.</summary>
            public float Evaluate(float time) { return (constantMin + constantMax) * 0.5f; }
        }
    }
}
