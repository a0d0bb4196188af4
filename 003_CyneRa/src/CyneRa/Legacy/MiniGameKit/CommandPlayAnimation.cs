/*
 * Plays the animation named by the first atom's text on a character sender, passing 0 as the
 * second argument. A sender without an MECharacter only logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandPlayAnimation", order = 1)]
    public class CommandPlayAnimation : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var animationToPlay = parameters[0].str;
            var character = sender.GetComponent<MECharacter>();
            if (character != null)
            {
                character.PlayAnimation(animationToPlay, 0f);
            }
            else
            {
                Debug.LogWarning("<color=red>Tried to use a play animation command on a non-MECharacter</color>" +
                                 animationToPlay);
            }
        }
    }
}
