/*
 * Fetches textures for three kinds of request (a design's cover picture, a user picture and a mesh
 * texture) and delivers each one to the GameObject that asked for it. A public entry method checks
 * its arguments, starts a coroutine and registers the request id in _textureRequests with status
 * None. The coroutine waits a frame, marks the request Requesting, asks _socialQueryHelper for the
 * texture with this GameObject, then polls every frame until HandleReplies has stored a texture
 * and a status. It then removes the entry and sends the caller a HandleReplies message carrying
 * the id, the status as an int and the texture; user pictures are also cached on disk.
 */
using System.IO;
using System;
using System.Collections.Generic;
using DataModel;
using CyneRa.Legacy;
using MEC;

using UnityEngine;

namespace CyneRa.Common.SocialEvents
{
	public class PHP_TextureQueryHandler : MonoBehaviour
	{
		/// <summary>
		/// When set, each coroutine logs a colored line when it is created and again after its
		/// first frame wait.
		/// </summary>
		[Header("Components")]
		[SerializeField]
		private bool _isDebugMode;

		/// <summary>
		/// Performs the legacy texture queries and, for user pictures, supplies DesignPath, the
		/// folder of the on-disk picture cache.
		/// </summary>
		[SerializeField]
		private SocialQueryHelper _socialQueryHelper;

		/// <summary>
		/// Seconds by which a cached user picture may predate the minCacheDate given to
		/// GetUserPicture before it is downloaded again; compared against TimeSpan.TotalSeconds.
		/// </summary>
		[Header("Settings")]
		[SerializeField]
		private float _userPictureExpireTime = 3600f;

		/// <summary>
		/// Retry counts handed to RequestLegacyTextureQuery, one per request kind; the user picture
		/// limit has no initializer, so it is 0 unless set in the Inspector.
		/// </summary>
		[SerializeField]
		private int _coverPictureRetryLimit = 2;
		[SerializeField]
		private int _userPictureRetryLimit;
		[SerializeField]
		private int _loadMeshTextureRetryLimit = 2;

		/// <summary>
		/// Per request id: the status the waiting coroutine polls, the coroutine handle, and the
		/// texture HandleReplies received. An id is present from registration until its coroutine
		/// takes the result, which is what makes a second request with the same id a no-op.
		/// </summary>
		private Dictionary<string, (RequestStatus, CoroutineHandle, Texture2D)> _textureRequests = new Dictionary<string, (RequestStatus, CoroutineHandle, Texture2D)>();
		/// <summary>
		/// Comment picture URL mapped to the Time.time until which other comment requests for that
		/// URL wait.
		/// </summary>
		private Dictionary<string, float> _fetchingPictureUrls = new Dictionary<string, float>();

		/// <summary>
		/// Requests are dropped silently when the id is empty, the caller is missing or inactive,
		/// or the id is already in flight. isThumbnail picks thumbnailUrl over snapshotUrl, and
		/// cachedToDisk saves the design's images after a success.
		/// </summary>
		public void GetCoverPicture(string requestId, DesignInfo targetDesignInfo, GameObject requestCaller, bool isThumbnail, bool cachedToDisk)
		{
			if (string.IsNullOrEmpty(requestId)) return;
			if (targetDesignInfo == null) return;
			if (requestCaller == null) return;
			if (!requestCaller.activeInHierarchy) return;
			if (_textureRequests.ContainsKey(requestId)) return;

			// The entry is added after the coroutine starts; the coroutine's first frame wait
			// makes sure it exists before UpdateRequestStatus looks for it, since that method
			// ignores unknown ids.
			CoroutineHandle iEum = Timing.RunCoroutine(GetCoverPictureIEum(requestId, targetDesignInfo, requestCaller, isThumbnail, cachedToDisk));
			_textureRequests.Add(requestId, (RequestStatus.None, iEum, null));
		}

		/// <summary>
		/// Same checks as GetCoverPicture. isComment turns on the per-URL throttle; minCacheDate,
		/// when parseable, is treated as UTC and bounds how old a cached file may be.
		/// </summary>
		public void GetUserPicture(string requestId, string sPictureUrl, GameObject requestCaller, bool isComment = false, string minCacheDate = null)
		{
			if (string.IsNullOrEmpty(requestId)) return;
			if (string.IsNullOrEmpty(sPictureUrl)) return;
			if (requestCaller == null) return;
			if (!requestCaller.activeInHierarchy) return;
			if (_textureRequests.ContainsKey(requestId)) return;

			CoroutineHandle iEum = Timing.RunCoroutine(GetUserPictureIEum(requestId, sPictureUrl, requestCaller, isComment, minCacheDate));
			_textureRequests.Add(requestId, (RequestStatus.None, iEum, null));
		}

