/*
 * Routes local-player events to MMF_Player feedbacks looked up by string key in a dictionary
 * filled in the inspector. OnExternalEventListener maps each event name to a feedback key and then
 * plays or stops that feedback through PlayFeedBack and CancelFeedback, which do nothing when the
 * key is absent. Positional events pass a (position, intensity, attenuation) tuple, so the
 * feedback plays at that point. While the ghost-mode feedback is playing, it blocks both the start
 * and the stop of the crouch feedback.
 */
using System;
using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.GameFeelSystem
{
    public class PlanetCollabGameFeelHandler : PlanetCollabEventBehaviour
    {
        [Header("Feel Settings")]
        [SerializeField] private bool _isDebugMode = false;
        /// <summary>
        /// Keys are feedback names such as PlanetCollab_MMF_OnPlayerJumped; an event whose key is
        /// missing plays nothing and raises no error.
        /// </summary>
        [SerializeField] private StringToFeedBackDictionary _feedbackCandidateDict = new StringToFeedBackDictionary();
        
        // Handle event from PlanetCollabPlayerEventHandler or other places
        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);
            switch (eventName)
            {
                case "PlanetCollab_OnLocalPlayerLanded":
                    HandleOnLandedEvent(eventData);
                    break;
                case "PlanetCollab_OnLocalPlayerJumped":
                    PlayFeedBack("PlanetCollab_MMF_OnPlayerJumped");
                    break;
                case "PlanetCollab_OnLocalPlayerCrouched":
                    // crouched feel is overrided by OnPlayerInGhostMode target 
                    if(_feedbackCandidateDict.ContainsKey("PlanetCollab_MMF_OnPlayerInGhostMode") && _feedbackCandidateDict["PlanetCollab_MMF_OnPlayerInGhostMode"].IsPlaying) break;
                    PlayFeedBack("PlanetCollab_MMF_OnPlayerCrouched");
                    break;
                case "PlanetCollab_OnLocalPlayerUnCrouched":
                    // crouched feel is overrided by OnPlayerInGhostMode target 
                    if(_feedbackCandidateDict.ContainsKey("PlanetCollab_MMF_OnPlayerInGhostMode") && _feedbackCandidateDict["PlanetCollab_MMF_OnPlayerInGhostMode"].IsPlaying) break;
                    CancelFeedback("PlanetCollab_MMF_OnPlayerCrouched");
                    break;
                case "PlanetCollab_OnLocalPlayerRemoveDesign":
                    HandleOnPlayerRemoveDesignEvent(eventData);
                    break;
                case "PlanetCollab_OnLocalPlayerMoveDesign":
                    PlayFeedBack("PlanetCollab_MMF_OnPlayerMoveDesign");
                    break;
                case "PlanetCollab_OnLocalPlayerRotateDesign":
                    PlayFeedBack("PlanetCollab_MMF_OnPlayerRotateDesign");
                    break;
                case "PlanetCollab_OnLocalPlayerScaleDesign":
                    PlayFeedBack("PlanetCollab_MMF_OnPlayerScaleDesign");
                    break;
                case "PlanetCollab_OnLocalPlayerGhostModeChanged":
                    // eventData must be a boxed bool; any other type throws InvalidCastException.
                    bool isGhostMode = (bool) eventData;
                    if (isGhostMode)
                    {
                        PlayFeedBack("PlanetCollab_MMF_OnPlayerInGhostMode");
                    }
                    else
                    {
                        CancelFeedback("PlanetCollab_MMF_OnPlayerInGhostMode");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <param name="feedbackInputDatas"> Vector3: Position, Float: Intensity, Bool: Attenuation</param>
        private bool PlayFeedBack(string feedbackKey, object feedbackInputDatas = null)
        {
            // Returns false when nothing was played, whether the dictionary is null or empty or
            // the key is missing, and true once a feedback has been started.
            if(_feedbackCandidateDict == null) return false;
            if(_feedbackCandidateDict.Count == 0) return false;
            if(!_feedbackCandidateDict.ContainsKey(feedbackKey)) return false;
            
            var feedbackToPlay = _feedbackCandidateDict[feedbackKey];

            // (position, intensityScaling, attenuation)
            if (feedbackInputDatas is ValueTuple<Vector3, float, bool> data)
            {
                feedbackToPlay.PlayFeedbacks(data.Item1, data.Item2, data.Item3);
            }
            else
            {
                feedbackToPlay.PlayFeedbacks();
            }
            return true;
        }

        private void CancelFeedback(string feedBackKey)
        {
            if(_feedbackCandidateDict == null) return;
            if(_feedbackCandidateDict.Count == 0) return;
            // Like PlayFeedBack, this silently ignores an absent dictionary or key, so stopping a
            // feedback that was never configured is harmless.
            if(!_feedbackCandidateDict.ContainsKey(feedBackKey)) return;
            // Cancel Specific Feedback
            _feedbackCandidateDict[feedBackKey].StopFeedbacks();
        }
        
        #region Custom Function Handle
        #region On Landed
        private void HandleOnLandedEvent(object eventData)
        {
            // Only a (Transform, Vector3) tuple is accepted; its Vector3 is ignored and the
            // feedback plays at the transform's current position with intensity 1.
            if(eventData is not ValueTuple<Transform, Vector3> data) return;
            PlayFeedBack("PlanetCollab_MMF_OnPlayerLanded", (data.Item1.position, 1f, false));
                
        }
        #endregion
        #region On Add Design
        private void HandleOnPlayerAddDesignEvent(object eventData)
        {
            Vector3 point = (Vector3) eventData;
            PlayFeedBack("PlanetCollab_MMF_OnPlayerAddDesign",(point, 1f, false) );
        }
        #endregion
        #region On Remove Design
        private void HandleOnPlayerRemoveDesignEvent(object eventData)
        {
            // A null or non-Transform payload returns without playing anything.
            Transform point = eventData as Transform;
            if(point == null) return;
            PlayFeedBack("PlanetCollab_MMF_OnPlayerRemoveDesign",(point.position, 1f, false));
        }
        #endregion
        
        #endregion
    }
    /// <summary>
    /// Gives the generic dictionary a concrete type for the serialized field above.
    /// </summary>
    [System.Serializable]
    public class StringToFeedBackDictionary : SerializableDictionaryGeneric<System.String, MoreMountains.Feedbacks.MMF_Player>
    {
        
    }

}
