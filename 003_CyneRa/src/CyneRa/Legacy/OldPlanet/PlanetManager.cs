/*
 * Drives the legacy planet scene: it turns mouse input into planet rotation, item selection and an
 * add-item panel, places saved or new items on the generated planet, and swaps between the planet
 * camera and the shape-editor camera stack when an item is edited. Most shared state lives in
 * planetState, selectedPlacedItem and _editingPoint. A right-click stores _editingPoint, which
 * PlaceNewItem and BuildAtCurrentPoint read, and the selection and atom-editing methods all act on
 * selectedPlacedItem. Travel runs TravelToPlanet, then PrepareNextPlanet, then PlanetLoadComplete,
 * each relying on the uid stored by the first. Item data edits are pushed back into each item's
 * Script through DeserialiseStates so its behaviour follows the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa;
using CyneRa.Extensions;
using CyneRa.Legacy.MiniGameKit;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyneRa.Legacy.OldPlanet
{
    public class PlanetManager : MonoBehaviour
    {
        /// <summary>
        /// Scene singleton assigned in Awake; other code reaches the manager through it, and the
        /// last instance to wake replaces any earlier one.
        /// </summary>
        public static PlanetManager Instance;
        /// <summary>
        /// True while the edit kit is open. Only PlayKitButtonPressed flips it and only LeftEditor
        /// clears it, so calling ClosePlayKit on its own leaves it set.
        /// </summary>
        public bool PlayKitOpen { get; private set; }
        public string mePlanetUid = "8a1c7700-d7ae-11eb-b8bc-0242ac130003";
        public bool loadMEWorld;
        public string[] innerRingPlanetUids;
        public string userPlanetUid;

        /// <summary>
        /// Moved onto and parented to the landing point of whichever mission control was placed
        /// most recently.
        /// </summary>
        public Rocketship playerRocket;
        public MissionControl currentMissionControl;
        public PlayPanel playPanel;
        public PlanetMaker planetMaker;

        public GameObject planetRoot;
        public Transform planetParent;
        public Camera cam;
        public RocketTravelSequence travelSequence;
        public Transform camFocus;
        public Hero avatar;
        public PlanetMovement avatarMovement;
        public LayerMask groundMask;
        public LayerMask uiMask;
        public GameObject dashBorder;
        public TMP_InputField planetNameInput;
        public UIAddItem uiAddItem;

        public GameObject characterPrefab;
        public GameObject missionControlPrefab;

        /// <summary>
        /// Shown on the surface where the add-item panel was opened, and hidden again when the kit
        /// closes.
        /// </summary>
        public Transform marker;
        public Transform editButtonRoot;
        public PlanetEditButton planetEditButton;

        public Planet generatedPlanet;

        /// <summary>
        /// Degrees per unit of mouse axis movement, applied every frame while dragging the planet
        /// in Editing.
        /// </summary>
        public float planetRotationSpeed = 100f;
        public float controlScaler = 0.5f;

        #region SelectedItem
        
        /// <summary>
        /// Duration and curve of the tween that returns planetParent to zero local rotation when
        /// the play kit closes.
        /// </summary>
        public float reengageDuration;
        public Ease reengageEase;
        /// <summary>
        /// ZoomToObject places both targets; each offset is measured along the item's own right, up
        /// and forward axes rather than world axes.
        /// </summary>
        public Transform selectedItemCameraFollow;
        public Vector3 selectedItemCameraFollowOffset;
        public Transform selectedItemCameraFocus;
        public Vector3 selectedItemCameraFocusOffset;
        public GameObject selectedItemButtonRoot;

        /// <summary>
        /// Null when nothing is selected. It holds a copy of a struct entry, so changing the
        /// selection means assigning a new value.
        /// </summary>
        public PlanetMaker.PlacedItem? selectedPlacedItem;

        #endregion

        /// <summary>
        /// Talking makes Update skip all input. Designing and ChoosingDesign skip the play-kit
        /// input block. Editing with no selection is the only case in which dragging rotates the
        /// planet.
        /// </summary>
        public enum PlanetState
        {
            Playing,
            Editing,
            SelectedItem,
            Designing,
            Talking,
            ChoosingDesign,
            Travelling
        }
        public PlanetState planetState;
        
        /// <summary>
        /// Records whether the user's hero loaded onto the avatar. It stays false after a failed
        /// load, so the next activation tries again.
        /// </summary>
        private bool _init;

        /// <summary>
        /// World point of the last right-click on the ground; new items and built designs are
        /// placed here.
        /// </summary>
        private Vector3 _editingPoint;

        private Vector3 _currentPoint;

        /// <summary>
        /// Screen-space pixels the pointer must move from the press position before a drag begins.
        /// </summary>
        public float dragDistance;
        public float rotateItemSpeed; 
        private bool _eventSystemChecked;
        /// <summary>
        /// Marks a press that newly selected an item, which stops that press from turning into a
        /// planet drag.
        /// </summary>
        private bool _downOnItem;
        private bool _dragging;
        private Vector2 _mouseDownPos;
        private Vector2 _previousMousePos;
        private float _mouseDownAt;
        private bool _mouseIsDown;
        
        /// <summary>
        /// Target uid kept across TravelToPlanet, PrepareNextPlanet and PlanetLoadComplete.
        /// </summary>
        private string _travellingToPlanetUid;
        private string _creatingDesignUID;
        /// <summary>
        /// Display placed by PlaceNewItem whose bounds Update still has to hand to ShapeManager
        /// once its design reports Ready.
        /// </summary>
        private GameObject _loadingDesignDisplay;

        private void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            // Talking suspends all input handling for the frame, including the release checks
            // further down.
            if (planetState == PlanetState.Talking) return;
          
            // The flag is set only after creating an EventSystem, so while one already exists in
            // the scene this lookup runs again on each left press.
            if (Input.GetMouseButtonDown(0) && !_eventSystemChecked)
            {
                if (FindObjectOfType<EventSystem>() == null) 
                {
                    new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
                    _eventSystemChecked = true;
                }
            }
           
            // Selection, dragging and the add panel run only with the kit open and outside the
            // design states. Presses over UI are filtered out by IsMouseOverUI.
            if (PlayKitOpen && planetState != PlanetState.Designing && planetState != PlanetState.ChoosingDesign)
            {
                if (Input.GetMouseButtonDown(0) && !IsMouseOverUI())
                {
                    // Items and ground share groundMask, so the PlanetItem tag decides whether the
                    // hit is an item. The ray reaches 1000 units.
                    if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000, groundMask))
                    {
                        if (hit.collider.CompareTag("PlanetItem")) 
                        {
                            var selectedItem = SelectItemObject(hit.collider.gameObject);
                            // SelectItemObject returns false when the object is already selected,
                            // or is the Starmap while mission control is already selected. In
                            // those cases a press on the item can still start a drag.
                            _downOnItem = selectedItem;
                        }
                    }
                    // Time and position are recorded for every press outside UI, whether or not an
                    // item was hit.
                    _mouseDownAt = Time.unscaledTime;
                    _mouseDownPos = Input.mousePosition;
                    _mouseIsDown = true;
                }

                // Held-button handling continues only for presses that began outside UI.
                if (Input.GetMouseButton(0) && _mouseIsDown)
                {
                    // Example: with dragDistance 10, a press at (100,100) becomes a drag once the
                    // pointer reaches (111,100), a distance of 11.
                    if (!_dragging && !_downOnItem && Vector2.Distance(Input.mousePosition, _mouseDownPos) > dragDistance)
                    {
                        _previousMousePos = Input.mousePosition;
                        _dragging = true;
                    }
                     
                    // Rotation reads the Mouse X and Mouse Y axis deltas rather than
                    // _previousMousePos. Horizontal motion turns the planet about the camera's up
                    // axis and vertical motion turns it about the camera's right axis, both in
                    // world space.
                    if (_dragging && planetState == PlanetState.Editing && selectedPlacedItem == null) 
                    {
                        var mouseX = Input.GetAxis("Mouse X");
                        var mouseY = Input.GetAxis("Mouse Y");
                        planetParent.Rotate(cam.transform.up, -mouseX * planetRotationSpeed, Space.World);
                        planetParent.Rotate(cam.transform.right, mouseY * planetRotationSpeed, Space.World);
                    }
                    
                    _previousMousePos = Input.mousePosition;
                }

                // Release clears all press state, even for a press that began over UI.
                if (Input.GetMouseButtonUp(0))
                {
                    _downOnItem = false;
                    _dragging = false;
                    _mouseIsDown = false;
                }
                
                // Right-click opens the add panel only when nothing is selected and the ray hits
                // something on groundMask.
                if (Input.GetMouseButtonDown(1) && selectedPlacedItem == null) 
                {
                    if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000, groundMask))
                    {
                        OpenItemPanelAtPoint(Input.mousePosition, hit.point);
                    }
                }
                
                // Polls a newly placed display each frame. When the selected item is a
                // DesignDisplay whose component reports Ready, its bounds are sent to ShapeManager
                // once and the field is cleared. While a different item is selected, the field
                // stays set.
                if (_loadingDesignDisplay != null)
                {
                    if (selectedPlacedItem != null && selectedPlacedItem.Value.itemData.itemType == ItemType.DesignDisplay)
                    {
                        var itemObject = selectedPlacedItem.Value.itemObject;
                        var displayComponent = itemObject.GetComponentInChildren<DesignDisplay>();
                        if (displayComponent.state == DesignDisplay.State.Ready)
                        {
                            var designDisplayParent = displayComponent.transform;
                            var bounds = displayComponent.GetBounds();
                            ShapeManager.Instance.SetBounds(bounds, itemObject.transform.rotation, designDisplayParent);
                            _loadingDesignDisplay = null;
                        }
                    }
                }
            }
        }

      
        /// <summary>
        /// Points the movement's gravity body at the planet's attractor so the body is pulled
        /// toward that planet.
        /// </summary>
        public void EnterPlanetOrbit(PlanetMovement planetMovement, Planet planet)
        {
            planetMovement.gravityBody.planet = planet.gravityAttractor;
        }

        /// <summary>
        /// First travel step: the target uid is stored for the two later steps, and the avatar is
        /// hidden until landing or respawn.
        /// </summary>
        public void TravelToPlanet(string planetDesignUid)
        {
            _travellingToPlanetUid = planetDesignUid;
            avatar.gameObject.SetActive(false);
            travelSequence.StartLaunchSequence();
        }

        /// <summary>
        /// Makes the travel target both the selected design and the shape canvas's save target
        /// before planetMaker loads it. PlanetLoadComplete then reads the target's items from
        /// selectedDesign.
        /// </summary>
        public void PrepareNextPlanet()
        {
            DesignInfo designInfo = DesignManager.Instance.GetDesign(_travellingToPlanetUid);
            DesignManager.Instance.selectedDesign = designInfo;
            ShapeManager.Instance.shapeCanvas.editCanvasSaveInfo = designInfo;
            
            planetMaker.DesignLoaded(EnuDesignType.Planet);
        }

        /// <summary>
        /// A planet matching the travel target gets its items, the mission control lookup, the
        /// landing sequence and the script start events. Any other planet only respawns the avatar.
        /// </summary>
        public void PlanetLoadComplete(Planet planet)
        {
            generatedPlanet = planet;
            
            if (planet.designUid == _travellingToPlanetUid)
            {
                // Items are created before GetMissionControl runs, because that method searches
                // placedItems.
                planetMaker.CreateItems(DesignManager.Instance.selectedDesign.gameData.items);
                currentMissionControl = GetMissionControl();
                travelSequence.StartLandSequence();
                var scripts = FindObjectsOfType<Script>();
                if (scripts != null)
                {
                    // Each script receives OnStateStart before OnLoad.
                    foreach (var s in scripts)
                    {
                        s.TriggerEvent(Script.OnStateStart);
                        s.TriggerEvent(Script.OnLoad);
                    }
                }
            }
            else
            {
                avatarMovement.Spawn();
            }
        }

        /// <summary>
        /// Returns the first placed mission control's component, or null when there is none. The
        /// Exists check matters because placedItems holds structs: FirstOrDefault with no match
        /// would yield a default entry whose itemObject is null.
        /// </summary>
        public MissionControl GetMissionControl()
        {
            if (planetMaker.placedItems.Exists(x => x.itemData.itemType == ItemType.MissionControl))
            {
                return planetMaker.placedItems.Where(x => x.itemData.itemType == ItemType.MissionControl).FirstOrDefault().itemObject
                    .GetComponent<MissionControl>();
            }
            return null;
        }
        
        public void LeftEditor()
        {
            PlayKitOpen = false;
        }

        /// <summary>
        /// The surface normal is taken as the direction from the planet centre to the hit, which
        /// holds for a sphere centred on planetParent. The marker is turned by the rotation from
        /// its current up to that normal so it stands on the surface.
        /// </summary>
        private void OpenItemPanelAtPoint(Vector2 point, Vector3 worldPoint)
        {
            var hitNormal = (worldPoint - planetParent.position).normalized;
            marker.transform.position = worldPoint;
            marker.transform.rotation = Quaternion.FromToRotation(marker.transform.up, hitNormal) * marker.transform.rotation;
            marker.gameObject.SetActive(true);
            
            // The panel sits yOffset above the click. If its top half would pass the screen top,
            // it flips below and the tail is shown. Example: height 1080, widget 200, yOffset 150
            // and a click at y 1000 give 1150 > 980, so y becomes 850.
            Vector2 finalPos = new Vector2(point.x, point.y + uiAddItem.yOffset);
            bool hit = finalPos.y > Screen.height - (uiAddItem.widget.rect.size.y / 2);

            if (hit)
            {
                finalPos.y = point.y - uiAddItem.yOffset;
            }

            uiAddItem.transform.position = finalPos;
            uiAddItem.Open();
            uiAddItem.ShowTail(hit);
            
            // Read later by PlaceNewItem and BuildAtCurrentPoint.
            _editingPoint = worldPoint;
        }
        
        /// <summary>
        /// Shows the planet and hides the home top bar and iso world, or does the reverse. The
        /// editor hero is hidden in both cases.
        /// </summary>
        public void SetPlanetActive(bool active)
        {
            planetRoot.SetActive(active);
            HomeMenu.Instance.topBar.SetActive(!active);
            IsoWorld.Instance.isoWorldRoot.SetActive(!active);
            ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(false);

            // Initialisation runs on the first activation, and again on later activations until
            // the hero load succeeds.
            if (active && !_init)
            {
                Initialise();
            }
        }

        private void Initialise()
        {
            _init = HeroEditor.Instance.TryLoadUserHeroOnHero(avatar);
        }

        /// <summary>
        /// Any UI raycast hit under the pointer, found through EventSystem.current, counts as being
        /// over UI.
        /// </summary>
        private bool IsMouseOverUI()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            List<RaycastResult> raysastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raysastResults);
            return raysastResults.Count > 0;
        }

        /// <summary>
        /// Toggles PlayKitOpen, then runs the matching open or close path.
        /// </summary>
        public void PlayKitButtonPressed()
        {
            PlayKitOpen = !PlayKitOpen;
            if (PlayKitOpen)
            {
                OpenPlayKit();
            }
            else
            {
                ClosePlayKit();
            }
        }

        /// <summary>
        /// Freezes the avatar and characters and shows character paths so items can be edited. It
        /// then enters Editing.
        /// </summary>
        private void OpenPlayKit()
        {
            avatarMovement.PauseAvatar();
            planetMaker.PauseAllCharacters();
            dashBorder.SetActive(true);
            planetEditButton.SwapToPlay();
            planetMaker.ShowCharacterPaths();
            planetState = PlanetState.Editing;
        }

        /// <summary>
        /// Undoes OpenPlayKit, closes the add panel and the marker, and tweens planetParent back to
        /// zero local rotation. ReEngageCinemachine runs when the tween completes, and characters
        /// start playing straight away. PlayKitOpen is not changed here.
        /// </summary>
        public void ClosePlayKit()
        {
            avatarMovement.UnpauseAvatar();
            planetMaker.UnpauseAllCharacters();
            dashBorder.SetActive(false);
            uiAddItem.Close();
            marker.gameObject.SetActive(false);
            planetEditButton.SwapToEdit();
            planetMaker.HideCharacterPaths();
            planetState = PlanetState.Playing;
            planetParent.DOLocalRotate(Vector3.zero, reengageDuration).SetEase(reengageEase).OnComplete(ReEngageCinemachine);
            planetMaker.StartPlaying();
        }

        private void ReEngageCinemachine()
        {
        }

        /// <summary>
        /// Returns from choosing a design to editing.
        /// </summary>
        public void CancelChooseDesign()
        {
            planetState = PlanetState.Editing;
        }

        /// <summary>
        /// Closing the kit first resets the state to Playing; BuildAtPoint then sets Designing.
        /// </summary>
        public void BuildAtCurrentPoint()
        {
            ClosePlayKit();
            BuildAtPoint(_editingPoint);
        }

        /// <summary>
        /// Creates a DesignDisplay whose option atom holds a fresh GUID. It selects the display
        /// without the panel, so there is no focus offset and no SelectedItem state, then starts
        /// BuildWhenReady, which opens the shape editor after its delay.
        /// </summary>
        public void BuildAtPoint(Vector3 point)
        {
            _creatingDesignUID = SocialManager.Instance.GenerateGUID();
            var design = PlaceNewItem(ItemType.DesignDisplay, _creatingDesignUID);
            SelectItemObject(design, false);
            StartCoroutine(BuildWhenReady());
            planetState = PlanetState.Designing;
        }

        /// <summary>
        /// Example: a follow offset of (0, 2, -5) puts the follow target 2 units along the item's
        /// up and 5 units against its forward, whatever way the item faces.
        /// </summary>
        public void ZoomToObject(GameObject itemObject, bool offsetFocusForPanel = true)
        {
            selectedItemCameraFollow.position = itemObject.transform.position + itemObject.transform.right * selectedItemCameraFollowOffset.x 
                                                                              + itemObject.transform.up * selectedItemCameraFollowOffset.y 
                                                                              + itemObject.transform.forward * selectedItemCameraFollowOffset.z;
            selectedItemCameraFocus.position = itemObject.transform.position;
            if (offsetFocusForPanel) 
            {
                selectedItemCameraFocus.position += (itemObject.transform.right * selectedItemCameraFocusOffset.x 
                                                  + itemObject.transform.up * selectedItemCameraFocusOffset.y 
                                                  + itemObject.transform.forward * selectedItemCameraFocusOffset.z);
            }
        }

        /// <summary>
        /// Clearing the selection first stops SelectItemObject's same-object check from returning
        /// early, so zoom, panel, bounds and edit view all run again.
        /// </summary>
        public void ReselectCurrentItemObject()
        {
            if (!selectedPlacedItem.HasValue) return;
        
            var itemObject = selectedPlacedItem.Value.itemObject;
            selectedPlacedItem = null;
            SelectItemObject(itemObject);
        }

        /// <summary>
        /// Returns true when the selection changed. An object named Starmap redirects to the placed
        /// mission control and only updates selection and state, with no zoom or panel. Other
        /// objects that are not placed items themselves are resolved upward: a DesignDisplay parent
        /// leads to the GameObject holding its Script, which becomes the item root.
        /// </summary>
        public bool SelectItemObject(GameObject itemObject, bool showPanel = true)
        {
            if (itemObject.name == "Starmap")
            {
                if (selectedPlacedItem.HasValue && selectedPlacedItem.Value.itemData.itemType == ItemType.MissionControl) return false;
                var match = planetMaker.placedItems.Where(x => x.itemData.itemType == ItemType.MissionControl).FirstOrDefault();
                selectedPlacedItem = match;
                Instance.planetState = PlanetState.SelectedItem;
                return true;
            }

            DesignDisplay displayComponent = null;
            // Hits on child colliders inside a display are not placed items themselves, so they
            // need resolving.
            var exists = planetMaker.placedItems.Exists(x => x.itemObject == itemObject);
            if (!exists)
            {
                displayComponent = itemObject.GetComponentInParent<DesignDisplay>();
                if (displayComponent != null)
                {
                    // If no Script is found above the display, the hit object is kept as it is.
                    var script = displayComponent.transform.GetComponentInParent<Script>();
                    if(script != null)
                    {
                        itemObject = script.gameObject;
                    }
                }
            }
            
            // Selecting the already selected object does nothing and returns false; the check runs
            // after the object has been resolved to its item root.
            if (selectedPlacedItem != null && selectedPlacedItem.Value.itemObject == itemObject) return false;
            
            ZoomToObject(itemObject, showPanel);
            editButtonRoot.gameObject.SetActive(false);
            var matchingItem = planetMaker.placedItems.Where(x => x.itemObject == itemObject).FirstOrDefault();
            selectedPlacedItem = matchingItem;

            // Without the panel, only the camera targets and the selection move; state, panel and
            // edit view are left unchanged.
            if (showPanel) 
            {
                playPanel.UpdateData(matchingItem.itemData, itemObject);
                playPanel.SlideIn();
                selectedItemButtonRoot.SetActive(true);
                Instance.planetState = PlanetState.SelectedItem;

                // A 1 x 1 x 2 box at the item's origin is used unless the object resolved through
                // a DesignDisplay, in which case that display's own bounds and transform are used.
                var bounds = new Bounds(Vector3.zero, new Vector3(1,1,2));
                var parent = itemObject.transform;
                if (displayComponent != null)
                {
                    bounds = displayComponent.GetBounds();
                    parent = displayComponent.transform;
                }
                
                ShapeManager.Instance.SetBounds(bounds, itemObject.transform.rotation, parent);
                StartCoroutine(SwitchToEditViewReady()); 
            }
            return true;
        }

        /// <summary>
        /// Same as leaving the editor without a save: cameras switch back, and the selection is
        /// cleared one frame later.
        /// </summary>
        public void DeselectItemObject()
        {
            SwitchToPlanetView(false);
        }

        public void DeleteSelectedItemObject()
        {
            if (!selectedPlacedItem.HasValue) return;
        
            // Removal from placedItems relies on struct equality with the stored entry.
            Destroy(selectedPlacedItem.Value.itemObject);
            planetMaker.placedItems.Remove(selectedPlacedItem.Value);
            // The planet's design loses it too, as an item added is kept in it (PlanetMaker.CompleteAddItem).
            var design = ShapeManager.Instance.GetDesign();
            // lastChange is stamped with the current tick count before saving.
            design.lastChange = DateTime.Now.Ticks;
            design.gameData.items.Remove(selectedPlacedItem.Value.itemData);
            design.SaveMetadata();
            SwitchToPlanetView(false);
        }
        
        /// <summary>
        /// Requires a selection. Aligns the shape-editor camera rig with the item's
        /// CoordinateAdjust child, and starts the orbit camera at the planet camera's exact pose
        /// and distance to the item. Returns the transform it used, which SetCameraToEditView also
        /// applies to the shape canvas.
        /// </summary>
        public Transform SetCameraPositionToSelectedItem()
        {
            var coordAdjust = selectedPlacedItem.Value.itemObject.transform.Find("CoordinateAdjust");
            if (coordAdjust == null) coordAdjust = selectedPlacedItem.Value.itemObject.transform; // design with no CoordinateAdjust
            //Copy the planet world position to shape manipulation camera (shape planet relative coords, not planet coords)
            ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.position = coordAdjust.position;
            ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.rotation = coordAdjust.rotation;
           
            var editorCameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
            editorCameraOrbit.target.position = selectedPlacedItem.Value.itemObject.transform.position;
            // The orbit range is fixed at 0.01 to 40 units for every item.
            editorCameraOrbit.minDistance = 0.01f;
            editorCameraOrbit.maxDistance = 40f;
            editorCameraOrbit._camera.transform.position = cam.transform.position;
            editorCameraOrbit._camera.transform.rotation = cam.transform.rotation;
            //Set the look at relative to the planet manipulation camera
            var itemOffset = selectedPlacedItem.Value.itemObject.transform.position - cam.transform.position;
            editorCameraOrbit.totalPositionShift = Vector3.zero;
            // Distance is the camera-to-item length, so the orbit starts where the planet camera
            // already was.
            editorCameraOrbit.distance = itemOffset.magnitude;
            editorCameraOrbit.UpdateInternalValues(true);
            return coordAdjust;
        }

        /// <summary>
        /// Requires a selection, and that playPanel.selectedItemState is one of the item's states.
        /// Appends an event, command and Wave option triple. Example: with three atoms already
        /// present, the new ones land at indices 3, 4 and 5.
        /// </summary>
        public void AddCommandToSelectedItem(MiniGameKit.EventType eventType, CommandType commandType)
        {
            var stateIndex = selectedPlacedItem.Value.itemData.itemStates.IndexOf(playPanel.selectedItemState);
            
            if (selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms == null) 
            {
                selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms = new List<DataModel.DataModelGameKitAtom>();
            }

            var firstNew = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Count;
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Add(new DataModelGameKitAtom());
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[firstNew].type = DataModelGameKitDataType.EventType;
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[firstNew].str = eventType.name;
                
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Add(new DataModelGameKitAtom());
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[firstNew + 1].type = DataModelGameKitDataType.CommandType;
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[firstNew + 1].str = commandType.name;
                
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Add(new DataModelGameKitAtom());
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[firstNew + 2].type = DataModelGameKitDataType.Option;
            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[firstNew + 2].str = "Wave"; //Animation option
            
            // Deserialise the edited Item States for use in MakerGameKit
            selectedPlacedItem.Value.itemObject.GetComponent<Script>().DeserialiseStates(selectedPlacedItem.Value.itemData.itemStates);
        }

        /// <summary>
        /// Appends the given atoms to the first state unchanged, then rebuilds the Script from all
        /// states.
        /// </summary>
        public void AddAtomsToSelectedItem(List<DataModelGameKitAtom> atoms)
        {
            const int stateIndex = 0;

            if (selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms == null)
            {
                selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms = new List<DataModelGameKitAtom>();
            }

            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.AddRange(atoms);

            selectedPlacedItem.Value.itemObject.GetComponent<Script>().DeserialiseStates(selectedPlacedItem.Value.itemData.itemStates);
        }

        /// <summary>
        /// Removes the first ConditionType atom with a matching name, and every atom after it up to
        /// but not including the next EventType or ConditionType atom, or up to the end. Example:
        /// [Event, Condition x, Command, Option, Event] with x gives start 1 and end 4, so three
        /// atoms are removed.
        /// </summary>
        public void ClearCondition(string conditionType)
        {
            const int stateIndex = 0;
            if (selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms == null) return;
                
            var conditionAtom = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Where(x => x.type == DataModelGameKitDataType.ConditionType && x.str == conditionType).FirstOrDefault();
            if (conditionAtom == null) return;

            var startClear = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.IndexOf(conditionAtom);
            // Defaults to the list length, so a condition with no later event or condition removes
            // everything through the last atom.
            var endClear = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Count;

            for (int a = startClear+1; a < selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Count; a++)
            {
                var atom = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[a];
                if(atom.type == DataModelGameKitDataType.EventType || atom.type == DataModelGameKitDataType.ConditionType)
                {
                    endClear = a;
                    break;
                }
            }

            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.RemoveRange(startClear, endClear-startClear);

            selectedPlacedItem.Value.itemObject.GetComponent<Script>().DeserialiseStates(selectedPlacedItem.Value.itemData.itemStates);
        }
        
        /// <summary>
        /// Removes a command block. The block starts parentCountToRemove atoms before the first
        /// matching CommandType atom, so preceding atoms go too, and runs through the atom before
        /// the next EventType or ConditionType, or through the last atom. Example: [Event, Command
        /// c, Option, Event] with c and 1 gives start 0 and end 2, removing three atoms.
        /// </summary>
        public void ClearCommand(string commandType, int parentCountToRemove)
        {
            int stateIndex = 0;
            if (selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms == null) return;
                
            var commandAtom = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Where(x => x.type == DataModelGameKitDataType.CommandType && x.str == commandType).FirstOrDefault();
            if (commandAtom == null) return;

            var startClear = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.IndexOf(commandAtom) - parentCountToRemove;
            // endClear is inclusive here, unlike in ClearCondition, hence the + 1 in RemoveRange.
            var endClear = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Count - 1;
            // Search for the start of the next command
            for (int a = startClear+1; a < selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.Count; a++)
            {
                var atom = selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms[a];
                if(atom.type == DataModelGameKitDataType.EventType || atom.type == DataModelGameKitDataType.ConditionType)
                {
                    endClear = a - 1;
                    break;
                }
            }

            selectedPlacedItem.Value.itemData.itemStates[stateIndex].itemAtoms.RemoveRange(startClear, endClear-startClear+1);

            selectedPlacedItem.Value.itemObject.GetComponent<Script>().DeserialiseStates(selectedPlacedItem.Value.itemData.itemStates);
        }

        /// <summary>
        /// Only character items change. The character is cleared, given the item's name and the new
        /// look uid, and reloaded. The uid is also stored in the item data before the design is
        /// stamped and saved.
        /// </summary>
        public void LoadLookOnSelectedCharacter(string uid)
        {
            if (selectedPlacedItem != null) 
            {
                if (selectedPlacedItem.Value.itemData.itemType == ItemType.Character) 
                {
                    selectedPlacedItem.Value.meCharacter.Clear(false);
                    selectedPlacedItem.Value.meCharacter.username = selectedPlacedItem.Value.itemData.name;
                    selectedPlacedItem.Value.meCharacter.lookUid = uid;
                    selectedPlacedItem.Value.meCharacter.loadType = MECharacter.LoadType.LookUid;
                    selectedPlacedItem.Value.meCharacter.InitCharacter(null, false);
                    selectedPlacedItem.Value.itemData.lookUID = uid;
                    var design = ShapeManager.Instance.GetDesign();
                    design.lastChange = System.DateTime.Now.Ticks;
                    design.SaveMetadata(true);
                }
            }
        }

        /// <summary>
        /// Swaps rendering from the planet camera to the editor stack. The shapes camera clears
        /// nothing, so it draws over home3DSceneCamera, which now clears to the planet backdrop
        /// colour. The shape canvas takes the CoordinateAdjust pose at scale 0.1, the same factor
        /// applied to DesignDisplay items.
        /// </summary>
        private void SetCameraToEditView()
        {
            var coordAdjust = SetCameraPositionToSelectedItem();
            
            var uiViewport = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>();
            uiViewport.bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;
            ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.Nothing;
            ReferenceManagerSplash.Instance.home3DSceneBackground.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.home3DSceneCamera.clearFlags = CameraClearFlags.Color;
            ReferenceManagerSplash.Instance.home3DSceneCamera.backgroundColor = PlanetGenerator.Instance.backdropCamera.backgroundColor;
            cam.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<Camera>().enabled = true;
            ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.designBoundsCamera.gameObject.SetActive(true);
            ReferenceManagerStart.Instance.otherUICamera.gameObject.SetActive(true);
            ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.manipulationControlsCamera.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = true;
            ReferenceManagerEditor.Instance.platformObject.SetActive(false);
            DesignManager.Instance.workspace.SetFloorState(WorkspacePanel.FloorState.None);
            
            
            ShapeManager.Instance.shapeCanvas.canvas.transform.position = coordAdjust.position;
            ShapeManager.Instance.shapeCanvas.canvas.transform.rotation = coordAdjust.rotation;
            ShapeManager.Instance.shapeCanvas.canvas.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

            ReferenceManagerSplash.Instance.manipulationControlsCamera.nearClipPlane = 0.01f;
        }

        /// <summary>
        /// Shows the 3D slide panel and waits 0.75 s of scaled time. It then creates the design on
        /// the display, switches to edit view, configures the Shaper editor and tweens the viewport
        /// corner to the editor position over 1.2 s.
        /// </summary>
        private IEnumerator BuildWhenReady()
        {
            ReferenceManagerStart.Instance.slidePanel3D.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.75f);

            planetMaker.DesignDisplayCreateDesign(_creatingDesignUID);
            SetCameraToEditView();
            DesignManager.Instance.ConfigureEditor(EnuDesignType.Shaper, true);
            ReferenceManagerSplash.Instance.fullScreenBottomRight.DOMove(ReferenceManagerSplash.Instance.editorBottomRight.position, 1.2f)
                .SetEase(Ease.OutCubic);
        }
        
        /// <summary>
        /// Uses the same 0.75 s delay as BuildWhenReady before switching cameras.
        /// </summary>
        private IEnumerator SwitchToEditViewReady()
        {
            yield return new WaitForSeconds(0.75f);
            SetCameraToEditView();
        }
        
        /// <summary>
        /// Reverses the camera toggles of SetCameraToEditView. After a save, the current item is
        /// reselected and kept; otherwise the selection is dropped one frame later.
        /// </summary>
        public void SwitchToPlanetView(bool savedDesign)
        {
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<Camera>().enabled = false;
            cam.gameObject.SetActive(true);
            ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.designBoundsCamera.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.manipulationControlsCamera.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = false;
            ReferenceManagerStart.Instance.otherUICamera.gameObject.SetActive(false);
            ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.gameObject.SetActive(false);
            if (savedDesign)
            {
                ReselectCurrentItemObject();
                planetState = PlanetState.SelectedItem;
            }
            else
            {
                StartCoroutine(ZoomOutFromSelectedItem());
            }
        }

        /// <summary>
        /// Waits one frame, then closes the play panel, restores the edit buttons, returns to
        /// Editing or Playing according to PlayKitOpen, and clears the selection.
        /// </summary>
        IEnumerator ZoomOutFromSelectedItem()
        {
            yield return null;
            playPanel.SlideOut();
            playPanel.BackFromAddActionPanel();
            playPanel.BackFromSelectedPanel();
            selectedItemButtonRoot.SetActive(false);
            editButtonRoot.gameObject.SetActive(true);
            planetState = PlanetManager.Instance.PlayKitOpen ? PlanetState.Editing : PlanetState.Playing;
            selectedPlacedItem = null;
        }
        
        /// <summary>
        /// Rebuilds a saved item at the given pose under the generated planet and registers it with
        /// planetMaker, passing false as the last argument where PlaceNewItem passes true. Returns
        /// null for any other item type.
        /// </summary>
        public GameObject PlaceExistingItem(Item itemData, Vector3 position, Quaternion rotation)
        {
            GameObject newItem = null;
            switch (itemData.itemType)
            {
                case ItemType.Character:
                    newItem = Instantiate(characterPrefab, position, rotation, generatedPlanet.transform);
                    AddCoordinateAdjustChild(newItem.transform);
                    var meChar = newItem.GetComponent<MECharacter>();
                    meChar.buttonCanvas.worldCamera = cam;
                    meChar.username = itemData.name;
                    meChar.lookUid = itemData.lookUID;
                    // The look is loaded only when a look uid was saved.
                    if (!string.IsNullOrEmpty(meChar.lookUid)) 
                    {
                        meChar.loadType = MECharacter.LoadType.LookUid;
                        meChar.InitCharacter(null, false);
                    }
                    // Gravity points at the first planet in PlanetGenerator's list.
                    EnterPlanetOrbit(newItem.GetComponent<PlanetMovement>(), PlanetGenerator.Instance.generatedPlanets[0]);
                    newItem.AddComponent<Script>().DeserialiseStates(itemData.itemStates);
                
                    MECharacterManager.Instance.RegisterCharacter(meChar);
                    planetMaker.AddItem(itemData, newItem, meChar, newItem.GetComponent<PlanetMovement>(), false);
                    break;
                case ItemType.DesignDisplay:
                    newItem = new GameObject("DesignDisplay");
                    // Display items start as empty GameObjects with only a CoordinateAdjust child
                    // and a Script.
                    newItem.transform.parent = generatedPlanet.transform;
                    newItem.transform.position = position;
                    newItem.transform.rotation = rotation;
                    // Scale becomes one tenth of the new object's own scale.
                    newItem.transform.localScale = 0.1f * newItem.transform.localScale;
                    AddCoordinateAdjustChild(newItem.transform);
                    newItem.AddComponent<Script>().DeserialiseStates(itemData.itemStates);
                    planetMaker.AddItem(itemData, newItem, false);
                    break;
                case ItemType.MissionControl:
                    newItem = Instantiate(missionControlPrefab, position, rotation, generatedPlanet.transform);
                    AddCoordinateAdjustChild(newItem.transform);
                    newItem.AddComponent<Script>().DeserialiseStates(itemData.itemStates);
                    var missionControl = newItem.GetComponent<MissionControl>();
                    // Placing a mission control moves and parents the player rocket to its landing
                    // point and copies the item's layer onto the rocket. The last one placed
                    // becomes currentMissionControl.
                    playerRocket.transform.SetPositionAndRotation(missionControl.rocketLandingPoint.position, missionControl.rocketLandingPoint.rotation);
                    playerRocket.transform.parent = missionControl.rocketLandingPoint;
                    playerRocket.gameObject.SetLayerRecursively(newItem.layer);
                    currentMissionControl = missionControl;
                    planetMaker.AddItem(itemData, newItem, false);
                    break;
            }
            return newItem;
        }

        /// <summary>
        /// Adds a CoordinateAdjust child at the item's origin, turned 90, 0, 180 degrees. The edit
        /// camera and shape canvas take their pose from this child.
        /// </summary>
        void AddCoordinateAdjustChild(Transform parent)
        {
            var coordAdjust = new GameObject("CoordinateAdjust");
            coordAdjust.transform.parent = parent;
            coordAdjust.transform.localPosition = Vector3.zero;
            coordAdjust.transform.localEulerAngles = new Vector3(90,0,180);
        }
        
        /// <summary>
        /// Creates a new item at _editingPoint with fresh data, adds it to planetMaker and
        /// auto-saves the design. The uid argument is used only for DesignDisplay.
        /// </summary>
        public GameObject PlaceNewItem(ItemType itemType, string uid = "")
        {
            GameObject newItem = null;
            var planetMiddlePosition = planetParent.position;
            // The item's up is the direction from the planet centre to the point, and its forward
            // is that up crossed with the camera's right. Example: at the top, with camera right
            // (1,0,0) and up (0,1,0), forward is (0,0,-1), facing back toward a camera that looks
            // along +z.
            var directionFromPlanetMiddle = (_editingPoint - planetMiddlePosition).normalized;
            
            switch (itemType)
            {
              
                case ItemType.Character:
                    // Instantiated under planetParent, then parented to generatedPlanet once
                    // rotated.
                    newItem = Instantiate(characterPrefab, _editingPoint, Quaternion.identity, planetParent);
                    newItem.transform.rotation = Quaternion.LookRotation(Vector3.Cross(directionFromPlanetMiddle, cam.transform.right), directionFromPlanetMiddle);
                    newItem.transform.parent = generatedPlanet.transform;
                    AddCoordinateAdjustChild(newItem.transform);
                    var meChar = newItem.GetComponent<MECharacter>();
                    meChar.buttonCanvas.worldCamera = cam;
                    EnterPlanetOrbit(newItem.GetComponent<PlanetMovement>(), PlanetGenerator.Instance.generatedPlanets[0]);
                    // Position and rotation are stored as their world values at placement.
                    Item characterItem = new Item() { id = planetMaker.GetNextItemId(), itemType = ItemType.Character, itemPosition = _editingPoint.ToSerializableVector(), itemRotation = newItem.transform.rotation.eulerAngles.ToSerializableVector(), itemStates = new List<ItemState> { CreateDefaultItemState() } };
                    newItem.AddComponent<Script>();
                    
                    MECharacterManager.Instance.RegisterCharacter(meChar);
                    meChar.ShowAnimationFrame("Normal");
                    planetMaker.AddItem(characterItem, newItem, meChar, newItem.GetComponent<PlanetMovement>(), true);
                    break;
                case ItemType.DesignDisplay:
                    newItem = new GameObject("DesignDisplay");
                    newItem.transform.parent = generatedPlanet.transform;
                    newItem.transform.position = _editingPoint;
                    newItem.transform.rotation = Quaternion.LookRotation(Vector3.Cross(directionFromPlanetMiddle, cam.transform.right), directionFromPlanetMiddle);
                    newItem.transform.localScale = 0.1f * newItem.transform.localScale;
                    AddCoordinateAdjustChild(newItem.transform);
                    Item designItem = new Item() { id = planetMaker.GetNextItemId(), itemType = ItemType.DesignDisplay, itemPosition = _editingPoint.ToSerializableVector(), itemRotation = newItem.transform.rotation.eulerAngles.ToSerializableVector(), itemStates = new List<ItemState> { CreateDefaultItemState() } };
                    
                    // The default state is replaced by one state of three atoms: On Load, Display
                    // Design, and the design uid, either the given one or a new GUID.
                    var itemScript = newItem.AddComponent<Script>();
                    if (itemScript)
                    {
                        designItem.itemStates = new List<ItemState>();
                        designItem.itemStates.Add(new ItemState());

                        var atoms = new List<DataModelGameKitAtom>();
                        atoms.Add(new DataModelGameKitAtom());
                        atoms.Add(new DataModelGameKitAtom());
                        atoms.Add(new DataModelGameKitAtom());

                        atoms[0].type = DataModelGameKitDataType.EventType;
                        atoms[0].str = "On Load";
                        
                        atoms[1].type = DataModelGameKitDataType.CommandType;
                        atoms[1].str = "Display Design";

                        atoms[2].type = DataModelGameKitDataType.Option;
                        atoms[2].str = string.IsNullOrEmpty(uid) ? SocialManager.Instance.GenerateGUID() : uid;
                        
                        designItem.itemStates[0].itemAtoms = atoms;
                        
                        itemScript.DeserialiseStates(designItem.itemStates);
                    }
                    planetMaker.AddItem(designItem, newItem, true);
                    // Marks the display so Update applies its bounds once its design is ready.
                    _loadingDesignDisplay = newItem;
                    break;
                case ItemType.MissionControl:
                    newItem = Instantiate(missionControlPrefab, _editingPoint, Quaternion.identity, planetParent);
                    newItem.transform.rotation = Quaternion.LookRotation(Vector3.Cross(directionFromPlanetMiddle, cam.transform.right), directionFromPlanetMiddle);
                    newItem.transform.parent = generatedPlanet.transform;
                    AddCoordinateAdjustChild(newItem.transform);
                    Item missionControlItem = new Item() { id = planetMaker.GetNextItemId(), itemType = ItemType.MissionControl, itemPosition = _editingPoint.ToSerializableVector(), itemRotation = newItem.transform.rotation.eulerAngles.ToSerializableVector(), itemStates = new List<ItemState> { CreateDefaultItemState() } };
                    newItem.AddComponent<Script>();
                    var missionControl = newItem.GetComponent<MissionControl>();
                    playerRocket.transform.SetPositionAndRotation(missionControl.rocketLandingPoint.position, missionControl.rocketLandingPoint.rotation);
                    playerRocket.transform.parent = missionControl.rocketLandingPoint;
                    playerRocket.gameObject.SetLayerRecursively(newItem.layer);
                    currentMissionControl = missionControl;
                    planetMaker.AddItem(missionControlItem, newItem, true);
                    break;
            }
            // Auto-save runs after every placement, including an item type with no case.
            ShapeManager.Instance.AutoSaveDesign();
            return newItem;
        }

        /// <summary>
        /// The colour (1, 0.972549, 0.4117647) becomes 8-bit channels 255, 248, 105 through the
        /// Color32 cast.
        /// </summary>
        private ItemState CreateDefaultItemState()
        {
            var state = new ItemState();
            state.title = "Default";
            state.description = "I start in this state";
            var color = new Color(1f, 0.972549f, 0.4117647f);
            state.colour = ((Color32)color).Color32ToSerializableColor();
            return state;
        }
    }
}
