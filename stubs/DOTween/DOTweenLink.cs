// Part of the DOTween stand-in (DOTween, asset store): the component SetLink puts on a GameObject; it kills its tweens when the object is destroyed (and on disable for the Kill*OnDisable behaviours).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal class DOTweenLink : MonoBehaviour
    {
        readonly List<(Tween Tween, LinkBehaviour Behaviour)> m_Links = new List<(Tween, LinkBehaviour)>();

        internal void Add(Tween t, LinkBehaviour behaviour) { m_Links.Add((t, behaviour)); }

        void OnDisable()
        {
            foreach (var (t, b) in m_Links.ToArray())
                if (b == LinkBehaviour.KillOnDisable || b == LinkBehaviour.CompleteAndKillOnDisable || b == LinkBehaviour.RewindAndKillOnDisable)
                    t.Kill(b == LinkBehaviour.CompleteAndKillOnDisable);
        }

        void OnDestroy()
        {
            foreach (var (t, _) in m_Links) t.Kill();
            m_Links.Clear();
        }
    }
}
