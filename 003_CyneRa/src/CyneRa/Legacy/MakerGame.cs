/*
 * Abstract MonoBehaviour base for a maker game mode, with the state that editor and play code
 * share: tutorial progress, lock flags, a camera snapshot, per-play counters and avatar
 * references. Apart from the abstract item-type query, every hook is virtual and does nothing in
 * the base class or returns a neutral value (false, null or float.MaxValue), so a subclass
 * overrides only the events it handles. Awake clears the template design and caches the avatar's
 * components. StartTutorial turns the triggers on and then restarts the step count.
 */
using System.Collections.Generic;
using DataModel;
using PicaVoxel;
using UnityEngine;

namespace CyneRa.Legacy
{
    public abstract class MakerGame : MonoBehaviour
    {

        public string name;

        public string description;

        public ItemType[] validItemTypes;

        public DesignInfo templateDesign;

        public Challenge.ChallengeType challengeType;

        public bool tutorial;

        public int tutorialStep;

        public GameTrigger[] gameTriggers;

        public bool controlsLocked;

        public bool cameraLocked;

        public bool isCountdownActive;

        public Vector3 snapCameraPosition;

        public Quaternion snapCameraRotation;

        public float snapCameraFov;

        public bool fullScreenPlayMode;

        public bool showsPlatformInPlayMode;

        public bool hasPressedFinish;

        public int runsThisPlay;

        public bool sawRatingThisPlay;

        public GameObject avatar;

        public Animator avatarAnimator;

        public MazeAvatar mazeAvatar;

        /// <summary>
        /// Unity does not serialize this field, so it starts at false on each load instead of
        /// keeping a value saved with the scene or prefab.
        /// </summary>
        [System.NonSerialized]
        public bool heroAppliedToAvatar;

        /// <summary>
        /// As a byte this limit is confined to 0 through 255.
        /// </summary>
        public byte maxPlayersPerRoom;

        public List<DesignDisplay> displayedDesigns = new List<DesignDisplay>();

        /// <summary>
        /// The only member a subclass must implement; the base class gives no mapping from this int
        /// to ItemType.
        /// </summary>
        public abstract int GetPlacingItemType();

        public virtual void Awake()
        {
            // The public field can be assigned in the inspector, and this line discards that value
            // so a subclass has to set the template design in code.
            templateDesign = null;

            // Unity's bool conversion is false for a missing or destroyed object, so both
            // components stay null when no avatar is assigned, and GetComponent leaves either one
            // null if the avatar lacks it.
            if (avatar)
            {
                avatarAnimator = avatar.GetComponent<Animator>();
                mazeAvatar = avatar.GetComponent<MazeAvatar>();
            }
        }

        public virtual void StartTutorial()
        {
            foreach (GameTrigger trigger in gameTriggers)
            {
                trigger.gameObject.SetActive(true);
            }

            // The step is reset after the triggers are activated, and ProgressTutorial does
            // nothing in the base class, so any advance past step 0 belongs to a subclass.
            tutorialStep = 0;
            tutorial = true;
        }

        public virtual void ProgressTutorial() {}

        // Design events
        public virtual void DesignCreated(EnuDesignType designType) {}
        public virtual void DesignLoaded(EnuDesignType designType) {}
        public virtual void DesignCleared() {}
        public virtual void DesignModified() {}

        public virtual void PlatformResized() {}

        public virtual void StartEditor() {}
        public virtual void EditorFinishButtonPressed() {}
        public virtual void LeftEditor(DesignManager.DesignLoadReason designLoadReson) {}

        /// <summary>
        /// Returns true if play was successfully started
        /// </summary>
        public virtual bool StartPlaying()
        {
            return false;
        }    
        
        public virtual void EndPlaying(GameState state) {}

        public virtual void SetTemplateDesign(DesignInfo designInfo = null) { }

        public virtual void UpdateItems() { }
        public virtual void RemoveItem(DesignInfo design, Item item) { }
        public virtual void ClearItemObjects() { }

        public virtual void EnterGame() { }
        public virtual void ResetPlay(bool restartTimer) { }

        /// <summary>
        /// The base class reports that no point is occupied, so a subclass without an item grid
        /// treats every point as free.
        /// </summary>
        public virtual bool ItemExistsAtPoint(PicaVoxelPoint point)
        {
            return false;
        }

        public virtual void PlaceItem(PicaVoxel.Voxel voxel, Vector3 worldPosition, PicaVoxel.PicaVoxelPoint arrayPoint, ItemType itemType, bool dragging) { }
        public virtual byte? RemoveItemAtPoint(PicaVoxelPoint point, bool ignoreData)
        {
            return null;
        }
        public virtual Item GetItemAtPoint(PicaVoxelPoint point) { return null; }
        public virtual ItemObject GetItemObjectAtPoint(PicaVoxelPoint point) { return null; }
        public virtual void PaintItemAtPoint(PicaVoxelPoint point, int data) { }
        public virtual void RotateItemAtPoint(PicaVoxelPoint point) { }

        public virtual bool MaterialSelected()
        {
            return false;
        }

        public virtual void DeselectItems() { }

        public virtual void LoseGame()
        {

        }

        public virtual void WinGame()
        {

        }

        public virtual void JoinedNetworkGame()
        {

        }

        public virtual void SetItemVisibleState(bool editing)
        {

        }

        public virtual float GetDistanceToClosestIceBlock()
        {
            // MaxValue means no block was found: any check such as distance < radius is false, so
            // nothing near ice fires.
            return float.MaxValue;
        }

        public virtual float GetDistanceToClosestLavaBlock()
        {
            return float.MaxValue;
        }
    }
}
