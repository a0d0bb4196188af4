/*
 * Handles server replies about challenges, challenge paths, user progress and meshes, merging each
 * reply into local stores and refreshing the relevant browser or scroller. Each handler receives a
 * reply dictionary in which a nonzero "result" marks success; most handlers then parse nested
 * dictionary arrays into Challenge, UserChallenge, DesignInfo or DataModelMesh objects and save
 * them. Server progress is merged with local records by comparing update times, so newer local
 * edits are kept. Loading flags and pending counters such as fetchingChallengeInfo, fetchingPages
 * and _addMeshCallsInProgress are reset here, so dropping a reset would leave the UI waiting. Two
 * handlers are coroutines that wait for a manager instance or for local meshes to finish loading
 * before applying data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using SmartLocalization;
using CyneRa.Helper;
using UnityEngine;

using System.IO;

using CyneRa;


namespace CyneRa.Legacy
{
	public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
	{
		/// <summary>
		/// Confirms creation of a challenge and routes the new id by challenge type: custom
		/// challenges go to the challenge browser, advanced ones show a popup, and the rest link
		/// the source design to the id. On failure, both browsers' loading indicators are hidden
		/// because either one may have started the request.
		/// </summary>
		void AddUserChallengeReply(Dictionary<string, object> aData)
		{
			int result = (int)aData["result"];
			if (result != 0)
			{
				// The id and type arrive as strings and are parsed, so a missing or non-numeric
				// value throws before any UI changes.
				int challengeId = int.Parse((string)aData["challengeId"]);
				int challengeType = int.Parse((string)aData["challengeType"]);
				string templateUid = (string)aData["templateUid"];
				if (challengeType == (int)Challenge.ChallengeType.custom)
				{
					ChallengeBrowser.Instance.createChallengeLoading.SetActive(false);
					ChallengeBrowser.Instance.AddedChallenge(challengeId);
				}
				else if (challengeType == (int)Challenge.ChallengeType.advanced)
				{
					ShapeManager.Instance.HideLoadingIndicator();
					LoginManager.Instance.OnBackButtonClicked();
					PopupManager.Instance.ShowInfoPopup("Hooray!", "Success! Go check it out in the advanced tutorial room", "Great",
						null, "", PopupType.message);
				}
				else
				{
					// The design is looked up by its global UID; if the design manager does not
					// have it, the design open in the shape manager is used when its UID matches.
					DesignInfo theDesign = DesignManager.Instance.GetDesign(templateUid);
					if (theDesign == null &&
						ShapeManager.Instance.GetDesign() != null &&
						ShapeManager.Instance.GetDesign().globalUID == templateUid)
						theDesign = ShapeManager.Instance.GetDesign();
					if (theDesign != null)
					{
						// Storing the challenge id on the design and saving its metadata lets
						// later code tell that this design already backs a challenge.
						theDesign.linkedId = challengeId;
						theDesign.SaveMetadata(true);
					}
					else
						Debug.LogError("Design null in AddUserChallengeReply");

					// The active game's template is cleared once the server has accepted the
					// challenge.
					if (GameMaker.Instance.ActiveGame != null)
						GameMaker.Instance.ActiveGame.templateDesign = null;

					if (challengeType == (int)Challenge.ChallengeType.maze)
					{
						GameBrowser.Instance.createGameLoading.SetActive(false);
						GameBrowser.Instance.AddedGame(challengeId);
						GameMaker.Instance.ActiveGame.SetTemplateDesign(null);
					}
				}
			}
			else
			{
				ChallengeBrowser.Instance.createChallengeLoading.SetActive(false);
				GameBrowser.Instance.createGameLoading.SetActive(false);
				LanguageManager lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"),
					lm.GetTextValue("PopupAddMazeFail"),
					lm.GetTextValue("ButtonOk"),
					null, "", PopupType.message);
			}
		}


		/// <summary>
		/// Marks a local UserChallenge as synced after the server accepts it. The record is looked
		/// up first among the loaded challenges and then in the local store, keyed by user id,
		/// challenge id and design UID; a null designUid becomes an empty string so the key matches
		/// records saved without a design.
		/// </summary>
		void SyncUserChallengeReply(Dictionary<string, object> aData)
		{
			int result = (int)aData["result"];
			if (result != 0)
			{
				int challengeId = int.Parse((string)aData["challengeId"]);
				string designUid = aData["designUid"] != null ? (string)aData["designUid"] : "";

				UserChallenge uc = ChallengeManager.Instance.GetUserChallengeFromChallenges(SocialManager.Instance.m_nUserID, challengeId, designUid);
				if (uc == null)
					uc = MakerAssets.Instance.GetLocalUserChallenge(SocialManager.Instance.m_nUserID, challengeId, designUid);

				if (uc != null)
				{
					uc.isSynced = true;
					uc.Save();
				}
			}
		}


		/// <summary>
		/// Marks the local to-do task with the returned id as synced; an unknown id changes
		/// nothing.
		/// </summary>
		void SyncUserTaskReply(Dictionary<string, object> aData)
		{
			int result = (int)aData["result"];
			if (result != 0)
			{
				int taskId = int.Parse((string)aData["taskId"]);
				DataModelUserTODOTask task = MakerAssets.Instance.GetUserTODOTaskForTaskId(taskId);
				if (task != null)
				{
					task.isSynced = true;
					task.Save();
				}
			}
		}


		/// <summary>
		/// Merges the server's per-user challenge progress into the local store, then reloads the
		/// challenge list for the filter type and refills the view. fetchingChallengeInfo is
		/// cleared whether or not the reply succeeded.
		/// </summary>
		void GetUserChallengeInfoReply(Dictionary<string, object> aData)
		{
			int result = (int)aData["result"];
			if (result != 0)
			{
				// When the reply has no challengeType, the filter is -1.
				int filterType = aData.ContainsKey("challengeType") ? int.Parse((string)aData["challengeType"]) : -1;

				if (aData.ContainsKey("userChallenges"))
				{
					Dictionary<string, object>[] challenges = (Dictionary<string, object>[])aData["userChallenges"];

					foreach (var c in challenges)
					{
						int id = int.Parse((string)c["challenges_id"]);
						string designUID = c.ContainsKey("design_uid") && c["design_uid"] != null ? (string)c["design_uid"] : string.Empty;

						// For this type, records are stored without a design UID, so each
						// challenge has one progress record for the user.
						if (filterType == (int)Challenge.ChallengeType.testYourMetal)
							designUID = string.Empty;

						string status = (string)c["status"];
						// A null best time is stored as -1.
						int bestRecord = c["best_time_ms"] != null ? int.Parse((string)c["best_time_ms"]) : -1;

						DateTime createdAt;
						// The server time is read as UTC and converted to device local time; for
						// example 10:00 on a device at UTC+2 becomes 12:00. An unparseable value
						// falls back to the current local time.
						if (DateTime.TryParse((string)c["created_at"], out createdAt))
						{
							createdAt = DateTime.SpecifyKind(createdAt, DateTimeKind.Utc).ToLocalTime();
						}
						else
							createdAt = DateTime.Now;

						DateTime updatedAt;
						if (DateTime.TryParse((string)c["updated_at"], out updatedAt))
						{
							updatedAt = DateTime.SpecifyKind(updatedAt, DateTimeKind.Utc).ToLocalTime();
						}
						else
							updatedAt = DateTime.Now;

						UserChallenge uc = MakerAssets.Instance.GetLocalUserChallenge(SocialManager.Instance.m_nUserID, id, designUID);
						if (uc != null)
						{
							// Server data only replaces the local record when it is more than 5
							// seconds newer; a local update at 12:00:00 is kept against a server
							// time of 12:00:04 but replaced by 12:00:06. This keeps recent local
							// changes that have not reached the server yet.
							if (updatedAt > uc.updatedAt.AddSeconds(5))
							{
								uc.isSynced = true;
								uc.updatedAt = updatedAt;
								uc.status = status;
								uc.bestScore = bestRecord;
								uc.Save();
							}
						}
						else
						{
							// No local record exists, so one is created from the server values and
							// marked synced, because it already matches the server.
							uc = new UserChallenge();
							uc.userId = SocialManager.Instance.m_nUserID;
							uc.challengeId = id;
							uc.designUID = designUID;
							uc.status = status;
							uc.bestScore = bestRecord;
							uc.isSynced = true;
							uc.createdAt = createdAt;
							uc.updatedAt = updatedAt;
							uc.Save();
						}
					}
				}

				// Records that this filter type was loaded in this session.
				ChallengeManager.Instance.locationsFetchedThisSession[filterType] = true;

				// filter the challenges we get from our list of challenges + latest challenge infos
				ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges(filterType, SocialManager.Instance.localUserInfo.curriculum);
				ChallengeManager.Instance.FillChallenges(-1);
			}

			ChallengeManager.Instance.fetchingChallengeInfo = false;
		}


		/// <summary>
		/// Saves each challenge in the reply under the two-letter prefix of the loaded language
		/// code, for example "en" from "en-GB", with idx set to its position in the reply. There is
		/// no result check; a reply without "challenges" does nothing.
		/// </summary>
		void GetDailyChallengesToSaveReply(Dictionary<string, object> aData)
		{
			if (aData.ContainsKey("challenges"))
			{
				Dictionary<string, object>[] challenges = (Dictionary<string, object>[])aData["challenges"];
				int idx = 0;
				foreach (var c in challenges)
				{
					var chal = ChallengeManager.Instance.ParseChallenge(c);
					chal.idx = idx;
					string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
					chal.Save(langCode);

					++idx;
				}
			}
		}
		/// <summary>
		/// Like the daily handler, but only on success, and each challenge is saved under the path
		/// id as well as the language prefix.
		/// </summary>
		private void CachePathChallengesReply(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] != 0)
			{
				int pathId = int.Parse((string)aData["curriculumPathId"]);

				Dictionary<string, object>[] challenges = (Dictionary<string, object>[])aData["challenges"];

				int idx = 0;
				string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
				foreach (var c in challenges)
				{
					Challenge chal = ChallengeManager.Instance.ParseChallenge(c);
					chal.idx = idx;
					chal.Save(langCode, pathId);

					++idx;
				}
			}
		}

		/// <summary>
		/// Builds one page of challenge-path results for the path scroller, starting at startIdx.
		/// Every unlocked path is added, and locked paths are appended, marked locked, only until
		/// the list reaches the scroller's search limit; with a limit of 20 and 18 unlocked paths,
		/// at most 2 locked ones are added.
		/// </summary>
		void GetChallengePathsForUserReply(Dictionary<string, object> aData)
		{
			int startIdx = aData.ContainsKey("startIdx") ? int.Parse((string)aData["startIdx"]) : 0;
			if ((int)aData["result"] != 0)
			{
				var paths = new List<ChallengePathData>();

				// The type check skips the array when the server sends some other value in its
				// place.
				if (aData.ContainsKey("paths") && aData["paths"] != null && aData["paths"] is Dictionary<string, object>[])
				{
					Dictionary<string, object>[] challengePaths = (Dictionary<string, object>[])aData["paths"];

					foreach (var path in challengePaths)
					{
						ChallengePathData pathData = ChallengeManager.Instance.path.ParseChallengePathData(path);
						paths.Add(pathData);
					}
				}


				if (aData.ContainsKey("locked_paths") && aData["locked_paths"] != null && aData["locked_paths"] is Dictionary<string, object>[])
				{
					Dictionary<string, object>[] challengePaths = (Dictionary<string, object>[])aData["locked_paths"];

					foreach (var path in challengePaths)
					{
						if (paths.Count() >= ChallengeManager.Instance.challengePathScroller.GetSearchLimit())
						{
							// We have already reached the search limit
							break;
						}


						ChallengePathData pathData = ChallengeManager.Instance.path.ParseChallengePathData(path);
						pathData.isLocked = true;
						paths.Add(pathData);
					}
				}

				// The scroller takes ISearchable items, so each path is cast.
				var data = paths.ConvertAll((x) => { return (ISearchable)x; });

				Debug.LogFormat("Challenge path results received {0}, {1}", startIdx, startIdx + data.Count);

				ChallengeManager.Instance.challengePathScroller.AddSearchResults(data, startIdx, -1);
			}
			else
			{
				// On failure an empty list is still passed for startIdx so the scroller gets an
				// answer for that range.
				ChallengeManager.Instance.challengePathScroller.AddSearchResults(new List<ISearchable>(), startIdx, -1);
			}
		}


		/// <summary>
		/// Loads the challenges of the user's curriculum path, merges each challenge's user
		/// progress into local records and fills the challenge view. The reply is ignored unless
		/// the curriculum location is showing. A minVersion key hides the list and asks for a newer
		/// app version instead.
		/// </summary>
		void GetPathChallengesReply(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] != 0)
			{
				if (ChallengeManager.Instance.currentLocation != ChallengeManager.ChallengeLocation.curriculumChallenges)
					return;

				if (aData.ContainsKey("minVersion"))
				{
					ChallengeManager.Instance.scrollView.gameObject.SetActive(false);
					PopupManager.Instance.ShowNeedNewVersionForCoursePopup((string)aData["title"]);
					return;
				}

				if (aData.ContainsKey("challenges"))
				{
					int curriculum     = int.Parse((string)aData["curriculum"]);
					string language    = (string)aData["language"];

					// The reply's curriculum wins over the local one and is saved to the user info
					// so later requests use it.
					if (SocialManager.Instance.curriculum != curriculum)
					{
						SocialManager.Instance.curriculum = curriculum;
						SocialManager.Instance.localUserInfo.curriculum = curriculum;
						SocialManager.Instance.localUserInfo.Save();
					}
					Dictionary<string, object>[] challenges = (Dictionary<string, object>[])aData["challenges"];


					int idx = 0;
					int numCompleted = 0;
					foreach (var c in challenges)
					{
						Challenge challenge = ChallengeManager.Instance.ParseChallenge(c);
						challenge.idx = idx;

						if (ChallengeManager.Instance.enableDevChallengeCaching)
						{
							string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
							challenge.Save(langCode);
						}

						// A null status means the user has no progress for this challenge, so no
						// UserChallenge is created or attached.
						if (c["status"] != null)
						{
							string udesignUid = c["user_design_uid"] != null ? (string)c["user_design_uid"] : string.Empty;
							string status = (string)c["status"];
							DateTime createdAt;
							if (DateTime.TryParse((string)c["uc_created_at"], out createdAt))
							{
								createdAt = DateTime.SpecifyKind(createdAt, DateTimeKind.Utc).ToLocalTime();
							}
							else
								createdAt = DateTime.Now;

							DateTime updatedAt;
							if (DateTime.TryParse((string)c["uc_updated_at"], out updatedAt))
							{
								updatedAt = DateTime.SpecifyKind(updatedAt, DateTimeKind.Utc).ToLocalTime();
							}
							else
								updatedAt = DateTime.Now;

							// Advanced and quiz challenges can be flagged complete ("t") while
							// their status field says otherwise; such a challenge is treated as
							// complete and overwrites the local record even if it is not newer.
							bool unsyncedComplete = (challenge.challengeType == Challenge.ChallengeType.advanced
								|| challenge.challengeType == Challenge.ChallengeType.quiz)
								&& status != "complete" && (string)c["is_complete"] == "t";

							if(unsyncedComplete)
							{
								status      = "complete";
							}

							UserChallenge uc = MakerAssets.Instance.GetLocalUserChallenge(SocialManager.Instance.m_nUserID, challenge.id, udesignUid);
							if (uc != null)
							{
								if (updatedAt > uc.updatedAt.AddSeconds(5) || unsyncedComplete)
								{
									uc.isSynced = true;
									uc.updatedAt = updatedAt;
									uc.status = status;
									uc.Save();
								}
							}
							else
							{
								uc = new UserChallenge();
								uc.userId = SocialManager.Instance.m_nUserID;
								uc.challengeId = challenge.id;
								uc.designUID = udesignUid;
								uc.status = status;
								uc.isSynced = true;
								uc.createdAt = createdAt;
								uc.updatedAt = updatedAt;
								uc.Save();
							}

							// Assessment data is copied into the record's assessment, created if
							// absent; any result other than "fail" becomes NONE.
							if (c.ContainsKey("assessment_result") && c["assessment_result"] != null)
							{
								var result = (string)c["assessment_result"];
								var feedback = (string)c["assessment_feedback"];
								var assessment = uc.assessment != null ? uc.assessment : new global::DataModel.DataModelAssessment();
								assessment.ChallengeId = challenge.id;
								assessment.Feedback = feedback;
								assessment.ResultIndex = result == "fail" ? (int)ChallengeResultBox.ResultIndices.FAIL : (int)ChallengeResultBox.ResultIndices.NONE;
								uc.assessment = assessment;
							}

							challenge.userChallenges.Add(uc);

							// numCompleted becomes one past the position of the last completed
							// challenge, so challenges completed at positions 0, 1 and 4 give 5.
							if (status == "complete")
								numCompleted = idx + 1;
						}

						// new store the challenges here
						ChallengeManager.Instance.AddChallenge(idx, challenge);

						// Each challenge is saved under the reply's language and curriculum.
						challenge.Save(language, curriculum);

						idx++;
					}

					ChallengeManager.Instance.numCompleted = numCompleted;
					ChallengeManager.Instance.locationsFetchedThisSession[(int)ChallengeManager.ChallengeLocation.curriculumChallenges] = true;
					ChallengeManager.Instance.currentLoadedChallenges = ChallengeManager.ChallengeLocation.curriculumChallenges;

					// clientData carries a challenge id to jump to: if it is in this curriculum,
					// the page holding it is shown and the tab is configured for the navigation
					// map; otherwise a wrong-curriculum popup is shown.
					if (aData.ContainsKey("clientData"))
					{
						int seekId = int.Parse((string)aData["clientData"]);
						if (ChallengeManager.Instance.challenges.Exists(x => x.id == seekId))
						{
							int pageWithSeekId = ChallengeManager.Instance.GetPageForId(seekId);
							// this will filter with our pagination offset
							ChallengeManager.Instance.FillChallenges(pageWithSeekId, "", seekId);
							ChallengeManager.Instance.ConfigureChallengeTab(true, false, true, ChallengeManager.ChallengeLocation.navigationMap);
						}
						else
						{
							LanguageManager lm = LanguageManager.Instance;
							PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleStlDownload"),
								lm.GetTextValue("PopupMessageWrongCurriculum"),
								lm.GetTextValue("ButtonOk"),
								null, "", PopupType.message);
						}
					}



					// filter the challenges we get from our list of challenges + latest challenge infos
					ChallengeManager.Instance.FillChallenges(-1);

					// Runs after the list is filled, using the challenges now loaded for this
					// language and curriculum.
					MakerAssets.Instance.CleanPathChallenges(ChallengeManager.Instance.challenges, language, curriculum);
				}
			}
			else
			{
				// On failure the view is refilled from whatever is loaded, but only while the
				// challenge UI is visible.
				if (ChallengeManager.Instance.rootObject.activeInHierarchy)
					ChallengeManager.Instance.FillChallenges(-1);
			}
		}

		/// <summary>
		/// Loads one page of challenges for a location and fills the view. It yields each frame
		/// until ReferenceManagerStart.Instance exists, then clears the waiting flags before
		/// checking the result, so a failed reply still ends the wait.
		/// </summary>
		private IEnumerator GetUserChallengesReply(Dictionary<string, object> aData)
		{
			Debug.Log("Local: GetUserChallengesReply");  
	
			while (ReferenceManagerStart.Instance == null)
			{
				yield return null;
			}

		
			isWaitingForChallenges = false;


			Debug.Log("Local: GetUserChallengesReply 2");
			int filterType = aData.ContainsKey("challenge_type") ? int.Parse((string)aData["challenge_type"]) : -1;
		
			ChallengeManager.Instance.fetchingChallengeInfo = false;


			Debug.Log("Local: GetUserChallengesReply 3");
			// Read before the result check; a reply without a challenges list is treated as empty
			// here.
			Dictionary<string, object>[] challenges = aData.ContainsKey("challenges") && aData["challenges"] != null ? (Dictionary<string, object>[])aData["challenges"] : new Dictionary<string, object>[0];
			Debug.Log("Challenges returned: " + challenges.Count().ToString());

			foreach (var c in challenges)
			{
				Challenge challenge = ChallengeManager.Instance.ParseChallenge(c);
				Debug.Log("Challenge returned: " + challenge.englishTitle);
			}


			int result = (int)aData["result"];
			if (result != 0)
			{
				if (aData.ContainsKey("challenges"))
				{
					int currentLocationType = aData.ContainsKey("challenge_type") ?  int.Parse((string)aData["challenge_type"]) : -1;
					// A reply whose challenge_type differs from the location now shown is dropped,
					// because the user has moved on; fetchingPages is not updated in that case.
					if (aData.ContainsKey("challenge_type") && (int)ChallengeManager.Instance.currentLocation != currentLocationType)
					{
						Debug.Log("Ignoring GetUserChallengesReply as challenge type doesn't match");
						yield break;
					}

					int page = (int)aData["page"];

					// Removing the page from fetchingPages lets it be requested again.
					ChallengeManager.Instance.fetchingPages.Remove(page);

					int numCompleted = -1;
					if (aData.ContainsKey("numCompleted"))
					{
						numCompleted = (int)aData["numCompleted"];
						ChallengeManager.Instance.numCompleted = numCompleted;
	
					}

			
					Dictionary<string, object>[] pageChallenges = (Dictionary<string, object>[])aData["challenges"];


					int storeIdx = 0;
					foreach (var c in pageChallenges)
					{
						Challenge challenge = ChallengeManager.Instance.ParseChallenge(c);
					
						Debug.Log("Challenge returned: " + challenge.englishTitle);
					
						// Locations from firstChallenges to dailyChallenges are stored by their
						// position in this reply, starting at 0; for the curriculum location the
						// first challenge also sets the user's curriculum.
						if (filterType >= (int)ChallengeManager.ChallengeLocation.firstChallenges && filterType <= (int)ChallengeManager.ChallengeLocation.dailyChallenges)
						{
							if (filterType == (int)ChallengeManager.ChallengeLocation.curriculumChallenges && storeIdx == 0)
							{
								SocialManager.Instance.curriculum = challenge.curriculumLevel;
								SocialManager.Instance.localUserInfo.curriculum = challenge.curriculumLevel;
								SocialManager.Instance.localUserInfo.Save();
							}

							challenge.idx = storeIdx;
							// The challenge with this id is given idx 14 instead of its position
							// in the reply, though it is still added at its position.
							if (challenge.id == 2093)
							{
								challenge.idx = 14;
							}

							ChallengeManager.Instance.AddChallenge(storeIdx, challenge);

							storeIdx++;


							if (ChallengeManager.Instance.enableDevChallengeCaching)
							{
								string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
								challenge.Save(langCode);
							}
						}
						else
						{
							// Other locations are paged, so the index is offset by full pages;
							// with PerPage 12, page 3 and storeIdx 2, idx is 12 × 2 + 2 = 26.
							int idx = ChallengeManager.PerPage * (page - 1) + storeIdx;
							challenge.idx = idx;
						
							ChallengeManager.Instance.AddChallenge(idx, challenge);
					
							storeIdx++;

							if (ChallengeManager.Instance.enableDevChallengeCaching && filterType == (int)Challenge.ChallengeType.seeResults)
							{
								string langCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.Substring(0, 2);
								challenge.Save(langCode);
							}
						}
					}

					if (filterType != -1)
					{
						// Records the location as loaded this session and as the one currently
						// held.
						ChallengeManager.Instance.locationsFetchedThisSession[int.Parse((string)aData["challenge_type"])] = true;
						ChallengeManager.Instance.currentLoadedChallenges = (ChallengeManager.ChallengeLocation)filterType;
					}
		
					// During account creation the hero challenge is marked complete once
					// challenges are loaded.
					if(LoginManager.Instance.creatingUser)
					{
						ChallengeManager.Instance.CompleteHeroChallenge();
					}

					if (aData.ContainsKey("setPage"))
						ChallengeManager.Instance.openPage = page;

					string designUID = aData.ContainsKey("designUID") ? (string)aData["designUID"] : "";
					ChallengeManager.Instance.FillChallenges(page, designUID);
				}
			}
			else
			{
				// On failure only the page named in the reply is released; without one, every
				// pending page is cleared so none stays blocked.
				if (aData.ContainsKey("page"))
				{
					int page = (int)aData["page"];
					ChallengeManager.Instance.fetchingPages.Remove(page);
				}
				else
					ChallengeManager.Instance.fetchingPages.Clear();


				if (ChallengeManager.Instance.rootObject.activeInHierarchy)
					ChallengeManager.Instance.FillChallenges(-1);
			}
		}


		/// <summary>
		/// Marks a local mesh as stored on the server once the server accepts it; a refusal is only
		/// logged and the mesh stays local.
		/// </summary>
		void AddMeshReply(Dictionary<string, object> aData)
		{
			int result = (int)aData["result"];
			if (result != 0)
			{
				string uid          = (string)aData["MeshUID"];
				DataModelMesh meshD = MeshManager.Instance.GetMeshData(uid);
				if (meshD != null)
				{
					meshD.isOnServer = true;
					meshD.SaveMetadata();
				}
			}
			else
				Debug.LogWarning("AddMesh was refused by the server for mesh " + (aData.ContainsKey("MeshUID") ? aData["MeshUID"] : "(no MeshUID)") + " - it stays local only" + (aData.ContainsKey("error") ? " - " + aData["error"] : ""));
			

			// The pending AddMesh counter is decremented on both success and refusal, so each
			// request must reach this handler exactly once to keep the count balanced.
			_addMeshCallsInProgress--;
		}


		void EditMeshReply(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] != 0)
			{
				string uid = (string)aData["MeshUID"];
				// The importer is told which mesh UID the server accepted as edited.
				MeshImporter.Instance.MeshEdited(uid);
			}
		}


		/// <summary>
		/// After the server confirms a deletion, the mesh's local files are removed: the .msh data,
		/// the .mshmeta metadata and the normal and large preview images. Missing files are
		/// skipped.
		/// </summary>
		void DeleteMeshReply(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] != 0)
			{
				string uid = (string)aData["MeshUID"];

				FileInfo meshFile = new FileInfo(MakerAssets.PATH_MESHES + uid + ".msh");
				if (meshFile.Exists)
					meshFile.Delete();

				FileInfo metaFile = new FileInfo(MakerAssets.PATH_MESHES + uid + ".mshmeta");
				if (metaFile.Exists)
					metaFile.Delete();

				DeleteMeshImage(MakerAssets.PATH_MESHES + uid + ".png");
				DeleteMeshImage(MakerAssets.PATH_MESHES + uid + "_lrg.png");
			}
		}


		/// <summary>
		/// Deletes a preview image, falling back to a .jpg of the same name when no .png exists;
		/// "abc_lrg.png" falls back to "abc_lrg.jpg".
		/// </summary>
		static void DeleteMeshImage(string pngPath)
		{
			FileInfo imageFile = new FileInfo(pngPath);
			if (!imageFile.Exists)
				imageFile = new FileInfo(pngPath.Replace(".png", ".jpg"));

			if (imageFile.Exists)
				imageFile.Delete();
		}
		

		/// <summary>
		/// Adds server tags to a design, skipping any that DesignActionHelper.TagExists reports as
		/// already present. A null user_id becomes -1, and each tag takes the currently loaded
		/// language code, since the language is not read from the tag.
		/// </summary>
		public void ExtractDesignTags(DesignInfo designInfo, Dictionary<string, object>[] aTags)
		{
			foreach (var tag in aTags)
			{
				int uid = -1;
				if (tag["user_id"] != null)
				{
					uid = int.Parse((string)tag["user_id"]);
				}
				string text = (string)tag["TagText"];

				var dataModelTag = new global::DataModel.DataModelTag();
				dataModelTag.text = text;
				dataModelTag.userID = uid;
				dataModelTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

				if (!Helper.DesignActionHelper.TagExists(designInfo.tagDatas, dataModelTag))
				{
					designInfo.tagDatas.Add(dataModelTag);
				}
			}
		}

		/// <summary>
		/// Merges server tags into a mesh, matching by text and user id. A match only takes the
		/// server's language; unmatched tags are appended. A missing or null user_id gives -1 and a
		/// missing language gives "en-GB".
		/// </summary>
		public void ExtractMeshTags(DataModelMesh dataModelMesh, Dictionary<string, object>[] aTags)
		{
			foreach (var tag in aTags)
			{
				int uid = -1;
				if (tag.ContainsKey("user_id") && tag["user_id"] != null)
				{
					uid = int.Parse((string)tag["user_id"]);
				}

				string mlang = "en-GB";
				if (tag.ContainsKey("language_code") && tag["language_code"] != null)
				{
					mlang = (string)tag["language_code"];
				}

				string text = (string)tag["TagText"];

				bool found = false;
				foreach (var tag2 in dataModelMesh.tagDatas)
				{
					if (tag2.text == text && uid == tag2.userID)
					{
						found = true;
						tag2.languageCode = mlang;
						break;
					}
				}

				if (!found)
				{
					var dataModelTag = new global::DataModel.DataModelTag();
					dataModelTag.text = text;
					dataModelTag.userID = uid;
					dataModelTag.languageCode = mlang;

					dataModelMesh.tagDatas.Add(dataModelTag);
				}
			}
		}


		/// <summary>
		/// Rebuilds the owned-design list from the reply, skipping entries ParseDesign returns as
		/// null. Designs tagged "_maze_in_progress" are re-typed as maze challenges and saved.
		/// Clearing _parsingOwnedDesigns at the end signals that parsing is done.
		/// </summary>
		void ProcessOwnedDesigns(Dictionary<string, object>[] aDesigns)
		{
			_ownedDesigns.Clear();

			foreach (var d in aDesigns)
			{
				DesignInfo design = ParseDesign(d);

				if(design != null)
				{
					_ownedDesigns.Add(design);

					if(design.tagDatas.Exists(x => x.text == "_maze_in_progress"))
					{
						design.challengeType = (int)Challenge.ChallengeType.maze;
						design.SaveMetadata(true);
					}
				}
			}

			_parsingOwnedDesigns = false;
		}


		/// <summary>
		/// Converts queued meshes of one group per call: the group of the first entry in
		/// meshesToConvert. Entries of other groups are skipped and left for later calls.
		/// </summary>
		void ProcessMeshes()
		{
			string currentGroupID = null;
			foreach (var c2m in meshesToConvert)
			{
				if (currentGroupID == null)
					currentGroupID = c2m.groupId;

				if (c2m.groupId != currentGroupID)
					continue;

				// The mesh geometry arrives as a base64 string and is decoded into the mesh's base
				// data.
				byte[] buffer = Convert.FromBase64String(c2m.bufferString);

				c2m.dataModelMesh.DoDeserializeBase(buffer);
				// When the drawer data was missing meshes, drawer membership is restored from the
				// saved drawer id sets.
				if (c2m.bMissingMeshesInDrawer)
				{
					if (meshInDrawerIDs.Contains(c2m.dataModelMesh.uniqueID))
						c2m.dataModelMesh.isInDrawer = true;
					if (meshInVoxelDrawerIDs.Contains(c2m.dataModelMesh.uniqueID))
						c2m.dataModelMesh.isInVoxelDrawer = true;
				}
				c2m.dataModelMesh.Save(true, true, false, false, false);

				// On low-memory devices, hero-head meshes loaded this way drop their base data
				// once saved.
				if (c2m.dataModelMesh.meshType == global::DataModel.MeshType.HeroHead && c2m.bMissingMeshesInDrawer && PerfManager.Instance.IsLowMemoryDevice())
					c2m.dataModelMesh.ClearBaseData();
				MeshManager.Instance.AddMeshData(c2m.dataModelMesh);

				// complete marks the entry as processed, and the group id added below marks its
				// group as ready.
				c2m.complete = true;
			}
			meshGroupsReadyToProcess.Add(currentGroupID);
		}


		/// <summary>
		/// Applies top designs and related meshes for the shape explorer's current selection. The
		/// reply's target mesh id, pack id or internal category must match the current selection,
		/// or the reply is dropped as stale; pack and category targets set isPack.
		/// </summary>
		void GetMeshTopDesignsAndRelatedReply(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] != 0)
			{
				bool isPack = false;
				if (aData.ContainsKey("targetMeshId"))
				{
					if ((string)aData["targetMeshId"] != ShapeExplorer.Instance.SelectedMeshId)
						return;
				}
				else if (aData.ContainsKey("targetPackId"))
				{
					isPack = true;
					if (int.Parse((string)aData["targetPackId"]) != ShapeExplorer.Instance.SelectedPackId)
						return;
				}
				else if (aData.ContainsKey("targetInternalCategory"))
				{
					isPack = true;
					if ((string)aData["targetInternalCategory"] != ShapeExplorer.Instance.SelectedPackCategory)
						return;
				}

				int index = 0;
				if (aData.ContainsKey("topDesigns"))
				{
					Dictionary<string, object>[] designList = (Dictionary<string, object>[])aData["topDesigns"];

					// ParseDesigns is a coroutine, and its callback places designs into slots by
					// advancing the captured index.
					StartCoroutine(ParseDesigns(designList, delegate(List<DesignInfo> aMatchingDesigns)
					{
						foreach (DesignInfo d in aMatchingDesigns)
						{
							ShapeExplorer.Instance.SetTopDesign(index, d, isPack);
							index++;
						}
					}));
				}

				// Slots from index onward are cleared, using the value index holds when this line
				// runs.
				if (index < ShapeExplorer.Instance.shapeInfoTopDesigns.Length)
				{
					for (int i = index; i < ShapeExplorer.Instance.shapeInfoTopDesigns.Length; i++)
						ShapeExplorer.Instance.SetTopDesign(i, null, isPack);
				}

				if (aData.ContainsKey("relatedMeshes"))
				{
					// Note we use the same method as we use for basicMeshInfo because it includes the related meshes.
					GetBasicMeshInfoReply(aData);
				}
				else
				{
					// Without related meshes, every related-mesh panel shows its no-result object.
					for (int i = 0; i < ShapeExplorer.Instance.onDragShapeRelatedMeshes.Length; i++)
					{
						ShapeExplorer.Instance.onDragShapeRelatedMeshes[i].noResultObject.SetActive(true);
					}
				}
			}
		}

		/// <summary>
		/// Waits each frame until local meshes finish loading, then applies the login mesh info so
		/// it finds the loaded meshes.
		/// </summary>
		private IEnumerator GetMeshInfoOnLoginReply(Dictionary<string, object> aData)  
		{

			while (MakerAssets.Instance.isLoadingLocalMeshes)
			{
				yield return null;
			}

		
			GetBasicMeshInfoReply(aData);
		}

		/// <summary>
		/// Stores downloaded mesh geometry and finishes any pending action that waited on it. When
		/// the importer panel is waiting for this UID, an unknown mesh is built from the reply; a
		/// known one becomes the importer's current mesh.
		/// </summary>
		void GetMeshDataReply(Dictionary<string, object> aData)
		{
			if ((int)aData["result"] != 0)
			{
				string uid = (string)aData["MeshUID"];
				DataModelMesh theMesh = MeshManager.Instance.GetMeshData(uid);
				if (MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.IsWaitingOnMesh(uid))
				{
					if (theMesh == null)
					{
						theMesh = MeshImporter.Instance.DataModelMeshFromData(uid, aData);
					}
					else
						MeshImporter.Instance.CurrentMesh = theMesh;
				}

				if (theMesh != null)
				{
					byte[] buffer = Convert.FromBase64String((string)aData["encode"]);

					// The key's presence, not its value, marks the mesh as a connected component.
					bool isConnectedComponent = aData.ContainsKey("isConnectedComponent");
					theMesh.isConnectedComponent = isConnectedComponent;
					theMesh.DoDeserializeBase(buffer);

					// The modification date is read as UTC and converted to local time, or set to
					// now when unparseable.
					if (DateTime.TryParse((string)aData["ModificationDate"], out theMesh.modificationDate))
					{
						theMesh.modificationDate = DateTime.SpecifyKind(theMesh.modificationDate, DateTimeKind.Utc).ToLocalTime();
					}
					else
						theMesh.modificationDate = DateTime.Now;

					// For hero-head meshes not flagged by the server, a single-component test runs
					// on the polygon indices when present, otherwise on the triangles; a
					// single-component mesh other than the note mesh gets a smooth split mesh.
					if(!isConnectedComponent && theMesh.meshType == global::DataModel.MeshType.HeroHead)
					{
						bool isSingleConnectedComponent = false;

						if(theMesh.polygonIndices != null && theMesh.polygonIndices.Count > 0)
						{
							isSingleConnectedComponent = MCut_Dotnet.MCutController.Instance.IsSingleConnectedComponent_Polygon(theMesh.vertices, theMesh.polygonIndices);
						}
						else
						{
							isSingleConnectedComponent = MCut_Dotnet.MCutController.Instance.IsSingleConnectedComponent_Triangulated(theMesh.vertices, theMesh.triangles);
						}

						isConnectedComponent = isSingleConnectedComponent;

						if(isConnectedComponent && theMesh.uniqueID != (AnnotationsManager.Instance.noteMeshUid))
						{
							theMesh.GenerateSmoothSplitMesh();
						}
					}

					theMesh.Save(true, true, false, false, isConnectedComponent);
					theMesh.OnMeshChanged();

					// If this mesh was waiting to be added to the open design, it goes into the
					// voxel world for voxel designs, otherwise it is added at the origin and
					// selected, and the pending UID is cleared.
					if (ShapeManager.Instance.shapeToAdd == uid && ShapeManager.Instance.GetDesign() != null)
					{
						if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
						{
							StartCoroutine(World.Instance.AddCapture(theMesh)); 
						}
						else
						{
							ShapeManager.Instance.AddAndSelectShape(Vector3.zero, uid, true, ShapeManager.Instance.shouldStackOnOtherShapes);
						}

						ShapeManager.Instance.shapeToAdd = "";
					}
				}
			}
			else
			{
				LanguageManager lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle50"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"),
						lm.GetTextValue("ButtonOk"),
				                                    null, "", PopupType.message);
			}

			// The receiver is notified in every outcome, success or failure; the reply must
			// contain a "receiver" key, and an inactive receiver is skipped.
			GameObject receiver = aData["receiver"] as GameObject;
			if (receiver && receiver.activeSelf)
			{
				receiver.SendMessage("OnMeshDataReceived", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
