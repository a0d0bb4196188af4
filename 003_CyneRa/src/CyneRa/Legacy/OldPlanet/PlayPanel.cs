/*
 * Drives the slide-in side panel for a selected placed planet item. UpdateData shows a character
 * or design section and rebuilds one button per item state. Those buttons feed the selected-state
 * and add-action sub-panels. Character controls rewrite the item's script atoms through
 * PlanetManager and can record movement with a countdown and a GhostRecorder. Most handlers read
 * PlanetManager.Instance.selectedPlacedItem.Value, so an item must be selected before they are
 * called. Sub-panels slide in to negative subPanelsOffScreenX and back out to positive
 * subPanelsOffScreenX; the main panel moves between onScreenX and offScreenX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy.MiniGameKit;
using CyneRa.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EventType = CyneRa.Legacy.MiniGameKit.EventType;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlayPanel : MonoBehaviour
    {
        /// <summary>
        /// Anchored x positions used by the slide tweens; sub-panels use the negated value when
        /// sliding in and the positive value when sliding out.
        /// </summary>
        public float onScreenX = 60, offScreenX = 320, subPanelsOffScreenX = 460;
        public RectTransform overviewPanelRectTransform;
        public float slideDuration;
        public GridLayoutGroup stateParent;
        public GameObject statePrefab;
        public RectTransform selectedItemMask, selectedItemImage, canvasRectTransform;
        public Animator selectedItemIconAnim;
        public TextMeshProUGUI selectedItemIconLabel;
        public Image selectedItemIconImage;
        public UIGradient selectedItemIconCircleGradient;
        public SelectedIconType[] selectedIconTypes;

        private List<StateButton> _stateButtons = new List<StateButton>();

        /// <summary>
        /// Set when a state button is clicked and reset to null by BackFromSelectedPanel, so null
        /// means no state sub-panel is open.
        /// </summary>
        public ItemState selectedItemState { get; private set; }

        #region Selected Item Panel

        [Header("Selected Item Panel")]
        public RectTransform selectedPanelRectTransform;

        public TextMeshProUGUI selectedTitleLabel, selectedDescriptionLabel;
        public Image selectedTitleBar;
        public GameObject actionPrefab;
        public PlayActionGroup onStateStartActionGroup, checkStateTransitionActionGroup;
        private PlayActionGroup _selectedActionGroup;

        #endregion

        #region Choice Panel

        [Header("Choice Panel")] public RectTransform choiceRectTransform;
        public VerticalLayoutGroup choiceLayoutParent;
        public GameObject choiceItemPrefab, recordingPanel;

        #endregion

        #region Add Action Panel

        [Header("Add Action Panel")]
        public RectTransform actionPanelRectTransform;

        public VerticalLayoutGroup addActionParent;
        public ActionColourScheme[] actionColourSchemes;

        [Serializable]
        public struct ActionColourScheme
        {
            public Color bgColour;
            public Color linesColour;
            public Color textColour;
        }

        #endregion

        #region Character

        [Header("Character")]
        public GameObject characterItemRoot;

        public TMP_InputField characterNameInput;
        public RectTransform characterLookButtonParent;
        public GameObject characterLookButtonPrefab;
        public TMP_InputField dialogueInput;
        public GameObject clearDialogueButton;
        public int numLooksToDisplay;
        public GameObject setAnimationObject;
        public TextMeshProUGUI setAnimationText;

        #endregion

        #region Design

        [Header("Design")]
        public GameObject designItemRoot;

        public DesignInfoPanel designInfoPanel;

        #endregion

        /// <summary>
        /// Stored by UpdateData and written by NameUpdated, so a name edit changes the item data
        /// that was last passed to UpdateData.
        /// </summary>
        private Item _selectedItemData;

  

        /// <summary>
        /// Both roots are hidden first, so at most one section is visible: the character root for
        /// characters, the design root for designs, and neither for any other type. States are
        /// rebuilt for every type. For designs, itemObject must have a DesignDisplay among its
        /// children.
        /// </summary>
        public void UpdateData(Item itemData, GameObject itemObject)
        {
            characterItemRoot.SetActive(false);
            designItemRoot.SetActive(false);
            if (itemData.itemType == ItemType.Character)
            {
                characterItemRoot.SetActive(true);
                characterNameInput.text = itemData.name;
                LoadLooks();
                dialogueInput.text = PlanetManager.Instance.planetMaker.GetDialogueForItem(itemData);
                string itemAnim = PlanetManager.Instance.planetMaker.GetAnimationForItem(itemData);
                setAnimationText.text = itemAnim;
                setAnimationObject.SetActive(!string.IsNullOrEmpty(itemAnim));
                SetIconHeader(itemData.itemType, itemObject);

            }

            else if (itemData.itemType == ItemType.Design)
            {
                designItemRoot.SetActive(true);
                var designInfo = itemObject.GetComponentInChildren<DesignDisplay>().displayedDesign;
                designInfoPanel.SetData(designInfo);
            }
            CreateStates(itemData);
            _selectedItemData = itemData;
        }

        #region IconHeader

        [Serializable]
        public struct SelectedIconType
        {
            public ItemType itemType;
            public string title;
            public Color[] circleColours;
            public Sprite iconImage;
        }
        
        /// <summary>
        /// Takes the first SelectedIconType entry whose itemType matches and uses its first two
        /// circle colours as the gradient ends. The icon sprite is then set to its native size.
        /// </summary>
        private void SetIconHeader(ItemType itemType, GameObject itemObject)
        {
            var typeData = selectedIconTypes.Where(x => x.itemType == itemType).FirstOrDefault();
            selectedItemIconCircleGradient.m_color1 = typeData.circleColours[0];
            selectedItemIconCircleGradient.m_color2 = typeData.circleColours[1];
            selectedItemIconLabel.text = typeData.title;
            selectedItemIconImage.sprite = typeData.iconImage;
            selectedItemIconImage.SetNativeSize();
            
        }
        #endregion

        #region Panel Control

        /// <summary>
        /// The ease overshoots before settling, and the item icon's "show" animation is played only
        /// after the tween completes.
        /// </summary>
        public void SlideIn()
        {
            overviewPanelRectTransform.DOAnchorPos(new Vector2(onScreenX, 0), slideDuration).SetEase(Ease.OutBack).OnComplete(ShowItemIcon);
        }

        /// <summary>
        /// The "hide" animation starts at once, without waiting for the tween. The slide takes half
        /// of slideDuration, and SetUpdate(true) makes the tween ignore Time.timeScale.
        /// </summary>
        public void SlideOut()
        {
            selectedItemIconAnim.Play("hide");
            overviewPanelRectTransform.DOAnchorPos(new Vector2(offScreenX, 0), slideDuration / 2)
                .SetUpdate(true);
        }

        /// <summary>
        /// Used for the selected-state, add-action and choice panels, which share the same
        /// on-screen and off-screen positions.
        /// </summary>
        public void SlideInSubPanel(RectTransform rt)
        {
            rt.DOAnchorPos(new Vector2(-subPanelsOffScreenX, 0), slideDuration).SetEase(Ease.OutBack);
        }

        public void SlideOutSubPanel(RectTransform rt)
        {
            rt.DOAnchorPos(new Vector2(subPanelsOffScreenX, 0), slideDuration / 2)
                .SetUpdate(true);
        }

        private void ShowItemIcon()
        {
            selectedItemIconAnim.Play("show");
        }

        #endregion

        #region States

        /// <summary>
        /// Existing buttons are removed first, so repeated calls do not stack. A null state list
        /// leaves the grid empty.
        /// </summary>
        private void CreateStates(Item itemData)
        {
            ClearStates();
            if (itemData.itemStates != null)
            {
                for (int i = 0; i < itemData.itemStates.Count; i++)
                {
                    ItemState state = itemData.itemStates[i];
                    GameObject stateObject = Instantiate(statePrefab, stateParent.transform);
                    StateButton stateButton = stateObject.GetComponent<StateButton>();
                    stateButton.titleText.text = state.title;
                    stateButton.descriptionText.text = state.description;
                    // A missing colour is replaced in the item's own state object, so the default
                    // stays on the data after this call.
                    if (state.colour == null)
                    {
                        state.colour = new SerializableColor(0, 200, 200, 255);
                    }

                    stateButton.titleBar.color = state.colour.SerializableColorToColor32();
                    // state and stateObject are locals declared inside the loop, so each listener
                    // captures its own iteration's state rather than the last one.
                    stateButton.GetComponent<Button>().onClick.AddListener(() => { SelectedState(state, stateObject); });
                    _stateButtons.Add(stateButton);
                }
            }
        }

        /// <summary>
        /// Both action groups get the same state, one for state-start commands and one for
        /// transition checks. The state is stored last, after the panel has been filled.
        /// </summary>
        private void SelectedState(ItemState state, GameObject stateObject)
        {
            SlideInSubPanel(selectedPanelRectTransform);

            selectedTitleLabel.text = state.title;
            selectedDescriptionLabel.text = state.description;
            selectedTitleBar.color = state.colour.SerializableColorToColor32();
            onStateStartActionGroup.LoadCommands(state);
            checkStateTransitionActionGroup.LoadCommands(state);
            selectedItemState = state;
        }


        private void GrowSelectedPanelFromState(GameObject stateObject)
        {
            selectedItemImage.transform.parent = selectedItemMask.transform.parent;
            Vector3[] corners = new Vector3[4];
            stateObject.GetComponent<RectTransform>().GetWorldCorners(corners);
            Vector3[] localCorners = new Vector3[4];
            for (int i = 0; i < corners.Length; i++)
            {
                localCorners[i] = canvasRectTransform.InverseTransformPoint(corners[i]);
                localCorners[i].x -= overviewPanelRectTransform.anchoredPosition.x;
            }

            Vector2 newCenter = new Vector2(localCorners[0].x + (localCorners[0].x.AbsoluteDifference(localCorners[2].x) / 2),
                localCorners[0].y + (localCorners[0].y.AbsoluteDifference(localCorners[1].y) / 2));
            selectedItemMask.anchoredPosition = newCenter;
            selectedItemMask.sizeDelta = Vector2.one;
            selectedItemImage.transform.parent = selectedItemMask.transform;
            selectedItemImage.anchorMin = new Vector2(0, 0);
            selectedItemImage.anchorMax = new Vector2(1, 1);
            selectedItemImage.pivot = new Vector2(0.5f, 0.5f);
            selectedItemImage.SetRect(0, 0, 0, 0);
            selectedItemImage.gameObject.SetActive(true);
            selectedItemMask.anchorMin = new Vector2(0, 0);
            selectedItemMask.anchorMax = new Vector2(1, 1);
            selectedItemMask.SetRect(0, 0, 0, 0);
        }

        /// <summary>
        /// Every child under stateParent is destroyed, not only those recorded in _stateButtons,
        /// and the list is then emptied to match.
        /// </summary>
        private void ClearStates()
        {
            for (int i = stateParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(stateParent.transform.GetChild(i).gameObject);
            }

            _stateButtons.Clear();
        }

        /// <summary>
        /// Only the state reference is cleared; the action groups keep their loaded commands until
        /// the next state is selected.
        /// </summary>
        public void BackFromSelectedPanel()
        {
            SlideOutSubPanel(selectedPanelRectTransform);
            selectedItemState = null;
        }

        #endregion

        #region Actions


        /// <summary>
        /// The event name is matched against two literal strings. Any other name leaves the panel
        /// empty after ClearActions. colourSchemeCount starts at zero on every call, so the first
        /// entry always uses scheme 0.
        /// </summary>
        private void CreateActions(EventType eventType)
        {
            ClearActions();
            int colourSchemeCount = 0;
            if (eventType.name == "On State Start")
            {
                List<CommandType> commandTypes = new List<CommandType>();
                // Type-specific commands are added before the shared PlayCommandTypes, so they
                // appear at the top of the list. For example, a character gets
                // PlayCharacterCommandTypes followed by PlayCommandTypes.
                if (PlanetManager.Instance.selectedPlacedItem.Value.itemData.itemType == ItemType.Character)
                {
                    commandTypes.AddRange(Script.PlayCharacterCommandTypes);
                }
                else
                {
                    commandTypes.AddRange(Script.PlayNonCharacterCommandTypes);
                }

                commandTypes.AddRange(Script.PlayCommandTypes);
                foreach (CommandType commandType in commandTypes)
                {
                    GameObject action = Instantiate(actionPrefab, addActionParent.transform);
                    PlayActionDisplay display = action.GetComponent<PlayActionDisplay>();
                    display.SetCommand(commandType, PlayActionDisplay.DisplayState.Visual);
                    // Mathf.Repeat over Length cycles through every scheme; with 4 schemes the
                    // indices run 0,1,2,3,0,1.
                    int colourSchemeIndex = (int) Mathf.Repeat(colourSchemeCount, actionColourSchemes.Length);
                    display.SetColours(actionColourSchemes[colourSchemeIndex]);
                    display.titleText.text = commandType.name;
                    colourSchemeCount++;
                }
            }
            else if (eventType.name == "Check State Transition")
            {
                // Conditions do not depend on the item type; every entry in Script.ConditionTypes
                // is listed.
                foreach (ConditionType conditionType in Script.ConditionTypes)
                {
                    GameObject action = Instantiate(actionPrefab, addActionParent.transform);
                    PlayActionDisplay display = action.GetComponent<PlayActionDisplay>();
                    display.SetCondition(conditionType, PlayActionDisplay.DisplayState.Visual);
                    int colourSchemeIndex = (int) Mathf.Repeat(colourSchemeCount, actionColourSchemes.Length);
                    display.SetColours(actionColourSchemes[colourSchemeIndex]);
                    display.titleText.text = conditionType.name;
                    colourSchemeCount++;
                }
            }
        }

        private void ClearActions()
        {
            for (int i = addActionParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(addActionParent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// The list is rebuilt before the slide starts, so the panel never appears showing an older
        /// event's entries.
        /// </summary>
        public void OpenAddActionPanel(EventType eventType)
        {
            CreateActions(eventType);
            SlideInSubPanel(actionPanelRectTransform);
        }

        public void BackFromAddActionPanel()
        {
            SlideOutSubPanel(actionPanelRectTransform);
        }

        #endregion

        #region Character

        /// <summary>
        /// Set once and never reset here, so the look buttons are built on the first LoadLooks call
        /// and reused for every later character.
        /// </summary>
        private bool _looksLoaded;

        public void LoadLooks()
        {
            if (_looksLoaded)
            {
                return;
            }

            // Only owned designs of type HeroLook are offered.
            DesignInfo[] includedLooks = DesignManager.Instance.ownedDesigns.Values.Where(x =>
                x.designType == EnuDesignType.HeroLook).ToArray();
            // Makes at most numLooksToDisplay buttons. For example, with numLooksToDisplay 6 and 4
            // owned looks, iterations 4 and 5 fail the bounds check and only 4 buttons are made.
            for (int i = 0; i < numLooksToDisplay; i++)
            {
                if (i < includedLooks.Length)
                {
                    GameObject lookGO = Instantiate(characterLookButtonPrefab, characterLookButtonParent);
                    ButtonContainer container = lookGO.GetComponent<ButtonContainer>();
                    Texture2D lookImage = includedLooks[i].GetThumbnailSnapshot();
                    // A cached thumbnail is shown at once. Otherwise the loading indicator stays
                    // on and SocialManager.GetCoverPicture runs as a coroutine with this button's
                    // container.
                    if (lookImage != null)
                    {
                        container.iconImage.texture = lookImage;
                        container.iconImage.enabled = true;
                        container.loading.SetActive(false);
                    }
                    else
                    {
                        container.iconImage.enabled = false;
                        container.loading.SetActive(true);
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(includedLooks[i],
                            true, false, container.gameObject, "", -1));
                    }

                    // The uid is copied into a local because the lambda would otherwise capture
                    // the loop counter i. By the time a click happens, i would equal
                    // numLooksToDisplay.
                    var uid = includedLooks[i].globalUID;
                    lookGO.GetComponent<Button>().onClick.AddListener(() => ApplyLook(uid));
                }
            }

            _looksLoaded = true;
        }

        /// <summary>
        /// The trimmed name goes both to the stored item data and to the selected placed item's
        /// character username.
        /// </summary>
        public void NameUpdated()
        {
            _selectedItemData.name = characterNameInput.text.Trim();
            PlanetManager.Instance.selectedPlacedItem.Value.meCharacter.username = _selectedItemData.name;
        }

        public void ApplyLook(string uid)
        {
            PlanetManager.Instance.LoadLookOnSelectedCharacter(uid);
        }
        
        /// <summary>
        /// Builds a five-atom sequence: a distance condition with an integer and a float argument,
        /// followed by a say-on-press command with the trimmed dialogue text. The existing distance
        /// condition is cleared by name before the new atoms are appended to the selected item.
        /// </summary>
        public void DialogueInputUpdated()
        {
            List<DataModelGameKitAtom> atoms = new List<DataModelGameKitAtom>();
            atoms.Add(
                new DataModelGameKitAtom()
                {
                    type = DataModelGameKitDataType.condition,
                    str = Script.ConditionDistanceTo.name
                });
            atoms.Add(new DataModelGameKitAtom()
            {
                type = DataModelGameKitDataType.integer, str = "-1"
            });
            atoms.Add(new DataModelGameKitAtom()
            {
                type = DataModelGameKitDataType.@float, str = "6"
            });
            atoms.Add(
                new DataModelGameKitAtom()
                {
                    type = DataModelGameKitDataType.command, str = Script.CommandSayOnPress.name
                });
            atoms.Add(new DataModelGameKitAtom()
            {
                type = DataModelGameKitDataType.text, str = dialogueInput.text.Trim()
            });

            PlanetManager.Instance.ClearCondition(Script.ConditionDistanceTo.name);
            PlanetManager.Instance.AddAtomsToSelectedItem(atoms);
        }

        /// <summary>
        /// DialogueInputUpdated still runs after the field is emptied, so atoms with empty dialogue
        /// text are written rather than no atoms.
        /// </summary>
        public void ClearDialogue()
        {
            dialogueInput.text = string.Empty;
            DialogueInputUpdated();
        }

        /// <summary>
        /// Hides the panel, item buttons and avatar, and swaps the editor camera for the planet
        /// camera. Recording starts only when the 3-count countdown calls StartRecordingMovement.
        /// StopRecordingMovement undoes each of these steps.
        /// </summary>
        public void AddMovementClicked()
        {
            SlideOut();
            PlanetManager.Instance.selectedItemButtonRoot.SetActive(false);
            PlanetManager.Instance.avatar.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.editorShapesCamera.enabled = false;
            PlanetManager.Instance.cam.gameObject.SetActive(true);
            CountDownManager.Instance.StartCountDownFrom(3, StartRecordingMovement);
        }

        private Vector3 _startPos;
        private Quaternion _startRot;

        /// <summary>
        /// The start position and rotation are saved so StopRecordingMovement can put the item back
        /// where recording began.
        /// </summary>
        public void StartRecordingMovement()
        {
            _startPos = PlanetManager.Instance.selectedPlacedItem.Value.itemObject.transform.position;
            _startRot = PlanetManager.Instance.selectedPlacedItem.Value.itemObject.transform.rotation;
            GhostRecorder recorder = PlanetManager.Instance.selectedPlacedItem.Value.itemObject.GetComponent<GhostRecorder>();
            // A GhostRecorder is added only the first time. Its animator comes from the item's
            // children, and it is tagged with the item's id. Later recordings reuse that
            // component.
            if (recorder == null)
            {
                recorder = PlanetManager.Instance.selectedPlacedItem.Value.itemObject.AddComponent<GhostRecorder>();
                recorder.animator = PlanetManager.Instance.selectedPlacedItem.Value.itemObject.GetComponentInChildren<Animator>();
                recorder.rotationTransform = recorder.animator.transform;
                recorder.id = PlanetManager.Instance.selectedPlacedItem.Value.itemData.id;
            }

            // The animator is enabled before recording starts, and movement is enabled after it.
            // Playing "Normal" at 0 then resets the character's pose.
            PlanetManager.Instance.selectedPlacedItem.Value.planetMovement.anim.enabled = true;
            recorder.StartRecording();
            PlanetManager.Instance.selectedPlacedItem.Value.planetMovement.enabled = true;
            PlanetManager.Instance.selectedPlacedItem.Value.meCharacter.PlayAnimation("Normal", 0);
            recordingPanel.SetActive(true);
        }

        /// <summary>
        /// Assumes StartRecordingMovement has already run, since it fetches the GhostRecorder
        /// without a null check.
        /// </summary>
        public void StopRecordingMovement()
        {
            recordingPanel.SetActive(false);
            GhostRecorder recorder = PlanetManager.Instance.selectedPlacedItem.Value.itemObject.GetComponent<GhostRecorder>();
            recorder.StopRecording(true);
            PlanetManager.Instance.selectedPlacedItem.Value.planetMovement.enabled = false;
            // The item is moved back to its saved start only after recording has stopped and
            // movement has been disabled. The recorded path is then displayed.
            PlanetManager.Instance.selectedPlacedItem.Value.itemObject.transform.position = _startPos;
            PlanetManager.Instance.selectedPlacedItem.Value.itemObject.transform.rotation = _startRot;
            recorder.DisplayPath();
            string itemAnim = PlanetManager.Instance.planetMaker.GetAnimationForItem(PlanetManager.Instance.selectedPlacedItem.Value.itemData);
            // Shows the item's configured animation frame, or "Normal" when none is set.
            PlanetManager.Instance.selectedPlacedItem.Value.meCharacter.ShowAnimationFrame(String.IsNullOrEmpty(itemAnim) ? "Normal": itemAnim);
            SlideIn();
            PlanetManager.Instance.selectedItemButtonRoot.SetActive(true);
            PlanetManager.Instance.avatar.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.editorShapesCamera.enabled = true;
            PlanetManager.Instance.cam.gameObject.SetActive(false);
           
        }

        /// <summary>
        /// One choice button is made per name in PlanetMaker.characterAnimations. Background and
        /// text colours cycle through actionColourSchemes in the same way as the action list.
        /// CloseChoicePanel destroys these buttons again, which keeps repeated opens from
        /// duplicating them.
        /// </summary>
        public void AddAnimationClicked()
        {
            int buttonCount = 0;
            foreach (string anim in PlanetMaker.characterAnimations)
            {
                GameObject action = Instantiate(choiceItemPrefab, choiceLayoutParent.transform);
                action.GetComponentInChildren<TextMeshProUGUI>().text = anim;
                string animation = anim;
                action.GetComponent<Button>().onClick.AddListener(()
                    => SetCharacterAnimation(animation));
                int colourSchemeIndex = (int) Mathf.Repeat(buttonCount, actionColourSchemes.Length);
                action.GetComponent<Image>().color = actionColourSchemes[colourSchemeIndex].bgColour;
                action.GetComponentInChildren<TextMeshProUGUI>().color = actionColourSchemes[colourSchemeIndex].textColour;
                buttonCount++;
            }

            SlideInSubPanel(choiceRectTransform);
        }

        /// <summary>
        /// Writes three atoms: the state-start event, the play-animation command and the animation
        /// name. The previous play-animation command is cleared first. The label, the character
        /// preview and the choice panel are then updated to match.
        /// </summary>
        public void SetCharacterAnimation(string animation)
        {
            List<DataModelGameKitAtom> atoms = new List<DataModelGameKitAtom>();
            atoms.Add(
                new DataModelGameKitAtom()
                {
                    type = DataModelGameKitDataType.@event,
                    str = Script.OnStateStart.name
                });
            atoms.Add(new DataModelGameKitAtom()
            {
                type = DataModelGameKitDataType.command,
                str = Script.CommandPlayAnimation.name
            });
            atoms.Add(new DataModelGameKitAtom()
            {
                type = DataModelGameKitDataType.text, str = animation
            });
            PlanetManager.Instance.ClearCommand(Script.CommandPlayAnimation.name , 1);
            PlanetManager.Instance.AddAtomsToSelectedItem(atoms);
            setAnimationText.text = animation;
            setAnimationObject.SetActive(true);
            PlanetManager.Instance.selectedPlacedItem.Value.meCharacter.ShowAnimationFrame(animation);
            CloseChoicePanel();
        }

        /// <summary>
        /// Destroys every choice button before sliding the panel away, so AddAnimationClicked
        /// always starts from an empty list.
        /// </summary>
        public void CloseChoicePanel()
        {
            for (int i = choiceLayoutParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(choiceLayoutParent.transform.GetChild(i).gameObject);
            }

            SlideOutSubPanel(choiceRectTransform);
        }

        /// <summary>
        /// Clears the play-animation command and hides its label, then shows the "Normal" frame on
        /// the character.
        /// </summary>
        public void ClearAnimation()
        {
            setAnimationObject.gameObject.SetActive(false);
            PlanetManager.Instance.ClearCommand(Script.CommandPlayAnimation.name, 1);
            PlanetManager.Instance.selectedPlacedItem.Value.meCharacter.ShowAnimationFrame("Normal");
        }

        #endregion
    }
}
