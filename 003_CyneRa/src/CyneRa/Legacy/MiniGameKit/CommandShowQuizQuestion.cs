/*
 * Requests the active GameKit's quiz UI with true, shows it and sets it up with the active
 * challenge's id. This needs a GameKit game and an active challenge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandShowQuizQuestion", order = 11)]
    public class CommandShowQuizQuestion : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var display = (GameMaker.Instance.ActiveGame as GameKit).GetCurrentQuizUI(true);
            display.SetDisplay(true);
            display.Setup(ChallengeManager.Instance.activeChallenge.id);
        }
    }
}
