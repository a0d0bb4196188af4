/*
 * Asks the world's terrain to destroy the blocks of the colour index held in the first atom's i.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandDestroyColour", order = 2)]
    public class DestroyColour : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            // In the default unchecked context the cast keeps the low 8 bits, so 300 becomes 44.
            Singleton<World>.Instance.modifyTerrain.DestroyBlocksOfColour((byte)parameters[0].i);
        }
    }
}
