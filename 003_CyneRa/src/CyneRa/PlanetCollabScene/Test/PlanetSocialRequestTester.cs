/*
 * Editor test harness that lets each inspector context-menu command send one social or
 * planet-collab request through the serialized EventNotifier. Each command builds a new GUID
 * string and puts it first in a tuple payload. The rest of the payload comes from the inspector
 * fields, with some literal values. The picture requests first look up a design or the current
 * user picture URL through singletons and log instead of sending when that lookup returns null.
 * HandleReplies accepts one reply shape, a boxed (string, int, Texture2D) tuple: it logs the
 * texture's texel size and then destroys the texture.
 */
using System;
using CyneRa.Legacy;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.Test
{
	public class PlanetSocialRequestTester : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField]
		private EventNotifier _externalEventNotifier;

		[Header("Design Debug Settings")]
		[SerializeField]
		private int _planetDesignId;

		[SerializeField]
		private string _designId;

		[SerializeField]
		private Vector3 _designPosition;

		[SerializeField]
		private Quaternion _designRotation;

		[SerializeField]
		private Vector3 _designScale;

		[Header("Planet Debug Settings")]
		[SerializeField]
		private int _planetId = 2;

		[SerializeField]
		private string _planetCode = "45_Google_38332";

		[ContextMenu("Test_GetComments")]
		private void Test_GetComments()
		{
			string guid = Guid.NewGuid().ToString();
			// The payload is the GUID, the design id, a count of 10, an empty string and -1, in
			// that order.
			_externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetComments", (guid, _designId, 10, string.Empty, -1));
		}

		[ContextMenu("Test_AddComment")]
		private void Test_AddComment()
		{
			string guid = Guid.NewGuid().ToString();
			// The timestamp is the local time formatted by the current culture's default
			// DateTime.ToString, not a fixed or UTC format.
			_externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_AddComment", (guid, _designId, DateTime.Now.ToString(), "Nice One", 0, -1, "", (-1, 0)));
		}

		[ContextMenu("Test_GetCoverPicture")]
		private void Test_GetCoverPicture()
		{
			string guid = Guid.NewGuid().ToString();
			// The design is resolved here so the request carries the DesignInfo object itself; an
			// unknown _designId only logs and sends nothing.
			DesignInfo design = DesignManager.Instance.GetDesign(_designId);
			if (design == null)
			{
				Debug.Log("Design not found");
			}
			else
			{
				// This GameObject is passed along with the design, next to two literal flags.
				_externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetCoverPicture", (guid, design, base.gameObject, false, true));
			}
		}

		[ContextMenu("Test_GetUserPicture")]
		private void Test_GetUserPicture()
		{
			string guid = Guid.NewGuid().ToString();
			// A null URL stops the request; an empty string is still sent.
			string sUserPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
			if (sUserPictureUrl == null)
			{
				Debug.Log("Design not found");
			}
			else
			{
				_externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetUserPicture", (guid, sUserPictureUrl, base.gameObject, true, string.Empty));
			}
		}

		[ContextMenu("Test_GetPlanetSummaryInfo")]
		private void Test_GetPlanetSummaryInfo()
		{
			string guid = Guid.NewGuid().ToString();
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetSummaryInfo", (guid, _planetCode));
		}

		[ContextMenu("Test_GetPlanetDesigns")]
		private void Test_GetPlanetDesigns()
		{
			string guid = Guid.NewGuid().ToString();
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetDesigns", (guid, _planetCode));
		}

		[ContextMenu("Test_AddPlanetDesign")]
		private void Test_AddPlanetDesign()
		{
			string guid = Guid.NewGuid().ToString();
			// Uses the same event name as Test_UpdatePlanetDesign and differs from it only in
			// sending -1 where that method sends _planetDesignId.
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_AddOrUpdatePlanetDesign", (guid, _planetId, -1, _designId, _designPosition, _designRotation, _designScale));
		}

		[ContextMenu("Test_UpdatePlanetDesign")]
		private void Test_UpdatePlanetDesign()
		{
			string guid = Guid.NewGuid().ToString();
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_AddOrUpdatePlanetDesign", (guid, _planetId, _planetDesignId, _designId, _designPosition, _designRotation, _designScale));
		}

		[ContextMenu("Test_DeletePlanetDesign")]
		private void Test_DeletePlanetDesign()
		{
			string guid = Guid.NewGuid().ToString();
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_DeletePlanetDesign", (guid, _planetId, _planetDesignId, _designId));
		}

		[ContextMenu("Test_GetPlanetDesignReactions")]
		private void Test_GetPlanetDesignReactions()
		{
			string guid = Guid.NewGuid().ToString();
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetDesignReactions", (guid, _planetDesignId));
		}

		[ContextMenu("Test_UpdatePlanetDesignReactions")]
		private void Test_UpdatePlanetDesignReactions()
		{
			string guid = Guid.NewGuid().ToString();
			// The reactions go as a single comma-separated string literal, not as a collection.
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_UpdateDesignReactions", (guid, _planetDesignId, "0,1,4,5"));
		}

		[ContextMenu("Test_GetPlanetAllowDesign")]
		private void Test_GetPlanetAllowDesign()
		{
			string guid = Guid.NewGuid().ToString();
			_externalEventNotifier.NotifyEvent("PlanetCollab_Request_GetPlanetAllowDesign", (guid, _planetCode));
		}

		private void HandleReplies(object data)
		{
			if (data == null)
			{
				return;
			}
			(string, int, Texture2D)? reply = data as (string, int, Texture2D)?;
			if (reply.HasValue)
			{
				// When the texture is null, the ?. yields null and the log line shows an empty
				// size.
				Debug.Log($"textureSize: {reply.Value.Item3?.texelSize}");
				if (reply.Value.Item3 != null)
				{
					// The handler destroys the received texture after logging, so nothing else may
					// keep using that Texture2D after this reply.
					UnityEngine.Object.Destroy(reply.Value.Item3);
				}
			}
		}
	}
}
