// Stand-in for UnityEngine.Time (Unity engine): game time advanced by the engine's frames.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float s_FixedAccumulator;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns deltaTime as it stands, unlike Unity, which gives a smoothed value over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Advance never reads this, so setting it does not fix each frame's step as it does in
        /// Unity.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static float timeSinceLevelLoad { get { return time - LevelLoadTime; } }
        internal static float LevelLoadTime;

        /// <summary>Starts a frame of the given real length; returns how many fixed steps it holds.</summary>
        internal static int Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
            time += deltaTime;
            s_FixedAccumulator += deltaTime;
            int steps = 0;
            while (fixedDeltaTime > 0 && s_FixedAccumulator >= fixedDeltaTime && steps < 50)
            {
                s_FixedAccumulator -= fixedDeltaTime;
                fixedTime += fixedDeltaTime;
                steps++;
            }
            return steps;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = LevelLoadTime = s_FixedAccumulator = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
