/*
 * Drives a shape or group button in an NGUI drawer or in the shape explorer. A short press and
 * release without dragging counts as a tap, and a tap adds the button's mesh to the design,
 * selects it in the explorer, or explains why it cannot be added. OnPress records each press,
 * OnDrag turns it into a drag past a pixel threshold, and Update expires presses held too long.
 * The shared flags isPressed, dragged and longPressStartTime link these steps and are reset on
 * release. Holding a single touch for one second, or right-clicking, requests deletion of a
 * deletable drawer shape. SetMeshInfo binds the mesh, and until it is called uniqueID stays empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using DarkTonic.MasterAudio;
using CyneRa.SvgImporter;

namespace CyneRa.Legacy
{
    public class OnDragShape : MonoBehaviour
	{

		public DataModelMesh GetMesh
		{
			get
			{
				return dataModelMesh;
			}
		}
	    
	    /// <summary>
	    /// Returns an empty string until a mesh is bound through SetMeshInfo, so comparisons
	    /// against a selected id never match an unbound button.
	    /// </summary>
	    public string uniqueID
		{
			get
			{
				if( isShape && dataModelMesh != null )
				{
					return dataModelMesh.uniqueID;
				}
				return "";
			}
		}

		bool isShape = false;
		bool isGroup = false;

		public GameObject target;
	    		
		/// <summary>
		/// When true, a tap selects the shape in the shape explorer instead of adding it, and
		/// long-press or right-click deletion is off.
		/// </summary>
		public bool inShapeExplorer = false;

		bool isPressed = false;

        /// <summary>
        /// Number of visibility toggles in BreakChainsCoroutine.
        /// </summary>
        public int chainFlashTimes = 10;

		// This is for group buttons and for shape buttons
		private DataModelMesh dataModelMesh;
		public bool isShapeTemplate = true;   // Template shape not in a design
		public GameObject removeFromDrawerButton;
		public GameObject loadingIndicator;
		public UITexture iconTexture;
		public GameObject lockIconObject;
		public GameObject newIconObject;
		public GameObject noResultObject;
		public bool MeshLocked
		{
			get
			{
				return dataModelMesh.unlocked;
			}
		}
		public GameObject selectedObject;

        public UISprite indicator;
	    
		void Awake()
		{
			if( target == null)
			{
				target = gameObject;
			}

			// Cached so OnPress can switch panel drag-scrolling back on at release.
			dragPanelContents = this.GetComponent<UIDragScrollView>();
		}		
		void OnDestroy()
		{
			if( dataModelMesh != null )
			{
				// Unsubscribing stops the mesh's event from keeping a reference to this destroyed
				// button.
				dataModelMesh.onMeshChangedE -= OnMeshChanged;
			}
		}
		
		void Update()
		{
			CheckLongPressDelete();

			// A press held longer than MAX_TIME_FOR_TAP (1 s) without dragging stops counting as a
			// tap, so releasing it later adds nothing.
			if (!dragged && isPressed && Time.time - timePressed > MAX_TIME_FOR_TAP)
			{
				isPressed = false;
			}
		}

		/// <summary>
		/// Time the current press began, or -1 when no long press is being tracked; OnPress sets it
		/// on press and clears it on release.
		/// </summary>
		private float longPressStartTime = -1f;
		private static float LONG_PRESS_TIME_FOR_DELETE = 1f;

		private void CheckLongPressDelete()
		{
			// Deletion is offered at most once per press, because longPressDeleteOffered is only
			// reset by the next press.
			if (longPressStartTime < 0f || longPressDeleteOffered)
				return;

			// Zero touches, several touches or a drag cancel tracking for this press, so a mouse
			// press, where touchCount is 0, never reaches the long-press path.
			if (Input.touchCount != 1 || dragged)
			{
				longPressStartTime = -1f;
				return;
			}

			// Example: for a press at 3.2 s, the request fires on the first frame at or after 4.2
			// s.
			if (Time.time - longPressStartTime < LONG_PRESS_TIME_FOR_DELETE)
				return;

			longPressDeleteOffered = true;

			if (!inShapeExplorer && SvgImporterHelper.IsDeletableDrawerShape(dataModelMesh))
				SvgImporterHelper.RequestDrawerShapeDelete(dataModelMesh.uniqueID);
		}

		/// <summary>
		/// Simulates a tap: the press sets isPressed, and the release that follows immediately
		/// takes the tap path, unless the shape editor or the eyedropper intercepts it.
		/// </summary>
		public void TriggerOnPress()
		{
			OnPress(true);
			OnPress(false);

		}
		
		public void OnPress(bool pressed)
		{
			// NGUI reports the right mouse button as touch id -2. On a deletable drawer shape, a
			// right-click requests deletion on release and skips all other handling, including the
			// press bookkeeping.
			if (UICamera.currentTouchID == -2
				&& !inShapeExplorer && SvgImporterHelper.IsDeletableDrawerShape(dataModelMesh))
			{
				if( !pressed )
					SvgImporterHelper.RequestDrawerShapeDelete(dataModelMesh.uniqueID);

				return;
			}
            // In shape editor mode a press only records its position and returns before isPressed
            // is set. On release, a tap on a shape other than the selected one shows the save
            // dialog, and handling then continues below.
            if( ShapeEditor.IsShapeEditorEnabled )
            {
                if (pressed == false)
                {
                    if (!dragged && PopulateAssets.Instance.selectedShapeId != this.uniqueID)
                    {
                        ShapeEditor.Instance.ShowSaveDialog();
                    }
                    dragged = false;
                }
                else
				{
					mouseDownLocation = UICamera.currentTouch != null ? UICamera.currentTouch.pos : Vector2.zero;
					return;
				}
            }

			// While the colour eyedropper is active, presses and releases are ignored and the
			// press state stays as it was.
			if( DesignManager.Instance.customColour.IsEyedropActive )
				return;
			
			// A press only resets the per-press state; the action itself happens on release.
			if( pressed )
			{
				isPressed = true;
				mouseDownLocation = UICamera.currentTouch != null ? UICamera.currentTouch.pos : Vector2.zero;
				timePressed = Time.time;
				draggedTooFarToAdd = false;
				longPressStartTime = Time.time;
				longPressDeleteOffered = false;
				return;
			}
			else
			{	
				// A tap is a release with no drag while isPressed is still set, which means within
				// MAX_TIME_FOR_TAP of the press.
				if( !dragged && isPressed )
				{
					if( inShapeExplorer )
					{
						ShapeExplorer.Instance.SelectShape( this, "");
					}
					else
					{
						if( dataModelMesh != null)
						{
							// Attempted to put a locked shape on the baseplate
							if( !dataModelMesh.unlocked && ShapeManager.Instance.GetDesign() != null && DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.matchReplay)
							{
								// The analytics event name is prefixed with the friendly module
								// name of the current design's type.
								string replayTag = ShapeManager.Instance.GetFriendlyModuleName( ShapeManager.Instance.GetDesign().designType);
								AnalyticsManager.Instance.LogEvent( replayTag + ":Button:LockedShape");
								// Offline players get a popup, and online players are sent to the
								// shape's card in the explorer when it exists. Either way the tap
								// ends here without adding anything.
								if(!SocialManager.Instance.m_bIsConnectedToInternet)
								{
									LanguageManager lm = LanguageManager.Instance;
									PopupManager.Instance.ShowInfoPopup( lm.GetTextValue("ConnectionErrorTitle"), lm.GetTextValue("PopupContentShapeLockedOffline"), lm.GetTextValue("ButtonOk"));
								}
								else
								{
									if( ShapeExplorer.Instance != null )
									{
										ShapeExplorer.Instance.OpenOnCard( dataModelMesh.uniqueID );
									}
								}
								return;
							}
							
							// Shape not loaded so get data from the server
							if( !SvgImporterHelper.IsSvgImportGroup( dataModelMesh.uniqueID )
								&& !dataModelMesh.isBaseDataLoaded
								&& !dataModelMesh.GetBaseData( deserializeNow: true ))
							{
								// This branch runs only when the mesh's base data is not loaded
								// and GetBaseData cannot supply it. SVG import groups skip the
								// check.
								if(!SocialManager.Instance.m_bIsConnectedToInternet)
								{
									LanguageManager lm = LanguageManager.Instance;
									PopupManager.Instance.ShowInfoPopup( lm.GetTextValue("ConnectionErrorTitle"), lm.GetTextValue("PopupContentMissingMeshData"), lm.GetTextValue("ButtonOk"));
								}
								else
								{
									// shapeToAdd records the id this request is for, before
									// SocialManager is asked for the mesh data with this
									// GameObject passed along.
									ShapeManager.Instance.shapeToAdd = dataModelMesh.uniqueID;
									SocialManager.Instance.GetMeshData( dataModelMesh.uniqueID, this.gameObject );
								}
								// The early return skips the badge clearing at the end, so the new
								// badge is cleared here as well.
								if( newIconObject != null && newIconObject.activeSelf )
								{
									dataModelMesh.newShape = false;
									newIconObject.SetActive(false);
								}
								return;
							}
							else
							{
								// Capture meshes go through World.AddCapture, which is skipped
								// while the blocker tutorial is active. All other meshes are
								// placed through AddNewLayer with inCentre set.
								if( dataModelMesh.meshType == DataModel.MeshType.Capture)
								{
									if( !Singleton<World>.Instance.blockerTutorialActive)
										StartCoroutine(Singleton<World>.Instance.AddCapture(dataModelMesh));
								}
								else
								{
									StartCoroutine(AddNewLayer(true));
								}
							}
						}
						else
						{
							Debug.LogError("DataModelMesh null in OnDragShape.OnPress");
						}
					}
				}
				
				// Any release, whether a tap or not, clears the new-shape badge once it is
				// showing.
				if( newIconObject != null && newIconObject.activeSelf )
				{
					dataModelMesh.newShape = false;
					newIconObject.SetActive(false);
				}
			}
			
			isPressed = false;
			dragged = false;
			longPressStartTime = -1f;

			// Turns drag-scrolling of the containing panel back on.
			if( dragPanelContents != null)
				dragPanelContents.enabled = true;
		}	

		public void BreakChains()
		{
			// Coroutines cannot start on an inactive or disabled object, so in that case the icon
			// is hidden without the animation.
			if ( isActiveAndEnabled )
            {
                base.StartCoroutine("BreakChainsCoroutine");
			}			
			else
			{
                lockIconObject.SetActive(false);
            }		
				
		}
        
		private IEnumerator BreakChainsCoroutine()
		{
            // Swaps in the broken-chain sprite, toggles visibility every 0.1 s, then hides the
            // icon. With the default of 10 toggles the flashing lasts about one second.
            lockIconObject.GetComponent<UISprite>().spriteName = "chain_broken";
            for (int i = 0; i < chainFlashTimes; i++)
            {
                lockIconObject.SetActive(!lockIconObject.activeSelf);
                yield return new WaitForSeconds(0.1f);
            }

            lockIconObject.SetActive(false);		
        }

	    public void OnTextureChanged()
		{
		    if (dataModelMesh != null && iconTexture != null)
		    {
                // The sound plays and the loading indicator hides only once GetTexture returns a
                // texture; otherwise the indicator stays up.
                iconTexture.mainTexture = dataModelMesh.GetTexture();
                if (iconTexture.mainTexture != null)
                {
                    MasterAudio.PlaySoundAndForget("MeshPopIn", pitch: CyneRa.Extensions.HelperExtension.GetRandomMusicalPitch());
                    loadingIndicator.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts a merged SVG import (contour in middle, charms on midpoints). False otherwise.
        /// </summary>
        private bool TryStartSvgImportGroup(UnityEngine.Vector3 spawnPosition)
        {
            // Returns false for non-shapes and ordinary ids, so the caller falls back to
            // AddAndSelectShape.
            if (!isShape || !SvgImporterHelper.IsSvgImportGroup(uniqueID))
                return false;

            // The coroutine runs on ShapeManager, so its lifetime follows that object rather than
            // this button.
            ShapeManager.Instance.StartCoroutine(
                SvgImporterHelper.AddSvgImportGroup(uniqueID, spawnPosition));
            return true;
        }

        /// <summary>
        /// Places the bound shape in one of three ways: on the hero part being edited, at the world
        /// origin when inCentre is true, or under the last mouse position. OnPress always passes
        /// true, so it uses the origin unless part subediting is active.
        /// </summary>
        public IEnumerator AddNewLayer(bool inCentre)
		{
			MasterAudio.PlaySoundAndForget("AddShape");

			// The base model's collider is switched on for the casts so they can hit it, and its
			// earlier state is restored after the shape is added.
			if( HeroEditor.Instance.inPartSubedit )
			{
				MeshCollider baseModelMeshCollider = 
					ReferenceManagerSplash.Instance.editorHero.baseModelTransform.GetComponent<MeshCollider>();
				bool meshColliderOriginalState = baseModelMeshCollider ? baseModelMeshCollider.enabled : false;
				if( baseModelMeshCollider )
				{
					baseModelMeshCollider.enabled = true;	
				}

				RaycastHit hit;
				Camera editorShapesCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
				// Casts a sphere of radius 2 from the centre of the editor shapes camera's view.
				Ray r = editorShapesCamera.ScreenPointToRay( new Vector3( editorShapesCamera.pixelWidth * 0.5f, editorShapesCamera.pixelHeight * 0.5f, 0.0f ));
				
				bool didHit = Physics.SphereCast(r, 2.0f, out hit );

				// If we didn't hit the editor part hero, try again, starting from the parent of the thing we will attach to
				if( !didHit )
				{
					// The second cast starts at the same origin and heads toward the part's parent
					// transform. If both casts miss, the parent's position is used directly.
					didHit = Physics.SphereCast( r.origin, 2.0f, 
					                            HeroEditor.Instance.GetPartParentTransform(HeroEditor.Instance.heroPartEditingType, null).position - r.origin, 
					                            out hit );
				}
				
				Vector3 position;
				if( didHit )
				{
					position = hit.point;
				}
				else
				{
					position = HeroEditor.Instance.GetPartParentTransform(HeroEditor.Instance.heroPartEditingType, null).position;
				}

				if (isShape && !TryStartSvgImportGroup(position))
					ShapeManager.Instance.AddAndSelectShape ( position, uniqueID, true);

				if( baseModelMeshCollider )
				{
					baseModelMeshCollider.enabled = meshColliderOriginalState;	
				}		
			}
			else if (inCentre)
			{
				// yield return null defers adding the shape to the frame after the loading
				// indicator is hidden.
				ShapeManager.Instance.ShowLoadingIndicator(false);
				yield return null;
                if (isShape && !TryStartSvgImportGroup(Vector3.zero))
                    ShapeManager.Instance.AddAndSelectShape ( Vector3.zero, uniqueID, true, true);
			}
			else
			{
				Ray r = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay ((Vector3)DesktopInputManager.Instance.LastMousePosition);
			
				// The ray targets the z = 0 plane. If the camera's forward is more than 60 degrees
				// off the z axis (|dot| < 0.5), a plane facing the camera through the origin is
				// used instead, so the ray does not run nearly parallel to it.
				Plane p = new Plane (Vector3.forward, Vector3.zero);
				
				if (Mathf.Abs (Vector3.Dot (ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.forward)) < 0.5f)
				{
					p = new Plane (ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.zero);
				} 
			
				float rayDistance = 0.0f;
				// If the ray misses the plane, nothing is added.
				if (p.Raycast (r, out rayDistance)) 
				{
					Vector3 position = r.GetPoint (rayDistance);
					if (isShape && !TryStartSvgImportGroup(position))
						ShapeManager.Instance.AddAndSelectShape (position, uniqueID, true);
					// After adding, the shape manager switches to move mode and the canvas mouse
					// position is set to the drop point.
					ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
					DesktopInputManager.Instance.lastMousePositionOnCanvas = position;
				}
			}
		}

		void OnDrag( Vector2 delta)
		{	
			//Mini drag fix
			if( isPressed )
			{
				if( !dragged )
				{
					// Squared lengths avoid a square root: a move beyond 40 px (1600 squared)
					// marks a drag, which cancels both the tap and the long press.
					if( (mouseDownLocation - UICamera.currentTouch.pos).sqrMagnitude > (MAX_DRAG_THRESHOLD_FOR_TAP*MAX_DRAG_THRESHOLD_FOR_TAP) )
					{
						dragged = true;
                        return;
                    }
				}

				// A vertical move beyond 50 px sets draggedTooFarToAdd, and it stays set until the
				// next press.
				if( !draggedTooFarToAdd && Mathf.Abs ((mouseDownLocation - UICamera.currentTouch.pos).y) > MAX_DRAG_THRESHOLD_FOR_ADD )
				{
					draggedTooFarToAdd = true;
				}
			} 
            
		}	

		/// <summary>
		/// Can be called again with a different mesh. The change handler moves from the old mesh to
		/// the new one, so the old mesh no longer calls back.
		/// </summary>
		public void SetMeshInfo(DataModelMesh meshData)
		{
            isShape = true;
			isGroup = false;
			
			// Remove old event handler
			if( dataModelMesh != null)
			{
				dataModelMesh.onMeshChangedE -= OnMeshChanged;
			}
			
			// Stash mesh and register event handler
			dataModelMesh = meshData;
			
			if( dataModelMesh != null && target != null )
			{
				dataModelMesh.onMeshChangedE += OnMeshChanged;
				// For example, id 42 names the target "Shape42".
				target.name = "Shape" + dataModelMesh.uniqueID;
				OnMeshChanged();
				// The lock icon is updated only for buttons that have both a parent and a
				// grandparent. It shows for locked meshes except during a match replay.
				if (lockIconObject != null && transform.parent != null && transform.parent.parent != null)
				{	
					lockIconObject.SetActive(!dataModelMesh.unlocked && DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.matchReplay);
				}
			}
			else
			{
				Debug.LogWarning("SetMeshInfo called with null meshData " + meshData + " or target " + target);
			}
		}

		void OnMeshChanged()
		{

		}
	        
		Vector2 mouseDownLocation;
		/// <summary>
		/// Set by OnDrag once movement passes the tap threshold, and cleared on release.
		/// </summary>
		bool dragged = false;

		bool draggedTooFarToAdd = false;

		float timePressed = 0.0f;

		bool longPressDeleteOffered = false;

		/// <summary>
		/// Thresholds in touch pixels and seconds, used by OnDrag and Update.
		/// </summary>
		static float MAX_DRAG_THRESHOLD_FOR_ADD = 50.0f;
		static float MAX_DRAG_THRESHOLD_FOR_TAP = 40.0f;
		static float MAX_TIME_FOR_TAP = 1.0f;

	    /// <summary>
	    /// Filled in Awake from this object's UIDragScrollView.
	    /// </summary>
	    public UIDragScrollView dragPanelContents;
	}
}
