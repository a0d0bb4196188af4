/*
 * Starts whatever the sender offers. A ChallengeDisplay on the sender or its children is run with
 * RunChallenge(false); only when there is none does a DesignDisplay on the sender itself start a
 * match replay. The atoms are not read.
 */
namespace CyneRa.Legacy.MiniGameKit
{
    using System.Collections.Generic;
    using UnityEngine;
    
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandGotoChallenge", order = 3)]
    public class CommandGotoChallenge : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var gO = sender;
            var challengeDisplay = gO.GetComponentInChildren<ChallengeDisplay>();
            if (challengeDisplay != null)
            {
                challengeDisplay.RunChallenge(false);
                return;
            }

            var designDisplay = gO.GetComponent<DesignDisplay>();
            if (designDisplay != null)
            {
                designDisplay.RunMatchReplay();
            }
        }
    }
}
