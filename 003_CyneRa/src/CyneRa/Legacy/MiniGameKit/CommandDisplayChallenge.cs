/*
 * A command that attaches at most one challenge display per name to the sender. It builds a child
 * named ChallengeDisplay- plus the first parameter's string, sets it up from that parameter's
 * integer, and registers its design with the active game. Calling it again with the same string
 * does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandDisplayChallenge", order = 3)]
    public class CommandDisplayChallenge : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            // Needs at least one parameter; the name built here is the same one given to the new
            // GameObject, so the Find check matches it later.
            string compondingValue = "ChallengeDisplay-" + parameters[0].str;
            if (sender.transform.Find(compondingValue) == null)
            {
                GameObject displayObject = new GameObject("ChallengeDisplay-" + parameters[0].str);
                ChallengeDisplay bd = displayObject.AddComponent<ChallengeDisplay>();
                bd.transform.position = sender.transform.position;
                bd.transform.localScale = Vector3.one * 0.1f;
                bd.Setup(parameters[0].i);
                // Parented with worldPositionStays true, so the display keeps the sender's world
                // position and a world scale of 0.1.
                bd.transform.SetParent(sender.transform, true);
                GameMaker.Instance.ActiveGame.displayedDesigns.Add(bd.design);
            }
        }
    }
}
