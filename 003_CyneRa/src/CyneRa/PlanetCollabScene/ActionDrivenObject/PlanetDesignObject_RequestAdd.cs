/*
 * Asks the server to add one new design to the current planet, then waits for the answer. Enter
 * starts the add particle and audio cue, then through DelayInitProcess sends
 * PlanetCollab_Request_AddOrUpdatePlanetDesign built from the design info and the current planet's
 * id. Replies arrive as SocialQueryEvent_OnQueryReplied and are matched on planetDesignUID. A
 * valid reply updates planetDesignId, sets DataKey_IsRequestAdd, broadcasts an RPC and completes
 * the state with true; any other reply completes it with false. Exit unsubscribes and disposes the
 * particle effect.
 */
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Custom.Editor;
using CyneRa.Common.DataModels;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using CyneRa.PlanetCollabScene.AudioSystem;
using CyneRa.PlanetCollabScene.PlanetParticleSystem;
using Obvious.Soap;
using CyneRa.Legacy;
using CyneRa.Common;
using Custom.PriorityEventService;

using SDebug = UnityEngine.Debug;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
	public class PlanetDesignObject_RequestAdd : PlanetDesignObject_Base
	{
		// ----------------------------------------------------------------
		// Public Constants and Fields
		// ----------------------------------------------------------------
		public const string StateName = nameof(PlanetDesignObject_RequestAdd);

		// ----------------------------------------------------------------
		// Private Constants and Fields
		// ----------------------------------------------------------------
		private string _particleRequestId;

		// ----------------------------------------------------------------
		// Inspector Values
		// ----------------------------------------------------------------
		[Header("Settings")]
		[SerializeField] private PlanetCollab_AudioEventEmitter _designRequestAddAudioEvent;
		/// <summary>
		/// A fresh id is made on each Enter; it is stored in the local blackboard and sent along
		/// with the audio event.
		/// </summary>
		private string _audioRequestID;

		// ----------------------------------------------------------------
		// Unity's Built-Ins and Custom Logics
		// ----------------------------------------------------------------
		public override string GetStateName => StateName;

		public override void Enter(object dataObj)
		{
			SDebug.Log("[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_RequestAdd</color>");
			base.Enter(dataObj);

			ParseExternalComponents();
			InitExternalComponents(true);

			PlayRequestDesignFX();
			TriggerAudioEvent();

			// The server request is deferred, and its reply is handled by the listener registered
			// just above.
			DelayInitProcess(RequestToAddDesignToPlanet);
		}

		public override void Exit(object dataObj)
		{
			base.Exit(dataObj);

			InitExternalComponents(false);
			DisposeRequestDesignFX();
		}

		public override void Dispose()
		{
			base.Dispose();

			// Unsubscribing must come before the notifier reference is set to null, because
			// InitExternalComponents dereferences it.
			InitExternalComponents(false);

			_externalEventNotifier = null;
			_externalDataBlackboard = null;

			_planetDesignInfo = null;
		}

		// ----------------------------------------------------------------
		// Main Methods 
		// ----------------------------------------------------------------
		private void InitExternalComponents(bool isAdd)
		{
			// Events.
			_externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

			if (isAdd)
			{
				// Register datachange.
				_externalEventNotifier.OnEventNotified += OnExternalEventNotified;
			}
		}

		private void OnExternalEventNotified(string eventName, object eventData)
		{
			if (string.IsNullOrEmpty(eventName))
			{
				return;
			}

			switch (eventName)
			{
				case "SocialQueryEvent_OnQueryReplied":
					HandleSocialQueryReply(eventData);
					break;

				default:
					break;
			}
		}

		// Local data.
		private void PlayRequestDesignFX()
		{
			// A new id is made on each Enter, and DisposeRequestDesignFX sends this same id on
			// Exit to dispose the effect.
			_particleRequestId = System.Guid.NewGuid().ToString();

			// Request to generate particles.
			_externalEventNotifier.NotifyEvent("RequestToSpawnParticle", new ParticleGenerateRequest
			{
				requestId = _particleRequestId,
				particleName = "ParticleName_AddDesign",
				position = new Vector3(transform.position.x, transform.position.y, transform.position.z),
                rotation = Quaternion.identity
			});
		}

		private void TriggerAudioEvent()
		{
			_audioRequestID = System.Guid.NewGuid().ToString();

			// Written to the blackboard even when no emitter is assigned.
			_localDataBlackBoard.TryAddData("PlanetCollab_AudioEvent_DesignSpawning", _audioRequestID);

			if (_designRequestAddAudioEvent != null)
			{
                _designRequestAddAudioEvent.FireEvent(new CustomEventData
				{
					GenericData = transform,
					CustomStringData = _audioRequestID
				});
			}
		}

		private void DisposeRequestDesignFX()
		{
			_externalEventNotifier.NotifyEvent("DisposeParticleEffect", new CustomEventData(_particleRequestId));
		}

		#region -- Adding Event Processes --
		/// <summary>
		/// When the current planet summary is missing, nothing is sent and no completion is raised
		/// from here.
		/// </summary>
		private void RequestToAddDesignToPlanet()
		{
			// External data.
			if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetSummaryInfo", out var dataObj))
			{
				SDebug.LogError($"[PlanetDesignObject_RequestAdd]: current planet summary info not found...");
				return;
			}

			var planetSummaryInfo = dataObj as PlanetSummaryInfo;

			_externalEventNotifier.NotifyEvent
			(
				"PlanetCollab_Request_AddOrUpdatePlanetDesign",
				(
                    _planetDesignInfo.planetDesignUID,
                    planetSummaryInfo.id,
                    -1,
                    _planetDesignInfo.designId,
                    _planetDesignInfo.Position,
                    _planetDesignInfo.rotation,
                    _planetDesignInfo.scale
				)
			);
		}

		private void HandleSocialQueryReply(object eventData)
		{
			// Only a (string, Dictionary) tuple whose first item equals this design's
			// planetDesignUID is treated as the reply to this request.
			if (eventData is not System.ValueTuple<string, Dictionary<string, object>> payloadData)
			{
				return;
			}

			if (_planetDesignInfo == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(_planetDesignInfo.planetDesignUID))
			{
				return;
			}

			if (payloadData.Item1 != _planetDesignInfo.planetDesignUID)
			{
				return;
			}

			HandleRequestServerConfirmAddReply(payloadData.Item1, payloadData.Item2);
		}

		private void HandleRequestServerConfirmAddReply(string requestId, Dictionary<string, object> replyDatas)
		{
			// Validity is judged by PlanetCollabSocialReplyHelper.IsRequestValid. A numeric
			// planet_design_id such as 42 is stored as the text 42.
			if (PlanetCollabSocialReplyHelper.IsRequestValid(replyDatas))
			{
				// Update outdated planet_design_id.
				if (replyDatas.TryGetValue("planet_design_id", out object planetId))
				{
					// A string id is stored as is; any other value is stored as JSON text.
					_planetDesignInfo.planetDesignId = planetId is string planetIdText
						? planetIdText
						: JsonConvert.SerializeObject(planetId);

					// Update planet design info locally for future client reference.
					_localDataBlackBoard.TryAddData(
                        "DataKey_PlanetDesignInfo",
                        _planetDesignInfo
                    );
                }

                // Setting DataKey_IsRequestAdd to true here sets the same key that
                // PlanetDesignObject_Load reads from its local blackboard into _isNewAddedDesign.
                // That flag turns on its loading particle and its minimum transition.
                var payload = new PlanetRPC_ContentPayload
				{
					targetMethod = "PlanetCollab_RPC_OnPlayerUpdateDesign",
				};
				
                // Update state vars.
				_localDataBlackBoard.TryAddData("DataKey_IsRequestAdd", true);

                // Notify the spawner.
                _externalEventNotifier.NotifyEvent(
                    "PlanetCollab_UserAction_SendCustomRPC", 
                    (payload.ToSerializedValue(), RPCTargetType.All_IncludeSender)
                );

                // The RPC for PlanetCollab_RPC_OnPlayerUpdateDesign goes to every client including
                // this one. Success is then reported externally with (requestId, true), and
                // afterwards to the local state machine.
                _externalEventNotifier.NotifyEvent(
                    "PlanetCollab_UserAction_OnServerAddDesignComplete",
                    (requestId, true)
                );

				// Notify the event carrier.
				_localEventNotifier.NotifyEvent("OnStateComplete", true);
				return;
			}
			
			// An invalid reply only reports failure; planetDesignId and the add flag are left
			// untouched.
			_externalEventNotifier.NotifyEvent(
                "PlanetCollab_UserAction_OnServerAddDesignComplete",
                (requestId, false)
            );
				
			_localEventNotifier.NotifyEvent("OnStateComplete", false);
		}
		#endregion
	}
}
