/*
 * Runs cooldowns each frame from a shared table asset, fed by events from an EventNotifier. A
 * "CCD_OnAddCoolDown" event carrying a CoolDownInfo is queued by id. Each Update moves the queue
 * into the table and subtracts the frame time from every playing entry. It then removes entries at
 * or below zero and sends their ids in one "CCD_OnCoolDownRemoved" event. Because adding comes
 * first in Update, a cooldown starts ticking in the same frame it enters the table.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using UnityEngine;

namespace Custom.CoolDownSystem
{
    public class CustomCoolDownHandler : MonoBehaviour
    {
        [Header("Components")]
        
        [Tooltip("This scriptable event notifier is used for external event transfering.")]
        [SerializeField] protected EventNotifier _externalEventNotifier;
        [Tooltip("This scriptable data blackboard is used for external data sharing.")]
        [SerializeField] protected DataBlackboard _externalDataBlackboard;
        [Tooltip("The attached cooldown table to store runtime cooldown infos.")]
        [SerializeField] protected CustomCoolDownTableScriptable _cooldownTable;

        /// <summary>
        /// Listening lasts from Awake to OnDestroy, so events are still queued while the component
        /// is disabled and Update is not running.
        /// </summary>
        protected virtual void Awake()
        {
            InitListeners(true);
        }

        protected virtual void OnDestroy()
        {
            InitListeners(false);
        }

        /// <summary>
        /// Order matters: removal reads timeLeft after this frame's tick, and the notify step sends
        /// what removal collected in the same frame.
        /// </summary>
        private void Update()
        {
            AddCandidateCoolDowns();
            ExecuteCoolDowns();
            RemoveCompletedCoolDowns();
            
            NotifyCoolDownRemoval();
        }

        /// <summary>
        /// Always unsubscribes first, so calling with true twice still leaves one subscription.
        /// </summary>
        protected virtual void InitListeners(bool isAdd)
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventListener;
            
            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventListener;
            }
        }
        protected virtual void OnExternalEventListener(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            if (eventName == "CCD_OnAddCoolDown")
            {
                OnHandleAddCandidateCoolDownInfo(eventData);
            }
        }

        protected void OnHandleAddCandidateCoolDownInfo(object eventData)
        {
            if (eventData == null)
            {
                return;
            }

            CoolDownInfo convertedInfo = eventData as CoolDownInfo;

            if (convertedInfo == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(convertedInfo.uniqueId))
            {
                return;
            }

            // If the same id arrives twice before the next Update, the first CoolDownInfo is kept
            // and the second ignored. An id already in the table is accepted and later overwrites
            // that entry.
            if (_candidateToAdd.ContainsKey(convertedInfo.uniqueId))
            {
                return;
            }
            
            //Add to candidate list, will add to the table on next Update
            _candidateToAdd.Add(convertedInfo.uniqueId,convertedInfo);
        }

        protected virtual void AddCandidateCoolDowns()
        {
            if(_candidateToAdd==null){
                return;
            }

            if(_candidateToAdd.Count == 0 ){
                return;
            }

            var tempKeys = new List<string>(_candidateToAdd.Keys);

            foreach (string key in tempKeys)
            {
                if(string.IsNullOrEmpty(key)){
                    continue;
                }

                CoolDownInfo info = _candidateToAdd[key];

                if(info == null){
                    continue;
                }

                // SetCoolDown replaces any entry with the same id, so re-sending an info restarts
                // it with whatever timeLeft it carries.
                _cooldownTable.SetCoolDown(info);
            }

            _candidateToAdd.Clear();

        }

        protected virtual void ExecuteCoolDowns()
        {
            if (_cooldownTable == null)
            {
                return;
            }

            List<string> keys = _cooldownTable.GetAllKeys();

            if(keys == null){
                return;
            }

            if(keys.Count == 0){
                return;
            }

            foreach (string key in keys)
            {
                CoolDownInfo info = _cooldownTable.GetCoolDownInfo(key);
                if (info == null)
                {
                    continue;
                }

                // Paused entries keep their time and stay in the table until played again.
                // Example: timeLeft 1.0 at 0.02 seconds per frame reaches zero or below after
                // about 50 frames.
                if (info.playing)
                {
                    info.timeLeft -= Time.deltaTime;
                    //Save to the table
                    _cooldownTable.SetCoolDown(info);
                }   
            }

        }

        /// <summary>
        /// GetAllKeys returns a copy, so entries can be removed while looping over it. Null entries
        /// are dropped too and reported with the finished ones.
        /// </summary>
        protected virtual void RemoveCompletedCoolDowns()
        {
            if (_cooldownTable == null)
            {
                return;
            }

            List<string> keys = _cooldownTable.GetAllKeys();

            if(keys == null){
                return;
            }

            if(keys.Count == 0){
                return;
            }

            // Cleared here so only this frame's removals are reported.
            _candidatesToRemove.Clear();

            foreach(string key in keys){
                CoolDownInfo info = _cooldownTable.GetCoolDownInfo(key);
                if (info == null)
                {
                    _candidatesToRemove.Add(key, info);
                    _cooldownTable.RemoveCoolDown(key);
                    continue;
                }

                if (info.timeLeft <= 0)
                {
                    _candidatesToRemove.Add(key, info);
                    _cooldownTable.RemoveCoolDown(key);
                }
            }

        }

        protected virtual void NotifyCoolDownRemoval()
        {
            if (_candidatesToRemove == null)
            {
                return;
            }

            if (_candidatesToRemove.Count == 0)
            {
                return;
            }

            var removedIDs = new List<string>(_candidatesToRemove.Keys);
            // Ids are copied before clearing, so the list sent with the event stays intact.
            _candidatesToRemove.Clear();

            _externalEventNotifier.NotifyEvent("CCD_OnCoolDownRemoved",removedIDs);
        }

        /// <summary>
        /// Both maps are keyed by uniqueId; the add queue lives until the next Update, the removal
        /// list for one Update.
        /// </summary>
        protected Dictionary<string,CoolDownInfo> _candidateToAdd = new Dictionary<string, CoolDownInfo>();
        protected Dictionary<string,CoolDownInfo> _candidatesToRemove = new Dictionary<string, CoolDownInfo>();
    }
}
