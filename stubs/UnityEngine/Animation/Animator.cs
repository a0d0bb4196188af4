// Stand-in for UnityEngine.Animator (Unity engine): moves nothing; keeps the parameter values set (by name hash) so they
// can be read back, and counts the triggers set. A state played runs its controller's clip of that name on the game's
// time, sending the clip's animation events to the animator's object as its time passes them (those at its end as it
// ends).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Triggers = new Dictionary<int, int>();

        /// <summary>Unity's name hash is internal; any stable hash of the name serves, as callers only compare them.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? string.Empty) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        // Each frame, after the scripts' Update, an animator hands its object's scripts their root motion (OnAnimatorMove), as
        // Unity does; nothing plays here, so it brings no motion of its own. (Animators get no Update message: the engine's hook.)
        static readonly List<Animator> s_Animators = new List<Animator>();
        static Animator() { EngineLoop.OnUpdate += MoveAll; }
        public Animator() { s_Animators.Add(this); }

        static void MoveAll()
        {
            s_Animators.RemoveAll(a => a == null);
            foreach (var animator in s_Animators.ToArray())
                if (animator != null && animator.enabled && animator.gameObject.activeInHierarchy)
                {
                    animator.Advance(Time.deltaTime * animator.speed);
                    if (animator != null) animator.gameObject.SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
                }
                // One disabled or on an object made inactive is reset, as Unity resets it: what it played does not go on when it is back.
                else if (animator != null) animator.m_Clip = null;
        }

        AnimationClip m_Clip;
        float m_Time;
        int m_Fired;

        /// <summary>Runs the playing clip on: the events its time has reached are sent; past its end it stops.</summary>
        void Advance(float deltaTime)
        {
            if (m_Clip == null) return;
            m_Time += deltaTime;
            var clip = m_Clip;
            var due = clip.EventsByTime.Skip(m_Fired).TakeWhile(e => e.time <= m_Time).ToList();
            m_Fired += due.Count;
            if (m_Time >= clip.length) m_Clip = null;
            foreach (var e in due)
            {
                object argument = e.stringParameter ?? (object)e.objectReferenceParameter;
                if (argument != null) gameObject.SendMessage(e.functionName, argument, SendMessageOptions.DontRequireReceiver);
                else gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
                if (this == null || !gameObject.activeInHierarchy) return;
            }
        }

        /// <summary>Starts the controller's clip of the state's name (a state with no clip plays nothing).</summary>
        void StartClip(string stateName, float normalizedTime)
        {
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == stateName);
            if (clip == null) return;
            m_Clip = clip;
            m_Time = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime * clip.length;
            m_Fired = clip.EventsByTime.Count(e => e.time < m_Time);
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        /// <summary>Nothing plays, so no state is current: the info names no state.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return default; }

        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(int id) { return m_Bools.TryGetValue(id, out bool value) && value; }

        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(int id) { return m_Ints.TryGetValue(id, out int value) ? value : 0; }

        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        /// <summary>Damping is not simulated: the value is set at once.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { m_Floats[id] = value; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

        public void SetTrigger(int id) { m_Triggers[id] = (m_Triggers.TryGetValue(id, out int count) ? count : 0) + 1; }

        /// <summary>Starting or blending to a state runs its clip (its events only: nothing moves).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { StartClip(stateName, normalizedTime); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { StartClip(stateName, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) { }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) { }

        public float speed { get; set; } = 1f;

        /// <summary>Nothing plays, so no clip is current.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
    }
}
