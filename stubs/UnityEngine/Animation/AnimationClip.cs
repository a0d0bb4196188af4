// Stand-in for UnityEngine.AnimationClip (Unity engine): a clip's name, length and animation events (no curves: nothing
// moves); an Animator playing it sends the events when its time passes them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
        }

        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }

        internal IEnumerable<AnimationEvent> EventsByTime => m_Events.OrderBy(e => e.time);
    }
}
