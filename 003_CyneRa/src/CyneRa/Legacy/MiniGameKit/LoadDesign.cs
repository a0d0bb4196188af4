/*
 * Hands the first atom's text to the active game's CheckpointLoadDesign.
 */
using System.Collections.Generic;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandLoadDesign", order = 1)]
    public class LoadDesign : CommandInvoke
    {
        /// <summary>
        /// The active game must be a GameKit for this call.
        /// </summary>
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            (GameMaker.Instance.ActiveGame as GameKit).CheckpointLoadDesign(parameters[0].str);
        }
    }
}
