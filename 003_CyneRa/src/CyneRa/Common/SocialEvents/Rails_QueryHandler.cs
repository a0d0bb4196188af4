/*
 * Sends the planet and planet-design web queries of the social features and republishes their
 * replies as events. Each public method builds a WWWForm, adds the user id, session token and
 * GetToken() value when _socialQueryHelper reports a login, appends an endpoint path to
 * RailsServiceUrl and passes the request id, its own name as the query label, the URL, the form
 * and this GameObject to RequestNewQuery. Replies come back through HandleReplies as an (id, data)
 * pair, which is forwarded to _externalEventNotifier under a single event name, so listeners tell
 * the queries apart by request id.
 */
using System.Collections.Generic;
using DataModel;
using Newtonsoft.Json.Linq;

using UnityEngine;

using Custom.PriorityEventService;

namespace CyneRa.Common.SocialEvents
{
	public class Rails_QueryHandler : MonoBehaviour
	{
		/// <summary>
		/// Enables a log line for each reply received.
		/// </summary>
		[Header("Components")]
		[SerializeField]
		private bool _isDebugMode;

		[SerializeField]
		private SocialQueryHelper _socialQueryHelper;
		/// <summary>
		/// Target of every reply event; when it is unassigned, replies are dropped without error.
		/// </summary>
		[SerializeField]
		private EventNotifier _externalEventNotifier;


		#region API Paths
		// The dashboard server is not called at the address the code names: the setting (LocalServer) points it at this machine.
		public static string RailsServiceUrl => CyneRa.Legacy.LocalServer.Redirect("https://dash.cynera.com");
		/// <summary>
		/// Paths appended to RailsServiceUrl; the update path serves both AddOrUpdatePlanetDesign
		/// and DeletePlanetDesign.
		/// </summary>
		private const string Rails_API_GetPlanetSummaryInfo = "/go/v1/planets/info";
		private const string Rails_API_GetPlanetDesigns = "/go/v1/planets/designs";
		private const string Rails_API_UpdatePlanetDesign = "/go/v1/planet_designs/update";
		private const string Rails_API_GetPlanetDesignReactions = "/go/v1/planet_design_reactions/for_user";
		private const string Rails_API_UpdatePlanetDesignReactions = "/go/v1/planet_design_reactions/update";
		private const string Rails_API_GetPlanetAllowDesign = "/go/v1/planets/allowed_designs";
		#endregion



		#region Social API's
		/// <summary>
		/// Users who are not logged in still send the query, with a form that carries no
		/// credentials; the planet code goes in the query string, not the form.
		/// </summary>
		public void GetPlanetSummaryInfo(string requestId, string planetCode)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}

			string queryUrl = RailsServiceUrl + Rails_API_GetPlanetSummaryInfo + "?code=" + planetCode;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(GetPlanetSummaryInfo), queryUrl, formData, gameObject);
		}

		public void GetPlanetDesigns(string requestId, string planetCode)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}

			string queryUrl = RailsServiceUrl + Rails_API_GetPlanetDesigns + "?code=" + planetCode;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(GetPlanetDesigns), queryUrl, formData, gameObject);
		}

		public void AddOrUpdatePlanetDesign(string requestId, int planetId, int planetDesignId, string designId, Vector3 position, Quaternion rotaion, Vector3 scale)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}
			
			// The request id is also sent below as planet_design_uid.
			SerializableVector3 serializedPosition = SerializableExtension.ToSerializeVec3(position);
			SerializableQuaternion serializedRotaion = (SerializableQuaternion)rotaion;
			SerializableVector3 serializedScale = SerializableExtension.ToSerializeVec3(scale);

			// The transform is one string, position_rotation_scale: the vectors use ToValueString
			// and the rotation its own string form.
			var transformValue = $"{serializedPosition.ToValueString()}_{serializedRotaion}_{serializedScale.ToValueString()}";

			formData.AddField("planet_id", planetId);
			// A planetDesignId of -1 is sent as an empty field rather than as "-1".
			formData.AddField("planet_design_id", planetDesignId == -1 ? string.Empty : planetDesignId.ToString());
			formData.AddField("planet_design_uid", requestId);
			formData.AddField("design_uid", designId);
			formData.AddField("transform", transformValue);

			string queryUrl = RailsServiceUrl + Rails_API_UpdatePlanetDesign;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(AddOrUpdatePlanetDesign), queryUrl, formData, gameObject);
		}

		/// <summary>
		/// Posts to the same update endpoint as AddOrUpdatePlanetDesign, with an empty transform
		/// and the numeric planet_design_id sent as is.
		/// </summary>
		public void DeletePlanetDesign(string requestId, int planetId, int planetDesignId, string designId)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}

			formData.AddField("planet_id", planetId);
			formData.AddField("planet_design_id", planetDesignId);
			formData.AddField("design_uid", designId);
			formData.AddField("transform", string.Empty);

			string queryUrl = RailsServiceUrl + Rails_API_UpdatePlanetDesign;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(DeletePlanetDesign), queryUrl, formData, gameObject);
		}

		public void GetPlanetDesignReactions(string requestId, int planet_design_id)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}

			formData.AddField("planet_design_id", planet_design_id);

			string queryUrl = RailsServiceUrl + Rails_API_GetPlanetDesignReactions;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(GetPlanetDesignReactions), queryUrl, formData, gameObject);
		}

		public void UpdatePlanetDesignReactions(string requestId, int planet_design_id, string reactionValues)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}

			formData.AddField("planet_design_id", planet_design_id);
			// reactionValues is passed through unchanged; its format is whatever the caller built.
			formData.AddField("reactions", reactionValues);

			string queryUrl = RailsServiceUrl + Rails_API_UpdatePlanetDesignReactions;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(UpdatePlanetDesignReactions), queryUrl, formData, gameObject);
		}

		public void GetPlanetAllowDesign(string requestId, string planetCode)
		{
			WWWForm formData = new WWWForm();

			if (_socialQueryHelper.IsLoggedIn)
			{
				formData.AddField("user_id", _socialQueryHelper.LocalUserID);
				formData.AddField("password", _socialQueryHelper.SessionToken);
				formData.AddField("token", _socialQueryHelper.GetToken());
			}

			string queryUrl = RailsServiceUrl + Rails_API_GetPlanetAllowDesign + "?code=" + planetCode;
			_socialQueryHelper.RequestNewQuery(requestId, nameof(GetPlanetAllowDesign), queryUrl, formData, gameObject);
		}
		#endregion


		/// <summary>
		/// Ignores replies that are not an (id, dictionary) pair, that carry no data or that have
		/// an empty id, so listeners only see non-empty results.
		/// </summary>
		public void HandleReplies(object requestDataObject)
		{
			(string, Dictionary<string, object>)? requestData = requestDataObject as (string, Dictionary<string, object>)?;
			if (requestData == null) return;
			if (!requestData.HasValue) return;
			if (requestData.Value.Item2 == null) return;
			if (requestData.Value.Item2.Count == 0) return;
			if (string.IsNullOrEmpty(requestData.Value.Item1)) return;

			string requestId = requestData.Value.Item1;
			Dictionary<string, object> returnData = requestData.Value.Item2;
			
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(Rails_QueryHandler)}</color>]: <color=green>request {requestId} received {returnData.Count} data</color>");

			// The event payload is the same (id, data) pair, so listeners match it against the id
			// they passed to one of the methods above.
			_externalEventNotifier?.NotifyEvent("SocialQueryEvent_OnQueryReplied", (requestId, returnData));
		}
	}
}