		/// <summary>
		/// Same checks as the other entry points; sLocation is the texture's URL, and both it and
		/// sMeshUID are echoed back in the reply so the caller can tell which mesh the texture
		/// belongs to.
		/// </summary>
		public void LoadMeshTextureWWW(string requestId, string sLocation, string sMeshUID, GameObject requestCaller)
		{
			if (string.IsNullOrEmpty(requestId)) return;
			if (string.IsNullOrEmpty(sLocation)) return;
			if (requestCaller == null) return;
			if (!requestCaller.activeInHierarchy) return;
			if (_textureRequests.ContainsKey(requestId)) return;

			CoroutineHandle iEum = Timing.RunCoroutine(LoadMeshTextureWWWIEum(requestId, sLocation, requestCaller, sMeshUID));
			_textureRequests.Add(requestId, (RequestStatus.None, iEum, null));
		}

		/// <summary>
		/// Rewrites the whole tuple because a value tuple read from a dictionary is a copy;
		/// assigning Item1 alone would not change the stored entry.
		/// </summary>
		private void UpdateRequestStatus(string requestId, RequestStatus toStatus)
		{
			if (_textureRequests == null) return;
			if (_textureRequests.Count == 0) return;
			if (!_textureRequests.ContainsKey(requestId)) return;

			(RequestStatus, CoroutineHandle, Texture2D) frame = _textureRequests[requestId];
			frame.Item1 = toStatus;
			_textureRequests[requestId] = frame;
		}

		/// <summary>
		/// Receives the (id, texture) reply for a query started by this component. A null texture
		/// marks the request Fail and any other texture marks it Success, which ends the polling
		/// loop of the coroutine waiting on that id.
		/// </summary>
		public void HandleReplies(object requestDataObject)
		{
			(string, Texture2D)? requestData = requestDataObject as (string, Texture2D)?;
			if (requestData == null) return;
			if (!requestData.HasValue) return;

			string requestId = requestData.Value.Item1;
			Texture2D requestResult = requestData.Value.Item2;

			if (!_textureRequests.ContainsKey(requestId))
			{
				// No coroutine is waiting for this id any more, so nothing else holds the texture;
				// destroying it frees its memory.
				if (requestResult != null)
				{
                    Destroy(requestResult);
				}
				return;
			}

			(RequestStatus, CoroutineHandle, Texture2D) frame = _textureRequests[requestId];
			frame.Item1 = requestResult == null ? RequestStatus.Fail : RequestStatus.Success;
			frame.Item3 = requestResult;
			_textureRequests[requestId] = frame;
		}

