/*
 * Undoes CommandHide: it reactivates the sender's first child and enables a collider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandReveal", order = 9)]
    public class CommandReveal : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            if (sender.transform.childCount > 0)
            {
                // Activation comes first so that GetComponentInChildren, which skips inactive
                // objects by default, can find a collider on that child.
                sender.transform.GetChild(0).gameObject.SetActive(true);

                var c = sender.GetComponentInChildren<Collider>();
                if (c != null) c.enabled = true;
            }
        }
    }
}
