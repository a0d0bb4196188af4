/*
 * Pauses the current GameKit and opens the design editor to create a new design, whose type is the
 * first atom's i cast to EnuDesignType.
 */
using System.Collections.Generic;
using UnityEngine;
using DataModel;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenuAttribute(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandNewDesign", order = 10)]
    public class CommandNewDesign : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var designType = (EnuDesignType) parameters[0].i;
        
            // Cleanup
            if (Singleton<World>.Instance != null)
            {
                Singleton<World>.Instance.isActive = false;
            }
            // The kit is held in a local before ActiveGame is cleared, so the later clean-up calls
            // still reach it.
            GameKit gameKitActive = GameMaker.Instance.ActiveGame as GameKit;
            // startingChallenge stays true only while the hand-over runs, and is reset once
            // StartGoToEditor returns.
            gameKitActive.startingChallenge = true;
            GameMaker.Instance.SetState(GameState.Inactive);
            
            GameMaker.Instance.PausedGame = gameKitActive;
            // The avatar's position is stored along with the paused kit.
            GameMaker.Instance.pauseLocation = gameKitActive.avatar.transform.position;
            GameMaker.Instance.ActiveGame = null;
            DesignManager.Instance.LeaveEditor();
            gameKitActive.ClearItemObjects();
            gameKitActive.ClearItemDisplays();
            
            // Create New
            DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.normal;
            DesignManager.Instance.StartGoToEditor("Create", null, false, designType);
            gameKitActive.startingChallenge = false;
        }
    }
}
