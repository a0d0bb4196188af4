/*
 * Holds one comment's author, text, picture and time. A reply tuple of id, item type and texture
 * either replaces the picture and raises "UpdateCommentPackage" on the external notifier, or logs
 * an error.
 */
using System;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class CommentPackage : MonoBehaviour
	{
		public string username;

		public string text;

		public Texture2D picture;

		public DateTime datetime;

		public EventNotifier externalEventNotifier;

		private void HandleReplies(object data)
		{
			if (data == null)
			{
				return;
			}
			(string designId, int itemType, Texture2D profilePicture)? reply = data as (string, int, Texture2D)?;
			if (!reply.HasValue)
			{
				return;
			}
			// Reads the texture before the failure check; a null texture logs an empty size.
			Debug.Log($"textureSize: {reply.Value.profilePicture?.texelSize}");
			// Item type 3 counts as a failed texture fetch, so the picture keeps its old value and
			// no update event goes out.
			if (reply.Value.itemType == 3)
			{
				Debug.LogError("[FeedbackView]: View Object get texture from server failed...");
			}
			else
			{
				picture = reply.Value.profilePicture;
				externalEventNotifier.NotifyEvent("UpdateCommentPackage", null);
			}
		}
	}
}
