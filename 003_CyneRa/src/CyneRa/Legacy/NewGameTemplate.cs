/*
 * Implements every MakerGame hook as a logging-only stub: each override writes its own hook name,
 * prefixed by the `name` member, through Unity's Debug.LogFormat. No state is kept or shared, so
 * the hooks may be called in any order and any number of times without effect beyond the log.
 * StartPlaying reports success and GetPlacingItemType reports -1.
 */
using DataModel;
using CyneRa;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class NewGameTemplate : MakerGame
    {
        public override void EnterGame()
        {
            // The {0} placeholder takes `name`, so output from several game objects can be told
            // apart in the console.
            Debug.LogFormat("{0}: EnterGame", name);
        }

        // Start the game, returns true if the game is started
        public override bool StartPlaying()
        {
            Debug.LogFormat("{0}: StartPlaying", name);
            // Always reports success, since nothing is checked before play starts.
            return true;
        }

        // Called when a design is created from scratch
        public override void DesignCreated(EnuDesignType designType)
        {
            Debug.LogFormat("{0}: DesignCreated", name);
        }

        // Called when design is loaded from server
        public override void DesignLoaded(EnuDesignType designType)
        {
            Debug.LogFormat("{0}: DesignLoaded", name);
        }

        /// <summary>
        /// The state argument is not read, so every outcome logs the same line.
        /// </summary>
        public override void EndPlaying(GameState state)
        {
            Debug.LogFormat("{0}: EndPlaying", name);
        }

        public override void LeftEditor(DesignManager.DesignLoadReason designLoadReson)
        {
            Debug.LogFormat("{0}: LeftEditor", name);
        }

        public override void StartEditor()
        {
            Debug.LogFormat("{0}: StartEditor", name);
        }

        public override void DesignCleared()
        {
            Debug.LogFormat("{0}: DesignCleared", name);
        }

        public override void PlatformResized()
        {
            Debug.LogFormat("{0}: PlatformResized", name);
        }

        public override void DesignModified()
        {
            Debug.LogFormat("{0}: DesignModified", name);
        }

        public override void StartTutorial()
        {
            Debug.LogFormat("{0}: StartTutorial", name);
        }

        public override void ProgressTutorial()
        {
            Debug.LogFormat("{0}: ProgressTutorial", name);
        }

        /// <summary>
        /// Because the parameter defaults to null, callers may omit it; either way it is ignored.
        /// </summary>
        public override void SetTemplateDesign(DesignInfo designInfo = null)
        {
            Debug.LogFormat("{0}: SetTemplateDesign", name);
        }

        public override int GetPlacingItemType()
        {
            Debug.LogFormat("{0}: GetPlacingItemType", name);
            // Returns -1 on every call, whatever design or item state exists.
            return -1;
        }

        public override void UpdateItems()
        {
            Debug.LogFormat("{0}: UpdateItems", name);
        }

        public override void RemoveItem(DesignInfo design, DataModel.Item item)
        {
            // Neither argument is used, so nothing is actually removed.
            Debug.LogFormat("{0}: RemoveItem", name);
        }

        public override void ClearItemObjects()
        {
            Debug.LogFormat("{0}: ClearItemObjects", name);
        }
    }
}
