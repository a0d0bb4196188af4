using SmartLocalization;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using DialogueNode = CyneRa.Legacy.Dialogue.DialogueNode;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Keeps the registered characters and drives the single shared dialogue box; only one
    /// character is treated as engaged at a time.
    /// </summary>
    public class MECharacterManager : MonoBehaviour, IMessageReplyHandler
    {
        public static MECharacterManager Instance;            //The main instance of this class

        public MECharacter trainingLabCharacter;        // Training Labs character (BrickBot)

        [Header("UI")] 
        public GameObject dialogueBox;
        public UILabel dialogueUsernameText;
        public UILabel dialogueTextLabel;
        public GameObject dialogueYesNoButtons;
        public UIGrid customButtonGrid;
        public GameObject customButtonPrefab;
        public Animator dialogueNextAnim;
        public AudioReader dialogueAudioReader;

        [HideInInspector]
        public Dictionary<string, object>[] CachedMECharacters;

        public bool IsDialogueVisible
        {
            get { return dialogueBox.activeSelf; }
        }

        /// <summary>
        /// Store loading characters
        /// </summary>
        private List<MECharacter> _characters = new List<MECharacter>();        //The MECharacters

        //Initialise the singleton
        void Awake()
        {
            Instance = this;
            _typewriter = dialogueTextLabel.GetComponent<TypewriterEffect>();
            _typewriter.onFinished.Add(new EventDelegate(TypewriterFinished));
        }

        // Register character to manager
	    public string RegisterCharacter(MECharacter meCharacter)
        {
            // The GUID is returned for the caller to keep; lookups by GUID go through the
            // character's own guid field.
            string guid = SocialManager.Instance.GenerateGUID();
	        _characters.Add(meCharacter);
	        return guid;
        }

        // Unregister character from manager
        public void UnregisterCharacter(MECharacter meCharacter)
        {
	        _characters.Remove(meCharacter);
        }

        // Get MECharacter with guid, guid provided by SocialManager.Instance.GenerateGUID
        // guid used to identify callback class
        public MECharacter GetCharacterByGUID(string guid)
        {
	        return _characters.Where(x => x.guid == guid).FirstOrDefault();
        }

        // Check if a avatar is loading to a character in Training Labs
        public bool IsLoadingAvatar(string avatarUid)
        {
	        return _characters.Where(x => x.lookUid == avatarUid).FirstOrDefault() != null;
        }

        // Callback for GetDesign in CharacterManager
        public void CharacterDataReceived(DesignInfo designInfo, string guid)
        {
	        // An unknown guid gives null and the next line throws.
	        MECharacter meCharacter = GetCharacterByGUID(guid);

	        meCharacter.username = designInfo.authorName;
	        meCharacter.LoadDataOnAvatar(designInfo);            //Load the design onto the avatar
        }

        /// <summary>
        /// Is there a character on the screen with given uid?
        /// (It checks directly and in the heroes' parts' design uids)
        /// </summary>
        /// <param name="uid">Design id</param>
        /// <returns></returns>
        public bool OnCharacter(string uid)
        {
	        foreach (MECharacter character in _characters)
	        {
		        if (character.lookUid == uid)
		        {
			        return true;
		        }
		        
		        if (!string.IsNullOrEmpty(character.lookUid))
		        {
			        DesignInfo characterDesign = DesignManager.Instance.GetDesign(character.lookUid);

			        if (characterDesign != null && characterDesign.heroData != null)
			        {
				        foreach (DataHeroPartSetup part in characterDesign.heroData.parts)
				        {
					        DataModelMesh partModel = MeshManager.Instance.GetMeshData(part.meshUID);

					        if (partModel != null && partModel.designUid == uid)
					        {
						        return true;
					        }
				        }
			        }
		        }
	        }

        	return false;
        }

        private TypewriterEffect _typewriter;

        /// <summary>
        /// Shows the node's choices only after the text finishes typing, so they cannot be clicked
        /// early.
        /// </summary>
        void TypewriterFinished()
        {
            if (_currentNode.nodeType == DialogueNode.NodeType.YesNo)
            {
                dialogueYesNoButtons.SetActive(true);
            }
            else if (_currentNode.nodeType == DialogueNode.NodeType.Buttons)
            {
                CreateCustomButtons();
            }
            else
            {
	            dialogueNextAnim.Play("idle");
            }
        }

        private void CreateCustomButtons()
        {
	        for (int i = 0; i < _currentNode.buttons.Length; i++)
	        {
		        GameObject buttonObj = NGUITools.AddChild(customButtonGrid.gameObject, customButtonPrefab);

		        // Get the label and set the text
		        string buttonLabel = _currentNode.buttons[i].label;
		        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
		        {
			        buttonLabel = ArabicSupport.ArabicFixer.Fix( buttonLabel, true );
		        }
		        buttonObj.GetComponentInChildren<UILabel>().text = buttonLabel;
		        
		        // Set the inner sprite colour
		        Color innerColour;
		        // Colours are stored without '#'; if parsing fails the colour is left at its
		        // default.
		        ColorUtility.TryParseHtmlString("#" + _currentNode.buttons[i].backgroundColour, out innerColour);
		        buttonObj.transform.Find("inner").GetComponent<UISprite>().color = innerColour;
		        
		        // Set the icon
		        UISprite icon = buttonObj.transform.Find("icon").GetComponent<UISprite>();
		        icon.spriteName = _currentNode.buttons[i].iconName;
				icon.width = _currentNode.buttons[i].iconWidth;
				icon.height = _currentNode.buttons[i].iconHeight;
		        
		        // Add custom method
		        EventDelegate clickedMethod = new EventDelegate();
		        clickedMethod.target = this;
		        clickedMethod.methodName = "CustomButtonPressed";
		        clickedMethod.parameters[0].value = _currentNode.buttons[i];
		        buttonObj.GetComponent<UIButton>().onClick.Add(clickedMethod);
	        }

	        customButtonGrid.Reposition();
        }

        public void CustomButtonPressed(DialogueNode.Button customButton)
        {
	        // Clear the custom buttons
	        for (int i = customButtonGrid.transform.childCount - 1; i >= 0; i--)
	        {
		        Destroy(customButtonGrid.GetChild(i).gameObject);
	        }
	        
	        // Get current character
	        MECharacter c = GetEngagedCharacter();
	        
	        // Call any methods that we need to
	        if (!string.IsNullOrEmpty(customButton.callbackTarget))
	        {
		        // Both the target object and the message are data driven; a missing object throws
		        // here.
		        GameObject.Find(customButton.callbackTarget).SendMessage(customButton.callback);
	        }
	        
	        // End the dialogue if the index is 0
	        if (_currentNode.nextIndexes[customButton.index] == 0)
	        {
		        c.Disengage();
	        }
	        else
	        {
		        SpeakWithCharacter(c, c.activeDialogue.CustomButtonPressed(customButton));
	        }
        }

        public void HandleReplies(Dictionary<string, object> aData)
        {
            if ( ((string)aData["request_type"]) == "GetUserInfo")
            {
                if (!aData.ContainsKey("UserUID"))
                {
                    return;
                }

                // Parsed but never used; a non-numeric UserUID still throws here.
                int userUIdint = int.Parse((string)aData["UserUID"]);
                string guid = (string)aData["clientData"];
		        MECharacter meCharacter = GetCharacterByGUID(guid);

		        if (meCharacter == null)
                {
                    Debug.LogError("Failed to get MECharacter for guid " + guid);
                    return;
                }

                // result 0 is a failed lookup; the character falls back to a default name and
                // finishes loading.
                if (((int)aData["result"]) == 0)     //If the success is true, then do the following
                {
                    meCharacter.username = "Maker";
                    meCharacter.FullyLoaded();
                    return;
                }
                else
                {
                    string username = (string)aData["UserName"];

                    // MaxValue stands for an unknown update time when the field is missing or
                    // unparseable.
                    DateTime heroUpdatedAt = DateTime.MaxValue;
                    if (aData.ContainsKey("heroUpdatedAt"))
                    {
                        DateTime parsedUpdatedAt;
                        if (DateTime.TryParse((string)aData["heroUpdatedAt"], out parsedUpdatedAt))
                        {
                            heroUpdatedAt = DateTime.SpecifyKind(parsedUpdatedAt, DateTimeKind.Utc);
                        }
                    }
                    
                    // Always true here because result 0 already returned, so the popup branch is
                    // never reached.
                    if (((int)aData["result"]) != 0) //if there is a profile
                    {
                        string heroUID = (string)aData["heroUID"];
                        if (heroUID != string.Empty)                        //If there is an active hero design
                        {
                            meCharacter.PreviewAvatarDesign(heroUID, username, heroUpdatedAt);
                        }
                    }
                    else
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null);
                    }
                }
            }
        }

        public void ClearCharacters()
        {
	        foreach (MECharacter character in _characters)
	        {
		        character.Reset();
	        }
        }
        
        /// <summary>
        /// Disengage all characters and destroy camera etc.
        /// </summary>
        public void DisengageAll(bool instant = false)
        {
	        MECharacter engagedCharacter = GetEngagedCharacter();

	        if (engagedCharacter != null)
	        {
		        engagedCharacter.Disengage(instant);
	        }
        }

        /***********************************************************************
         * Dialogue Methods
         ***********************************************************************/

        /// <summary>
        /// Update an individual character to relay the given dialogue text 
        /// I.E. Like a subtitle update
        /// </summary>
        /// <param name="c">MECharacter that is to speak</param>
        /// <param name="node">Dialogue node to display</param>
        public void SpeakWithCharacter(MECharacter c, DialogueNode node)
        {
            dialogueUsernameText.text = c.username;                 //Set the character's username

            // Play the animation if requested
            if (string.IsNullOrEmpty(node.animName))
            {
                c.PlayAnimation("Talking");
            }
            else
            {
	            // animAll plays on every character in the scene and schedules no return to Idle.
	            if (node.animAll)
	            {
		            MECharacter[] allCharacters = GameObject.FindObjectsOfType<MECharacter>();

		            foreach (MECharacter _c in allCharacters)
		            {
			            _c.PlayAnimation(node.animName);
		            }
	            }
	            else
	            {
		            c.PlayAnimation(node.animName);
		            
		            if (_resetAnimCoroutine != null)
		            {
			            StopCoroutine(_resetAnimCoroutine);
		            }
		            
		            // Only one reset timer runs; a new line cancels the previous one so an older
		            // timer cannot cut the new animation short.
		            _resetAnimCoroutine = StopAnimIn(1.5f, c);

		            StartCoroutine(_resetAnimCoroutine);
	            }
            }
            
            // Unlock building
            if (node.unlockValue > -1)
            {
		        Onboarding.Instance.UnlockBuilding(node.unlockValue);
            }
            
            // Typwriter effect end the prev coroutine
            if (_typewriter.isActive)
            {
	            _typewriter.Finish(); // fix for dotting running in the background
            }

            // Set current node (before the typewriter restarts: its reset reports the end of the empty text at once)
            _currentNode = node;

            string text = node.text;

            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
            {
	            // The unfixed text is kept before ArabicFixer reshapes it.
	            _typewriter.unfixedText = text;
	            text = ArabicSupport.ArabicFixer.Fix( text, true );
            }
            
            // If the dialogue box is active already (Hopefully text is being displayed) then force a refresh
            if (dialogueTextLabel.gameObject.activeInHierarchy)
            {
            	// Clearing and resetting twice while visible forces the typewriter to restart even
            	// when the new text equals the old.
            	dialogueTextLabel.text = "";
            	_typewriter.ResetToBeginning();
                dialogueTextLabel.text = text;
                _typewriter.ResetToBeginning();
            }
            else            // Set the dialogue box speech 
            {
                _typewriter.ResetToBeginning();
                dialogueTextLabel.text = text;
            }
            
            // Clear the custom buttons
            for (int i = customButtonGrid.transform.childCount - 1; i >= 0; i--)
            {
	            Destroy(customButtonGrid.GetChild(i).gameObject);
            }
            
            // Hide yes no buttons
            dialogueYesNoButtons.SetActive(false);
            
            // Add speech when typing. Remove spaces from username
            dialogueAudioReader.Reset();
            if (!string.IsNullOrEmpty(c.username))
            {
	            // Voice is chosen by the username with spaces removed; no username means silent
	            // typing.
	            string charName = c.username.Replace(" ", "");
	            CharacterVoice.SpeakWhileTyping(c.gameObject, _typewriter, charName, false, 0.1f);
            }

            //Turn on the dialogue box if it's not already on
            if (!dialogueBox.activeSelf)
            {
                dialogueBox.transform.localScale = new Vector3(1, 0, 1);
                dialogueBox.SetActive(true);
                iTween.ScaleTo(dialogueBox, iTween.Hash("y", 1f, "time", 0.75f, "easetype", "easeOutBack"));
            }
        }
        
        /// <summary>
        /// Movement and agent are off during the reparent so the agent does not pull the character
        /// back; they are turned on again only if withMovement.
        /// </summary>
        public void SetCharacterParent(MECharacter character, Transform parent, bool withMovement = false)
        {
	        if (character == trainingLabCharacter)
	        {
		        // BrickBot is shown only under the challenge character parents, and its visibility
		        // is left alone while onboarding is active.
		        if (parent == ChallengeManager.Instance.advancedCharacterParent ||
		            parent == ChallengeManager.Instance.videoCharacterParent ||
		            parent == ChallengeManager.Instance.challengePathCharacterParent)
		        {
			        if (!Onboarding.Instance.onboardingActive)
			        {
				        trainingLabCharacter.gameObject.SetActive(true);
			        }
		        }
		        else
		        {
			        if (!Onboarding.Instance.onboardingActive)
			        {
				        trainingLabCharacter.gameObject.SetActive(false);
			        }
		        }
	        }
	        
	        character.avatarMovement.enabled = false;
	        character.navMeshAgent.enabled = false;
	        
	        character.transform.parent = parent;
	        character.transform.localPosition = Vector3.zero;
	        character.transform.localRotation = Quaternion.identity;
	        character.transform.localScale = Vector3.one;
	        
	        DesignManager.Instance.SetLayerRecursively(character.gameObject, parent.gameObject.layer);
            
	        character.avatarMovement.enabled = withMovement;
	        character.navMeshAgent.enabled = withMovement;
        }
        
        private DialogueNode _currentNode;
        // Button Press Methods

        /// <summary>
        /// Stops loop animation from playing (Talking)
        /// </summary>
        /// <param name="time"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        System.Collections.IEnumerator StopAnimIn(float time, MECharacter c)
        {
            yield return new WaitForSeconds(time);
            c.anim.CrossFadeInFixedTime("Idle", 0.4f);
        }

        System.Collections.IEnumerator _resetAnimCoroutine;
        
        /// <summary>
        /// A tap while typing only finishes the text. Yes/No and button nodes ignore taps because a
        /// choice must be picked.
        /// </summary>
        public void DialogueBoxPressed()
        {
	        if (_typewriter.isActive)
	        {
		        _typewriter.Finish(true);
		        return;
	        }

	        MECharacter c = GetEngagedCharacter();
	        
	        if (c == null || c.activeDialogue == null || c.activeDialogue.CurrentNode == null)
	        {
		        return;
	        }
	        
	        switch (c.activeDialogue.CurrentNode.nodeType)
	        {
		        case DialogueNode.NodeType.YesNo:
		        case DialogueNode.NodeType.Buttons:
			        // Do nothing -- you either click yes or no or a custom button
			        break;
		        case DialogueNode.NodeType.End:
			        c.Disengage();
			        break;
		        default:
			        //Erase the old text and hurry up
			        dialogueNextAnim.Play("press");
			        SpeakWithCharacter(c, c.activeDialogue.PositivePressed());
			        break;
	        }
        }

        public void ReceivedDialogue(string dialogueFilename, string text)
        {
            // Dialogue files are keyed as fileName_userId; an engaged character keeps its current
            // dialogue.
            MECharacter character = _characters.Where(x => x.dialogueFileName + "_" + x.userId == dialogueFilename).FirstOrDefault();

            if (character != null && !character.IsEngaged)
            {
                character.BuildDialogues(text);
            }
        }

        public void SpeechNegativePressed()
        {
            // Assumes an engaged character; none gives null and throws.
            MECharacter c = GetEngagedCharacter();
            SpeakWithCharacter(c, c.activeDialogue.NegativePressed());     //Update the characters speech to the given -no- txt
        }

        public void SpeechPositivePressed()
        {
	        if (_typewriter.isActive)
	        {
		        _typewriter.Finish();
	        }

            MECharacter c = GetEngagedCharacter();
	        
	        if (c.activeDialogue.CurrentNode.nodeType == DialogueNode.NodeType.End)
	        {
		        c.Disengage();
		        return;
	        }

            SpeakWithCharacter(c, c.activeDialogue.PositivePressed());      //Update the characters speech to the given -yes- txt
        }
        
        // Return engaged character
        private MECharacter GetEngagedCharacter()
        {
	        return _characters.Where(x => x.IsEngaged).FirstOrDefault();
        }

        //Hides the speech window and does any closing animations
        public void HideSpeech(bool instant = false)
        {
            // Instant close collapses to zero height at once; otherwise HideSpeechComplete
            // deactivates the box after the 0.5 s tween.
            if (instant)
            {
	            dialogueBox.transform.localScale = new Vector3(1f, 0f, 1f);
		        dialogueBox.SetActive(false);
            }
            else
            {
	            iTween.ScaleTo(dialogueBox, iTween.Hash("y", 0f, "time", 0.5f, "oncomplete", "HideSpeechComplete", "oncompletetarget", gameObject));
            }
	        dialogueNextAnim.Play("off");
	        dialogueYesNoButtons.SetActive(false);
	        
	        // Clear the custom buttons
	        for (int i = customButtonGrid.transform.childCount - 1; i >= 0; i--)
	        {
		        Destroy(customButtonGrid.GetChild(i).gameObject);
	        }
        }

        public void HideSpeechComplete()
		{
			dialogueBox.SetActive(false);
		}
    }
}
