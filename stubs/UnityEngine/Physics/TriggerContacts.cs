// Part of the Unity engine stand-in: trigger messages. After each fixed step every enabled trigger collider of the
// active objects is tested against the other enabled colliders (their world boxes overlap); as in Unity a pair needs a
// rigidbody on one side. A pair that starts touching sends OnTriggerEnter, one that parts OnTriggerExit, to the scripts
// on both colliders' objects (each is given the other collider).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class TriggerContacts
    {
        static HashSet<(Collider trigger, Collider other)> s_Touching = new HashSet<(Collider, Collider)>();

        internal static void Step()
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            var touching = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
                foreach (var other in colliders)
                {
                    Rigidbody a = trigger.GetComponentInParent<Rigidbody>(), b = other.GetComponentInParent<Rigidbody>();
                    if (other.gameObject != trigger.gameObject && !touching.Contains((other, trigger)) && (a != null || b != null) && a != b && trigger.bounds.Intersects(other.bounds))
                        touching.Add((trigger, other));
                }
            var before = s_Touching;
            s_Touching = touching;
            foreach (var (trigger, other) in touching.Where(p => !before.Contains(p))) Send("OnTriggerEnter", trigger, other);
            foreach (var (trigger, other) in before.Where(p => !touching.Contains(p) && p.trigger != null && p.other != null)) Send("OnTriggerExit", trigger, other);
        }

        static void Send(string message, Collider trigger, Collider other)
        {
            foreach (var (at, given) in new[] { (trigger, other), (other, trigger) })
                foreach (var mb in at.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) Lifecycle.Send(mb, message, given);
        }
    }
}
