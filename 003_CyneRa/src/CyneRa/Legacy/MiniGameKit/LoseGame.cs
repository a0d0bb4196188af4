/*
 * Ends the active game as lost, whatever its type. The atoms and the sender are not read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandLoseGame", order = 5)]
    public class LoseGame : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
           GameMaker.Instance.ActiveGame.LoseGame();
        }
    }
}
