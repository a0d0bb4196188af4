/*
 * Relays Animator parameter changes from the owning client to the other clients. On the owner, the
 * typed Set methods queue parameter records, and LateUpdate sends the queued batch to the server
 * in one RPC, at most _changeSendingRate times per second of unscaled time. The server replaces
 * its synced list with each batch. Non-owner clients subscribe to that list in OnStartClient and,
 * once an update of the list completes, replay every entry onto their Animator. Calls to the typed
 * setters from non-owners are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Managing; 
using FishNet.Object.Synchronizing;
using Custom.Editor;
using Custom.PriorityEventService;



namespace CyneRa.FishNetModule.Common
{
    /// <summary>
    /// A replacement class for networkanimator to show remote animations
    /// </summary>
    public class FN_ClientNetworkAnimator : NetworkBehaviour
    {
        /// <summary>
        /// Receives the replicated parameters on non-owner clients; it can be replaced at runtime
        /// through SetAnimator and is read back through TargetAnimator.
        /// </summary>
        [Header("Client Components")]
        [InspectorReadOnly]
        [SerializeField]
        protected Animator _externalAnimator;
        [SerializeField]
        protected EventNotifier _externalEventNotifier;

        [Header("Settings")]
        [Tooltip("Display all debug logs.")]
        [SerializeField]
        private bool _isDebugMode = false;
        /// <summary>
        /// When true, CanSendChanges always fails, so queued changes keep piling up in
        /// _candidateChanges and LateUpdate never sends them.
        /// </summary>
        [SerializeField]
        [Tooltip("Disable the periodically checking and sending local client animator parameter value changes to the server feature.")]
        private bool _disableAutoChangeSending = false;
        [Tooltip("The rate of sending changes to the server. For example, if _changeSendingRate = 2, it means the changes has been send twice per second.")]
        [SerializeField]
        private int _changeSendingRate = 2;

        /// <summary>
        /// Holds only the latest batch the server received. The server overwrites it with each
        /// batch, and non-owner clients read its replicated copy.
        /// </summary>
        public readonly SyncList<FN_ClientNetworkAnimatorParameter> _parameterChanges = new SyncList<FN_ClientNetworkAnimatorParameter>();
        /// <summary>
        /// The owner's pending batch, kept in call order. Repeated changes to one parameter are all
        /// kept and all sent. It is emptied after each send.
        /// </summary>
        List<FN_ClientNetworkAnimatorParameter> _candidateChanges = new List<FN_ClientNetworkAnimatorParameter>();

        /// <summary>
        /// Seconds of unscaled time since the last send. It advances only in frames that have
        /// pending changes, and Time.timeScale does not affect it.
        /// </summary>
        private float _internalUnscaledTimer = 0.0f;
        /// <summary>
        /// CanSendChanges overwrites this from _changeSendingRate before every comparison, so the
        /// starting value never decides anything.
        /// </summary>
        private float _maxDelaySendTime = 1.0f;


        public Animator TargetAnimator
        {
            get
            {
                return this._externalAnimator;
            }
        }

        public void SetEventNotifier(EventNotifier newNotifier) 
        {
            _externalEventNotifier = newNotifier;
        }

        /// <summary>
        /// Takes effect at the next send check, because the delay is recomputed there.
        /// </summary>
        public void SetSyncRate(int toRate) 
        {
            _changeSendingRate = toRate;
        }

        public void SetAnimator(Animator newAnimator) 
        {
            _externalAnimator = newAnimator;
        }


        /// <summary>
        /// Queue a parameter change to be sent to the server.
        /// </summary>
        /// <param name="parameterChange"></param>
        public void SetChange(FN_ClientNetworkAnimatorParameter parameterChange) 
        {
            // Unlike the typed setters, this queues without an ownership check.
            _candidateChanges.Add(parameterChange);
        }


        /// <summary>
        /// Set boolean value into boolean type actual value.
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="toValue"></param>
        public void SetBool(int hashId, bool toValue)
        {
            // Non-owners return here, so only the owning client queues typed changes.
            if (IsOwner == false)
            {
                return;
            }

            FN_ClientNetworkAnimatorParameter newBool = new FN_ClientNetworkAnimatorParameter
            {
                parameterHashKey = hashId,
                type = NetworkAnimatorParameterType.BoolType,
                parameterBoolValue = toValue,
            };

            SetChange(newBool);
        }

        /// <summary>
        /// Set int type value into integer actual value.
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="toValue"></param>
        public void SetInt(int hashId, int toValue)
        {
            if (IsOwner == false)
            {
                return;
            }

            FN_ClientNetworkAnimatorParameter newInt = new FN_ClientNetworkAnimatorParameter
            {
                parameterHashKey = hashId,
                type = NetworkAnimatorParameterType.IntType,
                parameterIntValue = toValue,
            };

            SetChange(newInt);
        }

        /// <summary>
        /// Set a float generic type value into float actual type value.
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="toValue"></param>
        public void SetFloat(int hashId, float toValue)
        {
            if (IsOwner == false)
            {
                return;
            }

            // The damp and delta fields keep their default values. Receivers still apply every
            // float through the damped SetFloat overload, using whatever those fields hold.
            FN_ClientNetworkAnimatorParameter newFloat = new FN_ClientNetworkAnimatorParameter
            {
                parameterHashKey = hashId,
                type = NetworkAnimatorParameterType.FloatType,
                parameterFloatValue = toValue,
            };

            SetChange(newFloat);
        }

        /// <summary>
        /// Set a float generic type value into float actual type value.
        /// </summary>
        /// <param name="hashId"></param>
        /// <param name="toValue"></param>
        public void SetFloat(int hashId, float toValue, float dampValue, float deltaTime)
        {
            if (IsOwner == false)
            {
                return;
            }

            FN_ClientNetworkAnimatorParameter newFloat = new FN_ClientNetworkAnimatorParameter
            {
                parameterHashKey = hashId,
                type = NetworkAnimatorParameterType.FloatType,
                parameterFloatValue = toValue,
                parameterDampValue = dampValue,
                parameterDeltaValue = deltaTime,
            };

            SetChange(newFloat);
        }

        /// <summary>
        /// Set a trigger type into an actual trigger type value
        /// </summary>
        /// <param name="hashId"></param>
        public void SetTrigger(int hashId)
        {
            if (IsOwner == false)
            {
                return;
            }

            // A trigger carries only its hash. Receivers set it again each time the synced list is
            // replayed while this entry is still in it.
            FN_ClientNetworkAnimatorParameter newTrigger = new FN_ClientNetworkAnimatorParameter
            {
                parameterHashKey = hashId,
                type = NetworkAnimatorParameterType.TriggerType,
            };

            SetChange(newTrigger);
        }

        public void SetString(int hashId, string toValue)
        {
            if (IsOwner == false)
            {
                return;
            }

            // Strings reach the server and the clients, but receivers only log them, because
            // Animator has no string parameters.
            FN_ClientNetworkAnimatorParameter newString = new FN_ClientNetworkAnimatorParameter
            {
                parameterHashKey = hashId,
                type = NetworkAnimatorParameterType.StringType,
                parameterStringValue = toValue,
            };

            SetChange(newString);
        }


        /// <summary>
        /// By the time local client spawned, assign an event to listen parameter change.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            // InitListeners returns early for the owner, so only non-owner clients subscribe.
            InitListeners(true);
        }

        /// <summary>
        /// By the time local client stop spawned, remove listeners
        /// </summary>
        public override void OnStopClient()
        {
            base.OnStopClient();

            InitListeners(false);
        }


        /// <summary>
        /// By the time local client updated. Obtain serialized parameter change and send to server
        /// </summary>
        private void LateUpdate()
        {
            // Checking for pending changes first means the send timer runs only while a batch is
            // waiting. The first change after an idle stretch therefore waits a full interval
            // before it is sent.
            if (HasCandidateChanges() == false)
            {
                return;
            }

            if (CanSendChanges() == false)
            {
                return;
            }

            SendLocalClientChangesToSever();
        }


        /// <summary>
        /// Reports whether the owner has queued at least one change. A null list counts as empty.
        /// </summary>
        private bool HasCandidateChanges()
        {
            if (_candidateChanges == null)
            {
                return false;
            }

            bool hasChanges = _candidateChanges.Count > 0;

            return hasChanges;
        }

        private bool CanSendChanges()
        {
            if (_disableAutoChangeSending == true)
            {
                return false;
            }

            // With rate 2 the delay is 1 / 2 = 0.5 s. At 60 frames per second, about 30 frames
            // with pending changes pass before the check succeeds.
            _internalUnscaledTimer += Time.unscaledDeltaTime;

            _maxDelaySendTime = (1.0f / _changeSendingRate);

            if (_internalUnscaledTimer < _maxDelaySendTime)
            {
                return false;
            }

            // Resetting to zero discards any overshoot past the delay, so real intervals are at
            // least 1 / rate, not exactly that.
            _internalUnscaledTimer = 0.0f;

            return true;
        }

        private void SendLocalClientChangesToSever()
        {
            // The whole pending list goes in a single RPC, and clearing it afterwards starts the
            // next batch.
            SendLocalChangesToServer_ServerRpc(_candidateChanges);

            _candidateChanges.Clear();
        }





        /// <summary>
        /// Listen the parameter change on non-owner clients
        /// </summary>
        /// <param name="isAdd"></param>
        private void InitListeners(bool isAdd) 
        {
            // The owner never subscribes, so it never replays the server's copy of its own
            // changes.
            if (base.IsOwner == true)
            {
                return;
            }

            // Removing the handler first means repeated calls leave at most one subscription, and
            // a call with isAdd false only unsubscribes.
            _parameterChanges.OnChange -= HandleParameterValueChange;

            if (isAdd == true)
            {
                _parameterChanges.OnChange += HandleParameterValueChange;
            }
        }

        /// <summary>
        /// On animator parameter change, do a stuff to sync with animator state
        /// </summary>
        /// <param name="op"></param>
        /// <param name="index"></param>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        /// <param name="asServer"></param>
        private void HandleParameterValueChange(SyncListOperation op, int index, FN_ClientNetworkAnimatorParameter oldItem, FN_ClientNetworkAnimatorParameter newItem, bool asServer)
        {
            if (asServer == true)
            {
                return;
            }
            // A replay happens only on the Complete operation, which FishNet raises after a set of
            // list operations has been applied. The server's Clear plus AddRange therefore causes
            // one replay instead of one per element.
            if (op != SyncListOperation.Complete)
            {
                return;
            }
            if (this._isDebugMode == true)
            {
                Debug.Log(string.Format("<color=blue>[FN_ClientNetworkAnimator]</color> <color=green> parameter list changed - {0}</color>", index));
            }

            ApplyServerChangesToLocalAnimator();
        }

        private void ApplyServerChangesToLocalAnimator()
        {
            // With no entries or no Animator nothing is applied. The list is not consumed, so the
            // next completed update replays it in full.
            if (_parameterChanges.Count == 0)
            {
                return;
            }

            if (this._externalAnimator == null)
            {
                return;
            }

            // Walks the batch in the order queued, so for a repeated parameter the latest value wins.
            for (int n = 0; n < _parameterChanges.Count; n++)
            {
                var p = this._parameterChanges[n];

                switch (p.type)
                {
                    case NetworkAnimatorParameterType.BoolType:
                        this._externalAnimator.SetBool(p.parameterHashKey, p.parameterBoolValue);
                        break;
                    case NetworkAnimatorParameterType.IntType:
                        this._externalAnimator.SetInteger(p.parameterHashKey, p.parameterIntValue);
                        break;
                    case NetworkAnimatorParameterType.FloatType:
                        // The damp and delta values are the ones the sender passed, not the
                        // receiver's own frame time.
                        this._externalAnimator.SetFloat(p.parameterHashKey, p.parameterFloatValue, p.parameterDampValue, p.parameterDeltaValue);
                        break;
                    case NetworkAnimatorParameterType.TriggerType:
                        this._externalAnimator.SetTrigger(p.parameterHashKey);
                        break;
                    case NetworkAnimatorParameterType.StringType:
                        if (this._isDebugMode == true)
                        {
                            Debug.Log(string.Format("<color=blue>[FN_ClientNetworkAnimator]</color> <color=green>found string type changes = {0} | {1}</color>", p.parameterHashKey, p.parameterStringValue));
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Send animator parameter changes from local owner to server
        /// </summary>
        /// <param name="newChanges"></param>
        [ServerRpc(RequireOwnership = true)]
        private void SendLocalChangesToServer_ServerRpc(List<FN_ClientNetworkAnimatorParameter> newChanges, NetworkConnection sender = null)
        {
            // RequireOwnership makes FishNet reject calls from connections that do not own this
            // object, and FishNet fills in sender itself.
            Server_UpdateParameterChanges(newChanges);
        }

        /// <summary>
        /// updating all animator parameter on the server
        /// </summary>
        /// <param name="newChanges"></param>
        [Server]
        private void Server_UpdateParameterChanges(List<FN_ClientNetworkAnimatorParameter> newChanges)
        {
            // Replacing instead of merging keeps only the newest batch. Parameters missing from it
            // are not resent, and a client that joins later receives just this batch.
            _parameterChanges.Clear();
            _parameterChanges.AddRange(newChanges);
        }
    }
}