		private IEnumerator<float> GetCoverPictureIEum(string requestId, DesignInfo targetDesignInfo, GameObject requestCaller, bool isThumbnail, bool cachedToDisk)
		{
			// Wait 1 frame
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(PHP_TextureQueryHandler)}</color>]: <color=orange>cover picture request {requestId} initialized.</color>");
			yield return Timing.WaitForOneFrame;
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(PHP_TextureQueryHandler)}</color>]: <color=green>cover picture request {requestId} started.</color>");

			string sURL = isThumbnail ? targetDesignInfo.thumbnailUrl : targetDesignInfo.snapshotUrl;
			
			bool usingPVR = false;
			string cachedPicPath = String.Empty;


			// With no URL to fetch, the caller is told Fail at once, with Unity's shared black
			// texture in place of a result.
			if (String.IsNullOrEmpty(sURL))
			{
				if (requestCaller != null && requestCaller.activeInHierarchy)
					requestCaller.SendMessage("HandleReplies", (requestId, (int)RequestStatus.Fail, Texture2D.blackTexture));

				yield break;
			}

			// jpg loading
			if (!usingPVR)
			{
				UpdateRequestStatus(requestId, RequestStatus.Requesting);
				_socialQueryHelper.RequestLegacyTextureQuery(requestId, sURL, gameObject, _coverPictureRetryLimit, cachedPicPath);

				// Polls once per frame; the loop ends when HandleReplies has moved the status off
				// Requesting.
				while (_textureRequests.ContainsKey(requestId))
				{
					yield return Timing.WaitForOneFrame;

					if (_textureRequests[requestId].Item1 != RequestStatus.Requesting)
						break;
				}
			}

			// Taking the entry out frees the id, so the same id can be requested again once this
			// coroutine has replied.
			var result = _textureRequests[requestId];
			_textureRequests.Remove(requestId);

			if (result.Item1 == RequestStatus.Success)
			{
				if (isThumbnail)
				{
					// The previous thumbnail is destroyed before it is replaced so its texture
					// memory is not leaked; the full snapshot below is handled the same way.
					if (targetDesignInfo.snapshotThumbnail != null)
					{
						Destroy(targetDesignInfo.snapshotThumbnail);

					}

					Texture2D text = result.Item3;
					targetDesignInfo.snapshotThumbnail = text;
					// The name records format, source URL and pixel size, for example "jpg thumb -
					// www " followed by the URL and " size: 256x256".
					targetDesignInfo.snapshotThumbnail.name = ((usingPVR) ? "pvr" : "jpg") + " thumb - www " + targetDesignInfo.thumbnailUrl + " size: " + text.width + "x" + text.height;
				}
				else
				{
					if (targetDesignInfo.snapshotTexture != null)
					{
						Destroy(targetDesignInfo.snapshotTexture);
					}

					Texture2D text = result.Item3;
					targetDesignInfo.snapshotTexture = text;
					targetDesignInfo.snapshotTexture.name = ((usingPVR) ? "pvr" : "jpg") + " full - www " + targetDesignInfo.snapshotUrl + " size: " + text.width + "x" + text.height;
				}

				// Images are written through SaveImages only after a successful fetch.
				if (cachedToDisk)
					targetDesignInfo.SaveImages("");
			}


			// Check if request caller was destroyed or deactivated
			if (requestCaller != null && requestCaller.activeInHierarchy)
				requestCaller.SendMessage("HandleReplies", (requestId, (int)result.Item1, result.Item3));
			else
			{
				// When no caller is left to take the result, low-memory devices drop the design's
				// textures at once.
				if (SocialQueryHelper.IsLowMemoryDevice())
					targetDesignInfo.DestroyTextures(false);
			}
		}
		
		private IEnumerator<float> GetUserPictureIEum(string requestId, string sPictureUrl, GameObject requestCaller, bool isComment = false, string minCacheDate = null)
		{
			// Wait 1 frame
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(PHP_TextureQueryHandler)}</color>]: <color=orange>user picture request {requestId} initialized.</color>");
			yield return Timing.WaitForOneFrame;
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(PHP_TextureQueryHandler)}</color>]: <color=green>user picture request {requestId} started.</color>");

			if (isComment)
			{
				// While a comment picture URL is being fetched (for up to 5 seconds), another request
				// for it waits, then takes the picture from the cache. Example: a fetch at Time.time
				// 10 holds the same URL's requests until it ends, or until 15.
				while (_fetchingPictureUrls.ContainsKey(sPictureUrl) && _fetchingPictureUrls[sPictureUrl] > Time.time) // This avoids too frequent comment pic downloads
				{
					yield return Timing.WaitForOneFrame;
				}
			}

			// Avoid query errors of other invalid user picture paths
			if (sPictureUrl.Length < 40)
			{
				yield break;
			}

			// Claims the URL for five seconds so later comment requests for it wait in the loop
			// above; the claim is removed when this coroutine finishes.
			if (isComment)
			{
				if (!_fetchingPictureUrls.ContainsKey(sPictureUrl))
				{
					_fetchingPictureUrls.Add(sPictureUrl, Time.time + 5);
				}
				else
				{
					_fetchingPictureUrls[sPictureUrl] = Time.time + 5;
				}
			}

			Texture2D resultTex = null;
			bool cached = false;
			// Wait 1 frame
			while (String.IsNullOrEmpty(_socialQueryHelper.DesignPath))
			{
				yield return Timing.WaitForOneFrame;
			}
			// By this point DesignPath is set; the cache file name is the picture's UID plus .png,
			// with .jpg tried when no .png exists.
			string uid = SocialQueryHelper.GetUIDFromURL(sPictureUrl);

			string tempCachePicPath = _socialQueryHelper.DesignPath + uid + ".png";

			var fileInfo = (uid != null) ? new FileInfo(tempCachePicPath) : null;
			if ((fileInfo != null) && (!fileInfo.Exists))
			{
				fileInfo = new FileInfo(tempCachePicPath.Replace(".png", ".jpg"));
			}

			if ((fileInfo != null) && (fileInfo.Exists))
			{
				//fresh or not?
				cached = true;

				// Without a minCacheDate any cached file is used. With one, it is read as UTC and
				// compared to the file's local write time: minCacheDate 12:00 UTC and a file last
				// written at 10:30 UTC give 5400 s, more than the default 3600, so the picture is
				// fetched again. An unparseable date falls back to now.
				if (minCacheDate != null && minCacheDate != String.Empty)
				{
					DateTime newestDate;
					if (DateTime.TryParse(minCacheDate, out newestDate))
					{
                        newestDate = DateTime.SpecifyKind(newestDate, DateTimeKind.Utc);
                        newestDate = newestDate.ToLocalTime();
                    }
					else
					{
						newestDate = DateTime.Now;
					}

					var timeSpan = newestDate - fileInfo.LastWriteTime;

					if (timeSpan.TotalSeconds > _userPictureExpireTime)
					{
						cached = false;
					}
				}

				if (cached)
				{
					// Reads the whole file; LoadImage then replaces the 4x4 placeholder with the
					// decoded image at its own size.
					var fileStream = fileInfo.OpenRead();
					byte[] picBytes = new byte[fileInfo.Length];
					fileStream.Read(picBytes, 0, (int)fileInfo.Length);
					fileStream.Close();

					resultTex = new Texture2D(4, 4);
					resultTex.LoadImage(picBytes);
				}
			}

			if (!cached)
			{
				UpdateRequestStatus(requestId, RequestStatus.Requesting);
				_socialQueryHelper.RequestLegacyTextureQuery(requestId, sPictureUrl, gameObject, _userPictureRetryLimit, string.Empty);

				while (_textureRequests.ContainsKey(requestId))
				{
					yield return Timing.WaitForOneFrame;

					if (_textureRequests[requestId].Item1 != RequestStatus.Requesting)
						break;
				}

				// A failed query leaves this null, which becomes the Fail status in the reply.
				resultTex = _textureRequests[requestId].Item3;

				if (resultTex != null)
				{
					// OpenWrite does not truncate, so SetLength(0) clears any longer old file
					// before the PNG bytes are written; downloads are cached as PNG under the .png
					// name.
					var fileStream = new FileInfo(tempCachePicPath).OpenWrite();

					byte[] picBytes = resultTex.EncodeToPNG();
					fileStream.SetLength(0);
					fileStream.Flush();
					fileStream.Write(picBytes, 0, picBytes.Length);
					fileStream.Close();
				}
			}

			if (resultTex != null)
				resultTex.name = "GetUserPicture (www) " + sPictureUrl + " size: " + resultTex.width + "x" + resultTex.height;

			// The entry is removed only after the texture has been read out of it above.
			_textureRequests.Remove(requestId);

			if (isComment)
			{
				_fetchingPictureUrls.Remove(sPictureUrl);
			}

			// Check if request caller was destroyed or deactivated
			if (requestCaller != null && requestCaller.activeInHierarchy)
				requestCaller.SendMessage("HandleReplies", (requestId, resultTex == null ? (int)RequestStatus.Fail : (int)RequestStatus.Success, resultTex));
			else
			{
				// With no active caller, low-memory devices destroy the texture right away.
				if (SocialQueryHelper.IsLowMemoryDevice())
					Destroy(resultTex);
			}
		}

		/// <summary>
		/// Same request-and-poll cycle as the other coroutines, without any disk cache; the reply
		/// is a five-element tuple that adds sLocation and sMeshUID.
		/// </summary>
		private IEnumerator<float> LoadMeshTextureWWWIEum(string requestId, string sLocation, GameObject requestCaller, string sMeshUID)
		{
			// Wait 1 frame
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(PHP_TextureQueryHandler)}</color>]: <color=orange>LoadMeshTextureWWW{requestId} initialized.</color>");
			yield return Timing.WaitForOneFrame;
			if (_isDebugMode) Debug.Log($"[<color=blue>{nameof(PHP_TextureQueryHandler)}</color>]: <color=green>LoadMeshTextureWWW {requestId} started.</color>");

			UpdateRequestStatus(requestId, RequestStatus.Requesting);
			_socialQueryHelper.RequestLegacyTextureQuery(requestId, sLocation, gameObject, _loadMeshTextureRetryLimit, cachePath: string.Empty);

			while (_textureRequests.ContainsKey(requestId))
			{
				yield return Timing.WaitForOneFrame;

				if (_textureRequests[requestId].Item1 != RequestStatus.Requesting)
					break;
			}

			var result = _textureRequests[requestId];
			_textureRequests.Remove(requestId);

			// Check if request caller was destroyed or deactivated
			if (requestCaller != null && requestCaller.activeInHierarchy)
				requestCaller.SendMessage("HandleReplies", (requestId, result.Item3 == null ? (int)RequestStatus.Fail : (int)RequestStatus.Success, result.Item3, sLocation, sMeshUID));
			else
			{
				if (SocialQueryHelper.IsLowMemoryDevice())
					Destroy(result.Item3);
			}
		}

		/// <summary>
		/// None from registration until the coroutine starts the query, Requesting while waiting,
		/// then Success or Fail as set by HandleReplies; callers receive it cast to int.
		/// </summary>
		private enum RequestStatus
		{
			None,
			Requesting,
			Success,
			Fail,
		}
	}
}
