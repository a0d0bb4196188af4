/*
 * Asset-menu-creatable command whose Invoke ignores its parameters and sender and calls WinGame on
 * GameMaker's active game.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandWinGame", order = 6)]
    public class WinGame : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            GameMaker.Instance.ActiveGame.WinGame();
        }
    }
}
