/*
 * A command that adds each parameter's integer to the active game's score when that game is a
 * GameKit; other game types are left unchanged. Example: parameters with i of 5 and -2 raise the
 * score by 3.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandAddScore", order = 1)]
    public class AddScore : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            if (GameMaker.Instance.ActiveGame is GameKit)
            {
                GameKit game = GameMaker.Instance.ActiveGame as GameKit;
                foreach (Atom param in parameters)
                {
                    game.GameScore += param.i;
                }
            }
        }
    }
}
