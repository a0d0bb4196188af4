/*
 * Base for command behaviours. Each subclass is a ScriptableObject asset that Command finds by
 * name in a game's commandDictionary, and each hook does nothing unless a subclass overrides it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    public class CommandInvoke : ScriptableObject
    {
        public virtual void Invoke(List<Atom> parameters, GameObject sender)
        {
        }

        public virtual void ConditionMet(GameObject sender)
        {
        }

        public virtual void ConditionFailed(GameObject sender)
        {
        }
    }
}
