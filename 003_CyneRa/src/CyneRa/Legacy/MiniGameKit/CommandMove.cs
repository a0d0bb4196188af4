/*
 * Shifts the sender in world space by the first atom's v0, relative to where it is now. Example:
 * from (1, 0, 0) with v0 of (0, 2, 0), it ends at (1, 2, 0).
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandMove", order = 12)]
    public class CommandMove : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var loc = parameters[0].v0;
            sender.transform.position += loc;
        }
    }
}
