/*
 * Hides the sender's first child and turns off a collider. For a quiz item it also closes the quiz
 * UI of the active GameKit.
 */
namespace CyneRa.Legacy.MiniGameKit
{
    using System.Collections.Generic;
    using UnityEngine;
    using DataModel;
    
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandHide", order = 8)]
    public class CommandHide : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            if (sender.transform.childCount > 0)
            {
                sender.transform.GetChild(0).gameObject.SetActive(false);

                // This runs after the child is deactivated, and GetComponentInChildren skips
                // inactive objects by default. The collider found is therefore on the sender or on
                // another active child.
                var c = sender.GetComponentInChildren<Collider>();
                if (c != null) c.enabled = false;
            }
            
            var s = sender.GetComponent<Script>();

            // Closing the quiz needs a Script on the sender and an active game that is a GameKit.
            if (s != null && s.itemObject.itemType == ItemType.Quizzes)
            {
                var display = (GameMaker.Instance.ActiveGame as GameKit).GetCurrentQuizUI(false);
                if (display != null) 
                    display.OnExit();
            }
        }
    }
}
