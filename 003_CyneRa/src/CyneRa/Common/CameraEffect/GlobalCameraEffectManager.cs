/*
 * Runs full-screen camera effects as prefabs spawned under one canvas, with at most one effect
 * registered per CameraEffectType. The static TriggerEffect methods register a ScreenEffectData
 * record in CurrentRunningEffectsDictionary. On the next Update the manager instantiates the
 * matching prefab from EffectCandidateDictionary, then advances its time each frame and feeds it
 * to the prefab's ICameraEffect until the time reaches the maximum. Completion fires a callback
 * once and, if requested, removes and destroys the effect, while CancelEffect removes and destroys
 * it at once and fires the cancel callback. The canvas is shown while any effect is registered and
 * is hidden and emptied of children when none is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Common.CameraEffect
{
    /// <summary>
    /// Mutable record for one effect, shared between the caller that triggers it and the manager
    /// that advances it. spawnedEffectObject stays null until the manager's next Update spawns the
    /// prefab, which is also when onStartAction runs.
    /// </summary>
    [Serializable] public class ScreenEffectData
    {
        public CameraEffectType effectType;
        public int priorityRank;
        public float currentRunningTime;
        public float maxRunningTime;
        public bool destroyWhenCompleted;
        public bool hasCompleted;

        public Action onStartAction;
        public Action onCancelledAction;
        public Action onCompleteAction;
        public ICameraEffect spawnedEffectComponent;
        public GameObject spawnedEffectObject;
    }
    
    public class GlobalCameraEffectManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first manager to wake, and every static method reads it, so those methods can
        /// only be called after that Awake.
        /// </summary>
        public static GlobalCameraEffectManager Instance;

        [Header("Internal Components")]
        [SerializeField] private Canvas _screenEffectCanvas;
        public CameraEffectToGameObjectDictionary EffectCandidateDictionary = new CameraEffectToGameObjectDictionary();
        public Dictionary<CameraEffectType, ScreenEffectData> CurrentRunningEffectsDictionary { get; private set; } = new Dictionary<CameraEffectType, ScreenEffectData>();
        
        /// <summary>
        /// A second manager destroys only its own component, leaving its GameObject in place, and
        /// the first manager stays as Instance.
        /// </summary>
        void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
            ConfigureAndInitComponents();
        }

        void Update()
        {
            if (ValidateEffectStatus() == false)
            {
                return;
            }

            UpdateCurrentEffects(Time.deltaTime);
        }

        void ConfigureAndInitComponents()
        {

        }

        /// <summary>
        /// Returns false, which skips the frame's update, when the canvas is missing or nothing is
        /// registered. The empty case also hides the canvas and destroys all of its children, so
        /// each frame with no effects clears any leftover objects. When effects are present it
        /// makes sure the canvas is active.
        /// </summary>
        bool ValidateEffectStatus()
        {
            if (_screenEffectCanvas == null)
            {
                return false;
            }
            
            if (CurrentRunningEffectsDictionary == null || (CurrentRunningEffectsDictionary != null && CurrentRunningEffectsDictionary.Count == 0))
            {
                ToggleCanvas(false, true);
                return false;
            }
            
            ToggleCanvas(true, false);
            return true;
        }

        void ToggleCanvas(bool toState, bool forceClean)
        {
            if (_screenEffectCanvas.gameObject.activeSelf != toState)
            {
                _screenEffectCanvas.gameObject.SetActive(toState);
            }

            if (forceClean)
            {
                for (int i = _screenEffectCanvas.transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(_screenEffectCanvas.transform.GetChild(i).gameObject);
                }
            }
        }
        
        /// <summary>
        /// Sets sibling indexes by ascending priorityRank, so an effect with a higher rank sits
        /// later in the hierarchy and Unity UI draws it on top. Equal ranks keep the dictionary's
        /// enumeration order because OrderBy is a stable sort.
        /// </summary>
        void SortEffectInCanvasByRank()
        {
            var currentEffectList = CurrentRunningEffectsDictionary.Values.ToList().OrderBy(x => x.priorityRank).ToList();
            for (int i = 0; i < currentEffectList.Count; i++)
            {
                currentEffectList[i].spawnedEffectObject.transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Loops over a sorted copy of the records, so the dictionary is not enumerated while it
        /// changes. Records to remove are collected during the loop and dropped after it.
        /// </summary>
        void UpdateCurrentEffects(float deltaTime)
        {
            var needsSortEffects = false;

            var outdatedKeys = new List<ScreenEffectData>();
            var currentEffectList = CurrentRunningEffectsDictionary.Values.ToList().OrderBy(x => x.priorityRank).ToList();
            for (int i = 0; i < currentEffectList.Count; i++)
            {
                var currentEffectDataItem = currentEffectList[i];
                // On a record's first frame its prefab is spawned and shown at the current running
                // time without advancing it, so time only starts counting on the next frame. A
                // record whose type is missing from EffectCandidateDictionary stays unspawned.
                if (currentEffectDataItem.spawnedEffectObject == null)
                {
                    if (EffectCandidateDictionary.ContainsKey(currentEffectDataItem.effectType))
                    {
                        var spawnedObject = Instantiate(EffectCandidateDictionary[currentEffectDataItem.effectType], _screenEffectCanvas.transform);
                        currentEffectDataItem.spawnedEffectObject = spawnedObject; 
                        
                        currentEffectDataItem.spawnedEffectComponent = spawnedObject.GetComponent<ICameraEffect>();
                        currentEffectDataItem.spawnedEffectComponent.UpdateEffect(currentEffectDataItem.currentRunningTime, currentEffectDataItem.maxRunningTime);
                        currentEffectDataItem.onStartAction?.Invoke();
                        needsSortEffects = true;
                    }
                }
                else
                {
                    // Time is added before UpdateEffect, so the last call may pass a time past
                    // maxRunningTime. For example, with a maximum of 3 and frames of 0.4 s the
                    // calls reach 3.2, and the next frame takes the completion branch.
                    if (currentEffectDataItem.currentRunningTime < currentEffectDataItem.maxRunningTime)
                    {
                        currentEffectDataItem.currentRunningTime += deltaTime;
                        currentEffectDataItem.spawnedEffectComponent.UpdateEffect(currentEffectDataItem.currentRunningTime, currentEffectDataItem.maxRunningTime);
                    }
                    else
                    {
                        // hasCompleted makes onCompleteAction fire only once. A record with
                        // destroyWhenCompleted false stays registered, which keeps the canvas
                        // active, until CancelEffect removes it.
                        if (currentEffectDataItem.hasCompleted == false)
                        {
                            currentEffectDataItem.hasCompleted = true;
                            currentEffectDataItem.onCompleteAction?.Invoke();
                            if (currentEffectDataItem.destroyWhenCompleted)
                            {
                                outdatedKeys.Add(currentEffectDataItem);
                            }
                        }
                    }
                }
            }

            // Sorting runs only on frames where a new prefab was spawned.
            if (needsSortEffects)
            {
                SortEffectInCanvasByRank();
            }

            foreach (var element in outdatedKeys)
            {
                if (CurrentRunningEffectsDictionary.ContainsKey(element.effectType))
                {
                    CurrentRunningEffectsDictionary.Remove(element.effectType);
                }
                
                Destroy(element.spawnedEffectObject);
            }
        }
        
        
        /// <summary>
        /// Returns null without registering anything when the type has no prefab or an effect of
        /// that type is already registered. Otherwise it returns the new record, whose fields the
        /// caller may still change before the next Update spawns it.
        /// </summary>
        public static ScreenEffectData TriggerEffect(CameraEffectType targetEffectType, float maxDuration, bool destroyWhenComplete, int targetPriorityRank = 0, Action onStartAction = null, Action onCancelAction = null, Action onCompleteAction = null)
        {
            if (Instance.EffectCandidateDictionary.ContainsKey(targetEffectType) == false)
            {
                return null;
            }
            
            if (Instance.CurrentRunningEffectsDictionary.ContainsKey(targetEffectType))
            {
                return null;
            }

            var templateData = new ScreenEffectData()
            {
                effectType = targetEffectType,
                currentRunningTime = 0f,
                maxRunningTime = maxDuration,
                destroyWhenCompleted = destroyWhenComplete,
                priorityRank = targetPriorityRank,

                onStartAction = onStartAction,
                onCancelledAction = onCancelAction,
                onCompleteAction = onCompleteAction
            };

            Instance.CurrentRunningEffectsDictionary.Add(targetEffectType, templateData);
            return templateData;
        }

        /// <summary>
        /// Runs the same two checks as the other overload on a record the caller built. The
        /// record's fields are used as given, including any preset running time.
        /// </summary>
        public static bool TriggerEffect(ScreenEffectData templateData)
        {
            if (Instance.EffectCandidateDictionary.ContainsKey(templateData.effectType) == false)
            {
                return false;
            }
            
            if (Instance.CurrentRunningEffectsDictionary.ContainsKey(templateData.effectType))
            {
                return false;
            }
            
            Instance.CurrentRunningEffectsDictionary.Add(templateData.effectType, templateData);
            return true;
        }
        
        /// <summary>
        /// The record is removed before its cancel callback runs, so inside the callback a new
        /// effect of the same type can be triggered.
        /// </summary>
        public static void CancelEffect(CameraEffectType targetEffectType)
        {
            if (Instance.CurrentRunningEffectsDictionary.ContainsKey(targetEffectType) == false)
            {
                return;
            }
            
            var targetData = Instance.CurrentRunningEffectsDictionary[targetEffectType];
            Instance.CurrentRunningEffectsDictionary.Remove(targetEffectType);
            targetData.onCancelledAction?.Invoke();
            
            Destroy(targetData.spawnedEffectObject);
        }

        /// <summary>
        /// Copies the keys first because CancelEffect removes entries from the dictionary.
        /// </summary>
        public static void CancelEffects()
        {
            var allKeys = new List<CameraEffectType>(Instance.CurrentRunningEffectsDictionary.Keys); 
            foreach (var element in allKeys)
            {
                CancelEffect(element);
            }
        }
        
        /// <summary>
        /// Inspector context-menu hooks: one starts a three-second fade-in-out that removes itself
        /// when done, and one cancels everything.
        /// </summary>
        [ContextMenu("TestFade")]
        public void TestFade()
        {
            TriggerEffect(CameraEffectType.GenericFadeInOut, 3.0f, true);
        }
        
        [ContextMenu("TestCancelAll")]
        public void TestCancelAll()
        {
            CancelEffects();
        }
    }
}
