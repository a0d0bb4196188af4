using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Scrollable list with a letter bar; pressing or dragging on the bar scrolls the list to the
	/// first item of the letter under the finger.
	/// </summary>
	public class AlphabeticalList : MonoBehaviour {

		#region Instance variables
		
		public GameObject itemPrefab;			// List item game object prefab for the Uitable that will be instantiated
		public float itemHeight;					// hieght of the list item

		public UIScrollView listPanel;		// Main list panel
		public UITable itemTable;				// Game object that contains all the instantiated list items

		private UIButtonSelectable[] itemsInTable;		// itemsInTable to carry references to each item
		
		public GameObject navigationCollider;		// triangle collider in front of letter list
		public UILabel[] navigationLetters;			// references to labels on the right side

		public float[] startPositionForLetter;		// assign index for each letter for scroll positions

		private float navigationMin;				// minimum Y values of panels for calculation
		private float navigationMax;				// maximum Y values of panels for calculation
		/// <summary>
		/// Set in Start as letters per screen pixel, e.g. 26 letters over 520 px gives 0.05, so 100
		/// px below the top is index 5.
		/// </summary>
		private float navigationFactor; 			// letter scaler (i.e. if items = 3 then factor is 3/n where n is the hieght of the list)

		private int currentLetterIndex = -1;		// index of current letter highlighted
		
		public int marginSize = 20;					// y offset on top and bottom of navigation sections
		private int letterDefaultSize = 1;			// default font size of letters

		private bool calculatePosition; 			// just an on off switch for LateUpdate optimisation (instead of invoking repeating function)

		private Vector3 mousePosition;				// touch data of current position
		
		[HideInInspector]
		public string currentItem;					// currently selected item
		
		private bool bInit;
		
		#endregion
		
		#region Unity Methods
		void Awake(){
			if(!bInit){
				Init();
			}
		}
		
		/// <summary>
		/// Runs once, from Awake or from AddItemsToList, whichever comes first, so items can be
		/// added before this object has woken.
		/// </summary>
		void Init(){
			bInit = true;
			startPositionForLetter = new float[navigationLetters.Length];
			
			// set default letter to -1 in case there are no items beginning with that letter
			for(int i = 0; i < startPositionForLetter.Length; i++){
				// -1 marks a letter with no items; SelectLetterAt skips such entries and scrolls
				// to the next letter that has items.
				startPositionForLetter[i] = -1;
			}
			
			// if there is only one letter to navigate through then no need for colliders
			if(navigationCollider != null){			
				// dynamic touch interaction on the navigation list
				UIEventListener.Get(navigationCollider).onPress += OnNavigationListPressed;				// call this method with press event
				UIEventListener.Get(navigationCollider).onDrag += OnNavigationListDragged;				// call this method with drag event
			}

			// Assumes at least one navigation letter; an empty array throws here.
			letterDefaultSize = navigationLetters[0].fontSize;	// get default letter size from the one quick reference
		}
		
		void Start () {
			// without a navigation collider there is no letter bar to measure
			if(navigationCollider == null){
				return;
			}
			// find camera of navigation list to identify top and bottom of letter navigation bar
			// must have to do this because colliders are in worldspace but mouse position is in screen space.
			Camera cam = NGUITools.FindCameraForLayer(navigationCollider.layer);			// based on layer of the collider and not camera
			// The collider's bounds are in world space while touches are in screen pixels, so both
			// ends are projected through the camera that renders its layer.
			navigationMax = cam.WorldToScreenPoint(navigationCollider.GetComponent<Collider>().bounds.max).y - marginSize;		// (minus) padding because when we touch one of the edges, it was clipping off and restarting execution on other end.
			navigationMin = cam.WorldToScreenPoint(navigationCollider.GetComponent<Collider>().bounds.min).y + marginSize;		// (plus) padding
			// If the margins leave no height, max equals min and this divides by zero.
			navigationFactor = navigationLetters.Length / (navigationMax - navigationMin);	// get scaling factor so we don't have complex calculations in Update
		}
		
		void LateUpdate(){
			// if panel is pressed then calculate which letter has been hovered over and call select letter at index
			if (calculatePosition) {
				// Stays 0 (the top letter) when the touch is at or above navigationMax.
				int index = 0;						// Cache value for updater

				if (mousePosition.y <= navigationMin)			// condition for bottom most letter i.e. z
				{
					index = navigationLetters.Length - 1;
				} 
				else if(mousePosition.y < navigationMax)			// for other letters on the right side
				{
					// Measured down from the top because screen y grows upward while letters run
					// top to bottom.
					index = (int)((navigationMax - mousePosition.y) * navigationFactor);;
				}

				// Only reselects on a change, so holding still does not scroll the panel every
				// frame.
				if(index != currentLetterIndex){
					SelectLetterAt(index);
				}
			}
		}

		#endregion

		#region Private Methods
		
		private void OnNavigationListPressed(GameObject go, bool pressed)	// Called when press event is fired on the navigation list panel
		{
			if(pressed){
				mousePosition = Input.mousePosition;
				calculatePosition = true;
			}
			else
			{
				calculatePosition = false;
				// -1 only shrinks the highlighted letter back; no scroll happens.
				SelectLetterAt(-1);			// Unselect the letter currently pressed when mouse button is released
			}
		}
			
		private void OnNavigationListDragged(GameObject go, Vector2 delta)	// Called when dragged event is fired on the navigation list panel
		{
			mousePosition = Input.mousePosition;
			calculatePosition = true;
		}
			
		/// <summary>
		/// Enlarges the chosen letter by half, restores the previous one, and scrolls the list; any
		/// index outside the letter range only clears the highlight.
		/// </summary>
		private void SelectLetterAt(int index)		// selects letter at index and implements click functionality
		{ 
			// reset the size of the previous letter
			if(currentLetterIndex >= 0 && currentLetterIndex < navigationLetters.Length){
				navigationLetters[currentLetterIndex].fontSize = letterDefaultSize;
			}
			
			// change the reference of the current letter to new in the array
			if(index >= 0 && index < navigationLetters.Length){
				navigationLetters[index].fontSize = (int)(letterDefaultSize * 1.5f);
				
				// TouchToMove
				// Get Panel Region. 
				Bounds panelBounds = listPanel.bounds;				// Get current panel Bounds in world space (This is our movement bound, lowest bound)
				Vector4 panelRegion = listPanel.panel.finalClipRegion;	// Get maximum panel region
				
				float posY = panelBounds.size.y;				// Cache bottom most y value
				// Falls forward to the next letter that has items; if none do, posY stays at the
				// panel height and the list goes to its end.
				for(int i = index; i < startPositionForLetter.Length; i++){
					if(startPositionForLetter[i] >= 0){
						posY = startPositionForLetter[i];						// Get next available index for Y
						break;
					}
				}
				
				// Stops any scrolling momentum so it does not fight the jump below.
				listPanel.DisableScroll();
				
				// Check if the bottom of panel is overflowing the bottom bound
				if((posY + panelRegion.w) >= panelBounds.size.y){					// Add clipRegion height to posY. This will add additional panel height in terms of clipping panels so we don't  move the panel beyond
					
					// Move to bottom most position
					listPanel.PositionAtEnd();
					
				}else{
					
					// MoveRelative only moves by the number units specified, it doesn't refresh restraints
					// In Clipping model, the panel automatically moves to REGION relative. Clip region y imposes restraint with reference to zero and translates the effect to the center.
					// so we need to allow the panel to move below region to see items below (bottom boundary). Hence we need to add the baseClipRegion.y
					float moveBy = posY + (panelRegion.y - listPanel.panel.baseClipRegion.y) ;
					listPanel.MoveRelative(new Vector3(0, moveBy, 0));
				}
			}
			
			currentLetterIndex = index; 		// set current index
			
		}
		
		#endregion
		
		#region Public Methods
		/// <summary>
		/// items and codes are parallel arrays; codes[i] names the icon sprite for items[i]. Items
		/// are expected to be sorted alphabetically and non-empty, since the first character is
		/// read.
		/// </summary>
		public void AddItemsToList(ref string[] items, ref string[] codes){		// add parameter list of strings for items and their scene names to populate the UITable
			if(!bInit){
				Init();
			}
			
			char previousChar = ' ';				// track entry for letter
			int lastLetterIndex = - 1;				// previously counted letter index
			
			itemsInTable = new UIButtonSelectable[items.Length];
			
			// populate item table
			for(int i = 0; i < items.Length; i++){
				string item = items[i];
				char firstChar = item.ToUpper()[0];
				UIButtonSelectable itemButtonSelectable;
				
				// cache the first position of each letter
				if(previousChar != firstChar){

					// Once the last letter is reached, later first characters record nothing, so
					// the last letter keeps its first item's offset.
					if(lastLetterIndex < navigationLetters.Length - 1){
						bool found = false;
						
						// search for next item
						for(int j = lastLetterIndex + 1; j < navigationLetters.Length; j++){
							// The letter is taken from the first character of each label's
							// GameObject name, not its text.
							if(navigationLetters[j].name[0] == firstChar){
								lastLetterIndex = j;
								found = true;
								break;
							}
						}
						
						if(!found){
							// A first character not among the remaining letters (a digit, say) is
							// filed under the last letter.
							lastLetterIndex = navigationLetters.Length - 1;
						}
						
						// Offset of item i from the top, e.g. item 4 with height 60 and padding 10
						// starts at 280.
						startPositionForLetter[lastLetterIndex] = i * (itemHeight + itemTable.padding.y);
					}
					
					previousChar = firstChar;
				}

				// add item to table
				Transform itemTransform = ((GameObject)GameObject.Instantiate(itemPrefab)).transform;
				itemTransform.parent = itemTable.transform;
				itemTransform.localScale = Vector3.one;
				itemTransform.localPosition = Vector3.zero;
				itemTransform.name = item;

				// update label and icon
				((UILabel)itemTransform.Find("Items/Label").GetComponent<UILabel>()).text = item;
				((UISprite)itemTransform.Find("Items/Icon").GetComponent<UISprite>()).spriteName = codes[i];

				// cache for click functionality
				itemButtonSelectable = itemTransform.GetComponent<UIButtonSelectable>();
				itemButtonSelectable.selectableButtonRoot = itemTable.transform;
				itemsInTable[i] = itemButtonSelectable;

				// attach click event
				UIEventListener.Get(itemTransform.gameObject).onClick += OnListItemClicked;
			}
			
			// Asks the table to lay the new children out on its next update.
			itemTable.repositionNow = true;
		}
		
		#endregion
		
		#region Event Methods
		private void OnListItemClicked(GameObject go){
			if(go.GetComponent<UIButtonSelectable>().isSelected){
				currentItem = go.name;
			}
		}
		#endregion
		
		#region Interface Methods
		/// <summary>
		/// Selects the item whose name matches and deselects all others; throws if no items were
		/// added yet.
		/// </summary>
		public void SelectListItem(string newSelection){
			currentItem = newSelection;
			foreach(UIButtonSelectable item in itemsInTable){
				if(item.name == newSelection){
					if(!item.isSelected){
						item.ChangeSelection(true);
					}
				}else{
					if(item.isSelected){
						item.ChangeSelection(false);
					}
				}
			}
		}
		#endregion
		
	}
}
