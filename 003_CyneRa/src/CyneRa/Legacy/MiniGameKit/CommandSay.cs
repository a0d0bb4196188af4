/*
 * Makes a character sender speak its atoms' lines to the player from a point two units from the
 * sender toward the avatar.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandSay", order = 1)]
    public class CommandSay : CommandInvoke
    {
        public GameObject sayLabelPrefab;

        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var toSay = "";
            // Each line loses its colons and gains a newline, so the only colons are those of the
            // fixed wrapper. Example: "Hi: there" and "Bye" become "End:{anim|wave}Hi
            // there\nBye\n:0:0".
            foreach (var line in parameters)
            {
                toSay += line.str.Replace(":", "") + "\n";
            }

            toSay = "End:{anim|wave}" + toSay + ":0:0";
            var character = sender.GetComponent<MECharacter>();
            if (character != null)
            {
                
                var position = sender.transform.position;
                var dirTo = GameMaker.Instance.ActiveGame.avatar.transform.position - sender.transform.position;
                // Example: a sender at the origin and the avatar at (10, 0, 0) give (2, 0, 0).
                // When both share a position, the direction normalises to zero and the sender's
                // own position is used.
                position += dirTo.normalized * 2;
                
                character.EngageInGame(GameMaker.Instance.ActiveGame.avatar.gameObject, position, toSay);
            }
            else
            {
                Debug.LogWarning("<color=red>Tried to use a Say command on a non-MECharacter</color>" + toSay);
            }
        }
    }
}
