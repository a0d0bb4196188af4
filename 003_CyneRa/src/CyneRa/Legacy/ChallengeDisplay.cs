/*
 * Shows a challenge's design on this object and starts that challenge. Setup takes the challenge
 * from ChallengeManager, or else asks SocialManager for it and receives the reply through
 * HandleReplies. Either path ends in SetupGotChallengeData, which picks the design to show and
 * requests the template design if it is not held. RunChallenge needs challenge to be set; it parks
 * the active GameKit as the paused game, leaves the editor, and opens the editor on the chosen
 * design.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class ChallengeDisplay : MonoBehaviour, IMessageReplyHandler
	{
		public DesignDisplay design;

		public Challenge challenge;

		public void Start()
		{
		}
		
		public void Setup(int challengeId)
		{
			challenge = ChallengeManager.Instance.GetChallengeById(challengeId);
			if (challenge == null)
			{
				// Until a reply is handled, challenge stays null, so RunChallenge must not be
				// called before then.
				SocialManager.Instance.GetCustomChallenge(challengeId, gameObject);
			}
			else
			{
				SetupGotChallengeData();
			}
		}

		public void HandleReplies(Dictionary<string, object> data)
		{
			// A nonzero result is treated as success; only the first entry of the "challenge"
			// array is parsed, for the challenge and then its user data.
			if ((int)data["result"] != 0)
			{
				Dictionary<string, object>[] challengeEntries = (Dictionary<string, object>[])data["challenge"];
				challenge = ChallengeManager.Instance.ParseChallenge(challengeEntries[0]);
				ChallengeManager.Instance.ParseUserChallenges(challengeEntries[0], challenge);
				SetupGotChallengeData();
			}
			else
			{
				Debug.LogError("CHALLENGE: Something went wrong with the load. Do something sane here pls?");
			}
		}

		private void SetupGotChallengeData()
		{
			string designUid = "";
			if (design == null)
			{
				design = base.gameObject.AddComponent<DesignDisplay>();
			}
			
			// earliest ends up holding the newest modificationDate seen, so the loop keeps the
			// most recently modified owned design linked to this challenge that is not the
			// template itself.
			System.DateTime earliest = System.DateTime.MinValue;
			foreach (DesignInfo ownedDesign in DesignManager.Instance.ownedDesigns.Values)
			{
				if (ownedDesign.linkedId == challenge.id && ownedDesign.modificationDate > earliest && ownedDesign.globalUID != challenge.templateDesignUID)
				{
					designUid = ownedDesign.globalUID;
					earliest = ownedDesign.modificationDate;
				}
			}
			// Type 0 challenges show the template, replacing any owned design found above.
			if ((int)challenge.challengeType == 0)
			{
				designUid = challenge.templateDesignUID;
			}
			if (!string.IsNullOrEmpty(designUid))
			{
				design.DisplayDesign(designUid, System.DateTime.MinValue, -1, userPopup: false, null, waitForOwnedDesigns: true, enableCollision: true);
			}
			// When the template is neither shown nor held locally, a preview fetch is started so
			// that RunChallenge's template branch can later find it.
			if (designUid != challenge.templateDesignUID && DesignManager.Instance.GetDesign(challenge.templateDesignUID) == null)
			{
				DesignManager.Instance.StartCoroutine(SocialManager.Instance.PreviewDesign(challenge.templateDesignUID, System.DateTime.MaxValue, HandleSocialEvents.Instance.gameObject, true, false, null));
			}
		}

		public void RunChallenge(bool forceTemplate = false)
		{
			// The template branch below needs the template to be held locally; until its fetch
			// has finished, nothing is torn down.
			if ((int)challenge.challengeType != 0 && (forceTemplate || design.displayedDesign == null || design.displayedDesign.globalUID == challenge.templateDesignUID) && challenge.templateDesignUID != "" && DesignManager.Instance.GetDesign(challenge.templateDesignUID) == null)
			{
				Debug.LogWarning("CHALLENGE: Template design is not loaded yet.");
				return;
			}
			if (Singleton<World>.Instance)
			{
				Singleton<World>.Instance.isActive = false;
			}
			GameKit gameKit = GameMaker.Instance.ActiveGame as GameKit;
			gameKit.startingChallenge = true;
			// The game is set inactive and moved to PausedGame, with the avatar's position kept,
			// before the editor is left and its items cleared.
			GameMaker.Instance.SetState(GameState.Inactive);
			GameMaker.Instance.PausedGame = gameKit;
			GameMaker.Instance.pauseLocation = gameKit.avatar.transform.position;
			GameMaker.Instance.ActiveGame = null;
			DesignManager.Instance.LeaveEditor(false);
			gameKit.ClearItemObjects();
			gameKit.ClearItemDisplays();
			if ((int)challenge.challengeType == 0)
			{
				ChallengeManager.Instance.ChallengeActionButtonPressed(null, challenge, goAheadWithDummy: false);
			}
			else if (!forceTemplate && design.displayedDesign != null && design.displayedDesign.globalUID != challenge.templateDesignUID)
			{
				ChallengeManager.Instance.activeChallenge = challenge;
				DesignManager.Instance.selectedDesign = design.displayedDesign;
				DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.normal;
				DesignManager.Instance.StartGoToEditor("Edit", null, false, design.displayedDesign.designType);
			}
			else if (challenge.templateDesignUID != "")
			{
				ChallengeManager.Instance.activeChallenge = challenge;
				DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.matchReplay;
				DesignInfo templateDesign = DesignManager.Instance.GetDesign(challenge.templateDesignUID);
				ReplayManager.Instance.SetupReplay(templateDesign.globalUID);
				DesignManager.Instance.StartGoToEditor("Create", null, false, templateDesign.designType);
			}
			else
			{
				ChallengeManager.Instance.activeChallenge = challenge;
				DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.normal;
				DesignManager.Instance.StartGoToEditor("Create", null, false, EnuDesignType.Shaper);
			}
			// startingChallenge is true only during this handoff.
			gameKit.startingChallenge = false;
		}
	}
}
