using ECM2;
using CyneRa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CyneRa.Helper;
using CyneRa.PrintCheck;
using Newtonsoft.Json;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;
using DataModel;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
	public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
	{
		public delegate void AudioReceived(string shortCode);
		
		public List<ConvertableDataModelMesh> meshesToConvert = new List<ConvertableDataModelMesh>();
		List<string> meshGroupsReadyToProcess = new List<string>();
		public Dictionary<string, GameObject> receiversByGroupId = new Dictionary<string, GameObject>();

		/// <summary>
		/// Mesh ids waiting to be made public; MakeShapeElementsPublic adds to it and sends the
		/// whole list, and SyncLocalToServerMesh removes deleted meshes from it.
		/// </summary>
		public List<string> meshesToShare = new List<string>();

		[HideInInspector] public List<string> textureInDrawerIDs = new List<string>();
		[HideInInspector] public List<string> videoInDrawerIDs = new List<string>();

		[HideInInspector] public List<string> meshInDrawerIDs = new List<string>();
		public Dictionary<string, List<string>> meshInCategoriesIds = new Dictionary<string, List<string>>();
		public Dictionary<string, List<string>> meshInVoxelCategoriesIds = new Dictionary<string, List<string>>();
		public Dictionary<string, List<string>> meshInHeroCategoriesIds = new Dictionary<string, List<string>>();
		[HideInInspector] public List<string> meshInVoxelDrawerIDs = new List<string>();
		[HideInInspector] public List<string> meshInHeroDrawerIDs = new List<string>();
		[HideInInspector] public List<string> groupInDrawerIDs = new List<string>();
		[HideInInspector] public List<string> groupTemplateIDs = new List<string>();
		[HideInInspector] public List<string> swatchTextureIDs = new List<string>();
		[HideInInspector] public List<string> swatchVideoIDs = new List<string>();
		[HideInInspector] public List<string> designsViewed = new List<string>();

		List<DesignInfo> _ownedDesigns = new List<DesignInfo>();
		/// <summary>
		/// Id of the design the autosave counter belongs to; when SaveChanges autosaves a different
		/// design, the counter resets to zero.
		/// </summary>
		string _lastSavedDesignId = "";

		public float timeoutLengthForLogin = 20f;

		private List<string> _basicShapeIds = new List<string>
		{
			"e4e8c0cc-c968-4de8-a9f2-12d50faaa365",
			"dceb7fdd-c735-4e9e-aaf9-676a7bb8700d",
			"d3efc4ab-6eba-4592-9fbe-4e89b629ebea",
			"c4527e3e-4e0e-4d6c-9ac8-a98b6aca00e4",
			"b9328dac-1a06-43ad-8511-f13d8e106d3e",
			"b62bcad7-6f4b-4a87-a035-620fb84134bf",
			"8e181106-ed89-4ce2-871b-1768b4884333",
			"8c295ab6-8b2f-47a6-8f83-24031e3e0f20",
			"6748fcf4-42dd-4a7f-a0a5-fc5845737bf9",
			"5de38787-4182-4ba8-b4ed-a1a999a79267",
			"5177ee06-b374-478b-a2f8-28af8d6abec1",
			"5155f153-e670-4e70-b686-caddb61575ca",
			"509aaac8-6e18-4d5b-ad18-2b85fd5c0ec9",
			"4d508e4b-c50b-45a4-a899-962139a02660",
			"42e4aa55-7b42-4dee-bb40-303ac488940a",
			"2e6b66d6-085b-4d7d-8cf0-8bd2f4ff9792",
			"2840b402-1151-49b3-beba-6b6bd89d5e5d",
			"06c8f5a8-60f0-4c58-aa0d-c5023b9adaf1",
			"044977b5-2b4d-4c1a-8ac2-0e178f64607f",
			"d4c321d1-af69-4a9a-a105-a6e0c097b409",
			"0909914d-c815-43c5-bfae-328b2e2eeb34"
		};

		private List<string> _classicShapeIds = new List<string>
		{
			"968cc7db-295f-432c-bfa4-2ec75f133c1c",
			"b047a87c-7e68-4de6-883c-e8ead334d107",
			"b9250957-9088-43ef-a9a1-d9e9cb207c32",
			"09a3d842-dcb7-4bdc-ad71-48b8c0dd041d",
			"417ed24c-f2ba-4e2a-a3c1-00827860521b",
			"a84c10ab-bad1-4fbd-93cd-7882f5e40d39",
			"14d72de5-4b9d-4af7-8b60-5482ca9f0c41",
			"1771bc7d-a547-4d06-b378-36514627aa92",
			"d7bbc7d0-91c8-484c-9700-fa9b59d8d1cc",
			"049080bc-0ddc-4e64-9d66-1f438974792a",
			"4b4a278e-927b-4e9d-ae41-fcf51c7e92e9",
			"30c0f0e2-035d-4ea4-82e8-0c1126cfb08a"
		};

		/// <summary>
		/// Sorts mesh ids in descending order: by drawerID, or by useCount when both drawerIDs are
		/// 0. For drawerIDs 3 and 5, the mesh with 5 comes first. If only one drawerID is 0,
		/// drawerID still decides, so the mesh with a nonzero drawerID sorts ahead.
		/// </summary>
		public class ComparerMeshOrder : IComparer<string>
		{
			public int Compare(string a, string b)
			{
				DataModelMesh mesh1 = MeshManager.Instance.GetMeshData(a);
				DataModelMesh mesh2 = MeshManager.Instance.GetMeshData(b);

				// An id with no mesh data compares equal to anything, so its place in the sorted
				// result is not defined.
				if (mesh1 == null || mesh2 == null)
				{
					return 0;
				}
				if (mesh1.drawerID == 0 && mesh2.drawerID == 0)
				{
					// Equal useCounts compare as equal; sort results among equal counts are not stable.
					return mesh2.useCount.CompareTo(mesh1.useCount); 
				}
				else
				{
					return mesh2.drawerID.CompareTo(mesh1.drawerID); 
				}
			}
		}
		
		/// <summary>
		/// A result of 0 means the server did not remove the design from the print queue, so the
		/// local flag is set again and any open views are refreshed to show this.
		/// </summary>
		public void RemoveDesignFromPrintQueueReply(Dictionary<string, object> aData)
		{
			if ((int) aData["result"] == 0)
			{
				string designUid = (string) aData["designUID"];
				Debug.LogWarning("Failed to remove design " + designUid + " from print queue. Adding it back");
				DesignInfo design = DesignManager.Instance.GetDesign(designUid);
				if (design == null)
				{
					// The design may not be among the managed designs, so the cached copy is tried
					// with DateTime.MinValue as the date argument.
					design = MakerAssets.Instance.GetCachedDesign(designUid, DateTime.MinValue);
				}
				if (design != null)
				{
					design.isInPrintQueue = true;
					design.SaveMetadata(true);
				}

				BrowserItemClick browser = DesignManager.Instance.GetBrowserItemByDesignUid(designUid);
				if (browser != null)
				{
					browser.RefreshDesignInfo(false);
				}

				// Refresh the selected-item panel only while it is visible and showing this same
				// design.
				if (DesignManager.Instance.selectedGalleryItemRoot.activeInHierarchy && DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.globalUID == designUid)
				{
					SelectedGalleryItem.Instance.UpdateInfo(false);
				}
			}
		}
		
		public void CompleteOnboardingTasksReply(Dictionary<string, object> aData)
		{
			if ((int) aData["result"] != 0)
			{
				if (aData.ContainsKey("todo_tasks"))
				{
					Dictionary<string, object>[] tasks = (Dictionary<string, object>[]) aData["todo_tasks"];
					TODOList.Instance.AddTasks(tasks);
				}
			}
		}

		/// <summary>
		/// On a nonzero result, the matching local task is marked synced and saved, so
		/// SyncLocalToServerUserTasks won't send it again. The task id arrives as a string and is
		/// parsed to an int.
		/// </summary>
		public void SyncUserTODOTaskReply(Dictionary<string, object> aData)
		{
			if((int)aData["result"] != 0)
			{
				int taskId = int.Parse((string)aData["taskId"]);
				DataModelUserTODOTask userTask = MakerAssets.Instance.GetUserTODOTaskForTaskId(taskId);
				if(userTask != null)
				{
					userTask.isSynced = true;
					userTask.Save();
					TODOList.Instance.ui.RefillTasks();
				}
			}
		}

		/// <summary>
		/// Saves a design locally and, unless this is a local-only autosave, uploads it. Returns
		/// early with no save for a null design, for a temporary hero being edited (unless
		/// savingNewHero), and while the design was loaded to play a game.
		/// </summary>
		public void SaveChanges(
			DesignInfo canvasInfo,
			bool bIsAutoSave = false,
			float fSnapshotTime = 0f,
			bool savingNewHero = false,
			bool localOnly = false)
		{
			if (canvasInfo == null)
			{
				Debug.LogError("DesignInfo null in SaveChanges");
				return;
			}
			if (!savingNewHero && canvasInfo.designType == EnuDesignType.Hero &&
			    LoginManager.Instance.EditingTempHero)
			{
				return;
			}

			if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.playGame)
			{
				return;
			}

			// A design with a uid that is not in ownedDesigns yet is registered as owned before it
			// is saved.
			if (!string.IsNullOrEmpty(canvasInfo.globalUID) &&
			    !DesignManager.Instance.ownedDesigns.ContainsKey(canvasInfo.globalUID))
			{
				DesignManager.Instance.AddNewOwnedDesign(canvasInfo);
			}

			// Marked unsynced before any upload, so a design that stays local (offline, or a
			// local-only autosave) is picked up later by SyncLocalToServerDesign.
			canvasInfo.isSynced = false;
			
			DateTime modificationDate = canvasInfo.modificationDate;
			// editingTime is the number of seconds since the last modification, with the date
			// floored at 2010-01-01. A default DateTime.MinValue would otherwise give a huge
			// value; with the floor it counts from 2010-01-01 instead.
			DateTime earliestDate = DateTime.Parse("2010-01-01");
			if (modificationDate < earliestDate)
			{
				modificationDate = earliestDate;
			}

			int editingTime = (int)(DateTime.Now - modificationDate).TotalSeconds;
			// Local-only autosaves do not count as edits; every other save increments editCount.
			if (!(bIsAutoSave && localOnly))
			{
				canvasInfo.editCount++;
			}

			if (canvasInfo.designType == EnuDesignType.Voxel)
			{
				World.Instance.modifyTerrain.PrepareForSave();
			}

			// Autosaves, and designs whose data is not loaded, save only metadata; a full save
			// happens only for a manual save of loaded data.
			if (bIsAutoSave || !canvasInfo.isDataLoaded)
			{
				canvasInfo.SaveMetadata(true);
			}
			else
			{
				canvasInfo.Save();
			}

			if (ChallengeManager.Instance.activeChallenge != null)
			{
				if (!(bIsAutoSave && localOnly))
				{
					// A non-gallery challenge gets its status written when this design is not the
					// challenge's design, or when the status is null, "complete" or "fail".
					// Gallery challenges use the tag branch below.
					if (ChallengeManager.Instance.activeChallenge.challengeType != Challenge.ChallengeType.gallery &&
					    (ChallengeManager.Instance.activeChallenge.UserDesignUID != canvasInfo.globalUID ||
					     ChallengeManager.Instance.activeChallenge.Status == null ||
					     ChallengeManager.Instance.activeChallenge.Status.Equals("complete") ||
					     ChallengeManager.Instance.activeChallenge.Status.Equals("fail")))
					{
						string tempStatus = ChallengeManager.Instance.activeChallenge.Status;
						if (string.IsNullOrEmpty(tempStatus))
						{
							tempStatus = "started";
						}
						// Curriculum challenges restart on a new save: a status of "complete",
						// "pass" or "fail" becomes "started". For example, "pass" is sent as
						// "started".
						if (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.curriculum)
						{
							if (tempStatus.Equals("complete") || tempStatus.Equals("pass") || tempStatus.Equals("fail"))
							{
								tempStatus = "started";
							}
						}

						// The user challenge is always updated locally; the server update below
						// only happens when connected.
						MakerAssets.Instance.UpdateUserChallenge(ChallengeManager.Instance.activeChallenge,
							SocialManager.Instance.m_nUserID, canvasInfo.globalUID, tempStatus);
						if (SocialManager.Instance.m_bIsConnectedToInternet)
						{
							SocialManager.Instance.UpdateUserChallenge(canvasInfo.globalUID, tempStatus, ChallengeManager.Instance.activeChallenge.id,
								this.gameObject, -1, false, true, ChallengeManager.Instance.activeChallenge.UserChallenge.score, ChallengeManager.Instance.activeChallenge.UserChallenge.score2, ChallengeManager.Instance.activeChallenge.UserChallenge.score3);
						}
					}
					else if (ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.gallery &&
					         canvasInfo.tagDatas.Count == 0 &&
					         canvasInfo.designType == ChallengeManager.Instance.activeChallenge.module)
					{
						DataModelTag tag = new DataModelTag
						{
							text = "_challenge" + ChallengeManager.Instance.activeChallenge.id.ToString(),
							userID = SocialManager.Instance.m_nUserID,
							languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode
						};
						if (!DesignActionHelper.TagExists(in canvasInfo.tagDatas, in tag))
						{
							canvasInfo.tagDatas.Add(tag);
						}
					}
				}

				// Link fields are rewritten, and metadata saved, only when the linked id or title
				// differs from the active challenge. This runs even for local-only autosaves.
				if (canvasInfo.linkedId != ChallengeManager.Instance.activeChallenge.id ||
				    canvasInfo.linkedTitle != ChallengeManager.Instance.activeChallenge.title)
				{
					canvasInfo.challengeType = (int) ChallengeManager.Instance.activeChallenge.challengeType;
					canvasInfo.linkedId = ChallengeManager.Instance.activeChallenge.id;
					canvasInfo.linkedTitle = ChallengeManager.Instance.activeChallenge.title;
					canvasInfo.SaveMetadata(true);
				}
			}

			if (canvasInfo.designType == EnuDesignType.Shaper && canvasInfo.isDataLoaded && canvasInfo.shapeList.Count > 0)
			{
				// A design counts as annotated when any annotation shape has text or an audio id;
				// metadata is saved only if the flag changed.
				bool isAnnotated = canvasInfo.shapeList.Exists(x =>
					x.modelBase.isAnnotation && (!string.IsNullOrEmpty(x.modelBase.text) ||
					                             !string.IsNullOrEmpty(x.modelBase.audioID)));
				if (isAnnotated != canvasInfo.isAnnotated)
				{
					canvasInfo.isAnnotated = isAnnotated;
					canvasInfo.SaveMetadata(true);
				}
			}

			if (!(bIsAutoSave && localOnly))
			{
				// Offline or logged out, the method only shows the save icon and returns, so the
				// autosave counter below is not advanced for this save.
				if (!SocialManager.IsConnectedToInternet || !SocialManager.IsLoggedIn)
				{
					if (ShapeManager.Instance != null)
						ShapeManager.Instance.ShowSaveIcon();
					return;
				}

				if (canvasInfo.isShared)
				{
					MakeShapeElementsPublic(canvasInfo.shapeList);
				}

				List<DataModelTag> tagDataModels = new List<DataModelTag>();
				// Plain tags are kept. A "_challenge" tag is kept only if its id resolves to a
				// challenge or tutorial whose module matches this design type. For "_challenge42",
				// the id 42 is parsed from the text after the prefix.
				foreach (DataModelTag tag in canvasInfo.tagDatas)
				{
					if (!tag.text.StartsWith("_challenge"))
					{
						tagDataModels.Add(tag);
						continue;
					}
					int challengeId = int.Parse(tag.text.Substring("_challenge".Length));
					Challenge challenge = ChallengeManager.Instance.GetChallengeById(challengeId);
					if (challenge == null)
					{
						challenge = MakerAssets.Instance.GetTutorialWithId(challengeId);
					}
					if (challenge != null && challenge.module == canvasInfo.designType)
					{
						tagDataModels.Add(tag);
					}
				}
				
				canvasInfo.tagDatas = tagDataModels;

				var tagList = new List<string>();
				foreach (DataModelTag tag in canvasInfo.tagDatas)
				{
					tagList.Add(tag.text);
				}

				if (canvasInfo.globalUID == "")
				{
					Debug.LogError("UID is empty when saving design");
				}

				// Payload: null when data is not loaded, hero bytes for Hero and HeroLook, shape
				// bytes for everything else. Voxel and Planet designs replace it with game data
				// when gameData is set.
				byte[] designData = canvasInfo.isDataLoaded
					? canvasInfo.designType == EnuDesignType.Hero || canvasInfo.designType == EnuDesignType.HeroLook ? canvasInfo.HeroDataToByteArray() : canvasInfo.ShapesToByteArray()
					: null;
				if (canvasInfo.designType == EnuDesignType.Voxel || canvasInfo.designType == EnuDesignType.Planet)
				{
					if (canvasInfo.gameData != null)
					{
						designData = canvasInfo.ItemsToGameData();
					}
				}

				// The current print submission is sent only when it belongs to this design.
				PrintSlotSubmission currentPrintSlotSubmission = null;
				if (PrintCheckFSM.Instance.currentSubmission != null && !string.IsNullOrEmpty(PrintCheckFSM.Instance.currentSubmission.designUID) && PrintCheckFSM.Instance.currentSubmission.designUID == canvasInfo.globalUID)
				{
					currentPrintSlotSubmission = PrintCheckFSM.Instance.currentSubmission;
				}
				// linkedId goes into the challenge-id argument when challengeType is not -1, and
				// into the later argument when it is -1; the slot that is not used gets 0.
				SocialManager.Instance.SaveDesign(
					canvasInfo.globalUID, canvasInfo.parentUID, canvasInfo.baseParentUID, canvasInfo.title,
					canvasInfo.description, canvasInfo.bgColor, canvasInfo.cost, canvasInfo.originalCost,
					(int) canvasInfo.designType, canvasInfo.otherData,
					designData,
					canvasInfo.GetCameraData(), editingTime, canvasInfo.editCount,
					Mathf.RoundToInt(canvasInfo.editingTime), canvasInfo.hasImportedData, canvasInfo.designImportData != null && canvasInfo.designImportData.Count > 0 ? JsonConvert.SerializeObject(canvasInfo.designImportData) : "",
					canvasInfo.editTimeMetrics != null && canvasInfo.editTimeMetrics.Count > 0 ? JsonConvert.SerializeObject(canvasInfo.editTimeMetrics) : "", string.Join(",", tagList.ToArray()),
					canvasInfo.isShared, canvasInfo.isCustomisable,
					bIsAutoSave, canvasInfo.hasReplayData || canvasInfo.undoList.Count > 0,
					canvasInfo.designType == EnuDesignType.Voxel
						? string.Join(",", World.Instance.meshesUsed.ToArray())
						: "", canvasInfo.meshUid, canvasInfo.readOnly,
					(canvasInfo.challengeType != -1) ? canvasInfo.linkedId : 0, canvasInfo.challengeType,
					(canvasInfo.challengeType == -1) ? canvasInfo.linkedId : 0, currentPrintSlotSubmission, this.gameObject);
				// An existing PlayerPrefs entry keyed by the design uid is blanked after the save
				// is sent.
				if (PlayerPrefs.HasKey(canvasInfo.globalUID))
				{
					PlayerPrefs.SetString(canvasInfo.globalUID, string.Empty);
				}
				// Images are uploaded only when there is a snapshot and the current time is past
				// SocialManager.timeToResumeGeneratingImages.
				if (canvasInfo.snapshotTexture != null && SocialManager.Instance.timeToResumeGeneratingImages < Time.time)
				{
					StartCoroutine(SocialManager.Instance.UploadDesignImages(canvasInfo));
				}

				UploadNoteAudio(canvasInfo.globalUID);
			}	

			// Counts autosaves on one design in a row. The points award fires only on the 20th
			// such autosave, and only when connected; later autosaves on the same design do not
			// fire it again.
			if (bIsAutoSave)
			{
				if (canvasInfo.globalUID != _lastSavedDesignId)
				{
					_numSavesOnThisDesign = 0;
					_lastSavedDesignId = canvasInfo.globalUID;
				}

				_numSavesOnThisDesign++;
				if (_numSavesOnThisDesign == 20 && SocialManager.Instance.m_bIsConnectedToInternet)
				{
					SocialManager.Instance.AwardPoints("ten_minutes_on_a_design");
				}
			}
		}

		/// <summary>
		/// Only acts when globalUID is the design currently open in ShapeManager, because it reads
		/// note audio from the live shapes in the canvas.
		/// </summary>
		void UploadNoteAudio(string globalUID)
		{
			if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().globalUID == globalUID)
			{
				foreach (KeyValuePair<int, GameObject> shapeEntry in ShapeManager.Instance.shapeCanvas.ShapesDict)
				{
					GameObject shape = shapeEntry.Value;
					ViewShape viewShape = shape.GetComponent<ViewShape>();
					if (viewShape != null)
					{
						if (viewShape.dataModelShape.modelBase.isAnnotation)
						{
							// An annotation shape is expected to carry a NoteShape component with
							// a world note.
							NoteShape note = shape.GetComponent<NoteShape>();
							if (note.uIWorldNote.audioClip != null && !note.uIWorldNote.isClipUploadedToServer)
							{
								uint frequency;
								// The clip is encoded as WAV bytes and uploaded. It is then
								// flagged as uploaded so later saves do not send it again.
								byte[] bytes = SavWav.GetWav(note.uIWorldNote.audioClip, out frequency);
								SocialManager.Instance.UploadNoteAudio(note.uIWorldNote.DesignUID, note.uIWorldNote.AudioID, bytes);
								note.uIWorldNote.isClipUploadedToServer = true;
							}
						}
					}
				}

			}
		}
		
		/// <summary>
		/// Marks each non-text shape's mesh public locally, unless it is already public or
		/// generated, and adds its id to meshesToShare. When logged in and online, sends the whole
		/// list as one comma-joined string, including ids added by earlier calls.
		/// </summary>
		public void MakeShapeElementsPublic(List<DataModelShape> shapeList)
		{
			foreach (DataModelShape dataShape in shapeList)
			{
				string meshUid = dataShape.modelBase.meshUID;
				if (!dataShape.modelBase.isText && meshUid != "")
				{
					DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
					if (mesh != null && !mesh.isPublic && !mesh.isGenerated)
					{
						mesh.isPublic = true;
						mesh.SaveMetadata(false);
						meshesToShare.Add(meshUid);
					}
				}
			}

			if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
			{
				if (meshesToShare.Count > 0)
				{
					SocialManager.Instance.MakeMeshesPublic(string.Join(",", meshesToShare.ToArray()), this.gameObject);
				}
			}
		}

		/// <summary>
		/// Iterates over a copy of the owned designs and asks the server to delete each one flagged
		/// isDeleted. Nothing is sent while offline.
		/// </summary>
		void RemoveDeletedDesigns()
		{
			foreach (DesignInfo d in new List<DesignInfo>(DesignManager.Instance.ownedDesigns.Values))
			{
				if (d.isDeleted)
				{
					if (SocialManager.IsConnectedToInternet)
					{
						SocialManager.Instance.DeleteLevel(d.globalUID, this.gameObject);
					}
				}
			}
		}
		
		/// <summary>
		/// Reads each stored user-challenge file, deserializes it, and sends the unsynced ones to
		/// the server. A file that fails to deserialize is logged and skipped.
		/// </summary>
		public void SyncLocalToServerUserChallenges()
		{
			DirectoryInfo info = new DirectoryInfo(MakerAssets.PATH_USER_CHALLENGES);
			FileInfo[] files = info.GetFiles();
			foreach (FileInfo file in files)
			{
				FileStream s = file.OpenRead();
				UserChallenge challenge = new UserChallenge();
				byte[] bytes = new byte[file.Length];
				s.Read(bytes, 0, bytes.Length);
				s.Close();

				if (challenge.Deserialize(bytes))
				{
					if (!challenge.isSynced)
					{
						SocialManager.Instance.SyncUserChallenge(challenge, this.gameObject);
					}
				}
				else
				{
					Debug.LogError("Deserializing challenge " + file.FullName + " failed");
				}
			}
		}

		public void SyncLocalToServerUserTasks()
		{
			DirectoryInfo info = new DirectoryInfo(MakerAssets.PATH_USER_TODO_TASKS);
			FileInfo[] files = info.GetFiles();
			foreach (FileInfo file in files)
			{
				FileStream s = file.OpenRead();
				DataModelUserTODOTask userTask = new DataModelUserTODOTask();
				byte[] bytes = new byte[file.Length];
				s.Read(bytes, 0, bytes.Length);
				s.Close();

				if (userTask.Deserialize(bytes))
				{
					if (!userTask.isSynced)
					{
						SocialManager.Instance.SyncUserTODOTask(userTask, this.gameObject);
					}
				}
				else
				{
					Debug.LogError("Deserializing user task " + file.FullName + " failed");
				}
			}
		}
		
		/// <summary>
		/// Pushes every owned design that is neither deleted nor synced. A design whose data is
		/// loaded goes through a full non-autosave SaveChanges, which also increments editCount. An
		/// unsynced design whose data is not loaded is marked deleted instead.
		/// </summary>
		public void SyncLocalToServerDesign()
		{
			List<DesignInfo> designsToRemove = new List<DesignInfo>();
			foreach (DesignInfo design in DesignManager.Instance.ownedDesigns.Values)
			{
				if (!design.isDeleted && !design.isSynced)
				{
					foreach (DataModelShape shape in design.shapeList)
					{
						if (shape.modelBase.groupUID != "") //this shape is part of a group
						{
							// Group creator ids left at 0 or at the default user id are changed to
							// the current user before upload.
							if (shape.modelBase.groupCreatorID == 0 ||
							    shape.modelBase.groupCreatorID == SocialManager.Instance.m_nDefaultUserID)
							{
								shape.modelBase.groupCreatorID = SocialManager.Instance.m_nUserID;
							}
						}
					}
					
					if (design.isDataLoaded)
					{
						SaveChanges(design, false, design.GetAnimationLength());
					}
					else
					{
						designsToRemove.Add(design);
					}
				}
			}

			// Designs that were not loaded are marked deleted and removed from challenges only
			// after the loop over ownedDesigns has finished.
			foreach (DesignInfo d in designsToRemove)
			{
				d.isDeleted = true;
				ChallengeManager.Instance.RemoveDesignFromAnyChallenges(d.globalUID);
			}
		}

		/// <summary>
		/// Coroutine that first waits until local meshes have finished loading. It fills the
		/// loading cube once at once and once more after a random delay of 0.25 to 1 seconds, then
		/// walks a copy of all non-text meshes.
		/// </summary>
		public IEnumerator SyncLocalToServerMesh()
		{
			while (MakerAssets.Instance.isLoadingLocalMeshes)
			{
				yield return null;
			}
			LoginManager.Instance.FillLoadingCube();
		    LoginManager.Instance.Invoke("FillLoadingCube", Random.Range(0.25f,1));
		    List<DataModelMesh> meshValues = new List<DataModelMesh>(MeshManager.Instance.Meshes.Values);
			foreach (DataModelMesh mesh in meshValues)
			{
				if (!mesh.isText)
				{
					if (mesh.wasDeleted)
					{
						// FurniturePackArtefacts meshes are handled under the FurnitureItems type
						// for the hero slot lookup and the drawer removal.
						DataModel.MeshType meshType =
							((mesh.meshType == DataModel.MeshType.FurniturePackArtefacts))
								? DataModel.MeshType.FurnitureItems : mesh.meshType;
						meshesToShare.Remove(mesh.uniqueID);
						if (HeroEditor.Instance != null && HeroEditor.Instance.meshesBySlot != null && HeroEditor.Instance.meshesBySlot.ContainsKey(meshType) && HeroEditor.Instance.meshesBySlot[meshType] != null && HeroEditor.Instance.meshesBySlot[meshType].Contains(mesh))
						{
							HeroEditor.Instance.meshesBySlot[meshType].Remove(mesh);
						}
						// When the mesh type's numeric value is 100 or more, the mesh and its
						// associated design are also deleted on the server. The drawer removal
						// below happens for every deleted mesh.
						if ((int) meshType >= 100)
						{
							SocialManager.Instance.DeleteMeshAndAssociatedDesign(mesh.uniqueID, Instance.gameObject);
						}
						SocialManager.Instance.RemoveMeshFromDrawer(mesh.uniqueID, meshType, gameObject);
					}
					else
					{
						// A mesh owned by the default user is handed to the real user once someone
						// other than the default user is logged in.
						if (mesh.ownerID == SocialManager.Instance.m_nDefaultUserID &&
						    SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID)
						{
							mesh.ownerID = SocialManager.Instance.m_nUserID;
							mesh.SaveMetadata(false);
							
						}
						// Upload candidates are meshes that are not on the server yet, not
						// generated, and whose name does not end with "-".
						if (!mesh.isOnServer && !mesh.isGenerated && !mesh.meshName.EndsWith("-"))
						{
							// Because && binds tighter than ||, this is true for ownerID 0, or for
							// the default owner while a different user is logged in.
							if (mesh.ownerID == 0 ||
							    mesh.ownerID == SocialManager.Instance.m_nDefaultUserID &&
							    SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID)
							{
								mesh.ownerID = SocialManager.Instance.m_nUserID;
								mesh.SaveMetadata(false);
							}

							if (mesh.isInDrawer && !meshInDrawerIDs.Contains(mesh.uniqueID))
							{
								meshInDrawerIDs.Add(mesh.uniqueID);
							}

							if (mesh.isInVoxelDrawer && !meshInVoxelDrawerIDs.Contains(mesh.uniqueID))
							{
								meshInVoxelDrawerIDs.Add(mesh.uniqueID);
							}

							// Only meshes owned by the current user are added; the drawer id lists
							// above are updated even when the owner is someone else.
							if (mesh.ownerID == SocialManager.Instance.m_nUserID)
							{
								AddMesh(mesh);
							}
						}
					}
				}
			}
		}

		private delegate void DesignListResultHandler(List<DesignInfo> result);
	}
}
