/*
 * Dialogue command for the old planet mode. While its condition holds, the character sender shows
 * a talk button. Invoking it pauses the avatar, sets the planet to its Talking state and starts a
 * dialogue built from the atoms' lines.
 */
using System.Collections.Generic;
using UnityEngine;
using PlanetManager = CyneRa.Legacy.OldPlanet.PlanetManager;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandSayOnPress", menuName = "ScriptableObjects/CommandSayOnPress")]
    public class CommandSayOnPress : CommandInvoke
    {
        private bool _conditionMet = false;

        /// <summary>
        /// Both condition hooks need an MECharacter on the sender.
        /// </summary>
        public override void ConditionMet(GameObject sender)
        {
            sender.GetComponent<MECharacter>().ShowTalkButton();
        }

        public override void ConditionFailed(GameObject sender)
        {
            sender.GetComponent<MECharacter>().HideTalkButton();
        }

        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var toSay = "";
            foreach (var line in parameters)
            {
                toSay += line.str + "\n";
            }

            // Unlike CommandSay, the trailing newline is trimmed before colons are removed.
            // Example: "Hi" and "Bye" give "End:{anim|Talk}Hi\nBye:0:0".
            toSay = toSay.TrimEnd('\r', '\n');
            toSay = toSay.Replace(":", "");
            toSay = "End:{anim|Talk}" + toSay + ":0:0";
            var character = sender.GetComponent<MECharacter>();
            if (character != null)
            {
                // The avatar is paused and the sender selected before the dialogue starts.
                PlanetManager.Instance.avatarMovement.PauseAvatar();
                PlanetManager.Instance.SelectItemObject(sender, false);
                PlanetManager.Instance.planetState = PlanetManager.PlanetState.Talking;
                character.StartDialogue(toSay);
            }
            else
            {
                Debug.LogWarning("<color=red>Tried to use a Say command on a non-MECharacter</color>" + toSay);
            }
        }
    }
}
