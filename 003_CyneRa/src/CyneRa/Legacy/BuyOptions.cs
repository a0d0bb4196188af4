/*
 * Shows a purchase panel with four dropdowns (deck width, shipment location, trucks, wheels)
 * filled from price tables on HandleSocialEvents.Instance, and keeps a total price label in step
 * with the choices. Each table is an array of dictionaries read by their "name" and "price" keys.
 * The names fill the dropdowns, and each change handler looks the chosen name up again, stores the
 * matching entry in a current* field and re-sums the total. A basic/complete deck toggle pair
 * hides or shows the trucks and wheels area and resizes the background to match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
public class BuyOptions : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the live panel only while one exists.
	/// </summary>
	public static BuyOptions Instance;
	public UIPopupList listWidths;
	public UIPopupList listShipment;
	public UIPopupList listTrucks;
	public UIPopupList listWheels;
	public UISprite spriteListWidth;
	public UISprite spriteListShipment;
	public UISprite spriteListTruck;
	public UISprite spriteListWheel;
	public UIToggle basicDeck;
	public UIToggle completeDeck;
	public GameObject additionalOptions;
	public Transform popupBackground;
	public Transform backgroundBorderTransform;
	/// <summary>
	/// Height in local scale units that is added to or removed from the background when the trucks
	/// and wheels area is shown or hidden.
	/// </summary>
	public int wheelsAndTrucksAreaHeight = 40;
	public UILabel totalPrice;
	/// <summary>
	/// Price-table entry for the chosen deck width, or null when the chosen name has no entry; the
	/// three fields below work the same way.
	/// </summary>
	public Dictionary<string, object> currentWidth;
	public Dictionary<string, object> currentShipmentLocation;
	public Dictionary<string, object> currentTrucks;
	public Dictionary<string, object> currentWheels;
	private UIButtonSelectable buyButton;
	void OnDestroy() {
		// Drops the selection state of the buy button found in Start before the panel goes away.
		if (buyButton != null) { buyButton.ChangeSelection(false); buyButton = null; }
		Instance = null;
	}
	void Awake() {
		Instance = this;
	}
	void Start() {
		RefreshLists();
		// The buy button is only looked up when the shape editor is enabled; otherwise buyButton
		// stays null and OnDestroy skips it.
		if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled) {
			var buyButtonObject = GameObject.Find("Button (Buy)");
			if (buyButtonObject != null) buyButton = buyButtonObject.GetComponent<UIButtonSelectable>();
		}
	}
	/// <summary>
	/// Refills all four dropdowns, then runs each change handler with the list's current value so
	/// the current* fields and the total match what is shown.
	/// </summary>
	public void RefreshLists() {
		AddDropdownListItems(listWidths, HandleSocialEvents.Instance.deckPrices);
		AddDropdownListItems(listShipment, HandleSocialEvents.Instance.shipmentPrices);
		AddDropdownListItems(listTrucks, HandleSocialEvents.Instance.truckPrices);
		AddDropdownListItems(listWheels, HandleSocialEvents.Instance.wheelPrices);
		OnDeckWidthChange(listWidths.value);
		OnShipmentLocationChange(listShipment.value);
		OnTrucksChange(listTrucks.value);
		OnWheelsChange(listWheels.value);
	}
	/// <summary>
	/// Shows a localized confirmation popup and then destroys the whole panel object.
	/// </summary>
	void OnPaymentCompleted() {
		PopupManager.Instance.ShowInfoPopup (global::SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitle59", true), global::SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContent45", true), global::SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOk", true));
		Destroy(gameObject);
	}
	void OnPaymentCancelled() {
	}
	void AddDropdownListItems(UIPopupList popupList, Dictionary<string, object>[] listItems) {
		// Cleared first so a repeated RefreshLists does not append duplicates; a null table leaves
		// the list empty.
		popupList.items.Clear();
		if (listItems != null) {
			foreach (Dictionary<string, object> priceEntry in listItems) {
				popupList.items.Add((string)priceEntry["name"]);
			}
		}
	}
	public void OnDropdownClicked() {
		UIPopupList clickedList = null;
		UISprite listSprite = null;
		if (UIPopupList.current != null) {
			if (UIPopupList.current == listWidths) {
				clickedList = listWidths;
				listSprite = spriteListWidth;
			}
			else if (UIPopupList.current == listShipment) {
				clickedList = listShipment;
				listSprite = spriteListShipment;
			}
			else if (UIPopupList.current == listTrucks) {
				clickedList = listTrucks;
				listSprite = spriteListTruck;
			}
			else if (UIPopupList.current == listWheels) {
				clickedList = listWheels;
				listSprite = spriteListWheel;
			}
		}
		// listSprite is set whenever clickedList is, so it is only read when non-null.
		if (clickedList != null && listSprite.transform.localScale.x < (float)clickedList.backgroundWidth) {
			listSprite.transform.localScale = new Vector3(clickedList.backgroundWidth, listSprite.transform.localScale.y, listSprite.transform.localScale.z);
			BoxCollider boxCollider = (BoxCollider)clickedList.GetComponent<Collider>();
			boxCollider.size = new Vector3(clickedList.backgroundWidth, boxCollider.size.y, boxCollider.size.z);
			boxCollider.center = new Vector3((float)clickedList.backgroundWidth / 2f, boxCollider.center.y, boxCollider.center.z);
		}
	}
	/// <summary>
	/// Runs on every toggle change but acts only on the toggle becoming checked, with
	/// completeDeck.value deciding the direction. Switching to basic hides the extra area, shrinks
	/// the background by wheelsAndTrucksAreaHeight and re-prices trucks and wheels as "none".
	/// Switching to complete does the reverse and resets both lists to "standard". The activeSelf
	/// checks stop a repeated event from resizing twice.
	/// </summary>
	void OnDeckOptionChanged(bool isChecked) {
		if (isChecked) {
			if (additionalOptions.activeSelf && !completeDeck.value) {
				additionalOptions.SetActive(false);
				popupBackground.localScale -= new Vector3(0f, wheelsAndTrucksAreaHeight);
				if (backgroundBorderTransform != null) {
					backgroundBorderTransform.localScale -= new Vector3(0f, wheelsAndTrucksAreaHeight);
				}
				// If a table has no entry named "none", the lookup returns null and that item adds
				// nothing to the total.
				OnTrucksChange("none");
				OnWheelsChange("none");
			}
			else if (!additionalOptions.activeSelf && completeDeck.value) {
				popupBackground.localScale += new Vector3(0f, wheelsAndTrucksAreaHeight);
				if (backgroundBorderTransform != null) {
					backgroundBorderTransform.localScale += new Vector3(0f, wheelsAndTrucksAreaHeight);
				}
				additionalOptions.SetActive(true);
				listTrucks.value = "standard";
				listWheels.value = "standard";
				OnTrucksChange(listTrucks.value);
				OnWheelsChange(listWheels.value);
			}
		}
	}
	void OnDeckWidthChange(string selectedItem) {
		currentWidth = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.deckPrices);
		RefreshPrice();
	}
	void OnShipmentLocationChange(string selectedItem) {
		currentShipmentLocation = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.shipmentPrices);
		RefreshPrice();
	}
	void OnTrucksChange(string selectedItem) {
		currentTrucks = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.truckPrices);
		RefreshPrice();
	}
	void OnWheelsChange(string selectedItem) {
		currentWheels = FindCurrentSelection(selectedItem, HandleSocialEvents.Instance.wheelPrices);
		RefreshPrice();
	}
	/// <summary>
	/// Linear scan returning the first entry whose "name" equals the selection, or null when
	/// nothing matches or the table is null.
	/// </summary>
	Dictionary<string, object> FindCurrentSelection(string selectedItem, Dictionary<string, object>[] listItems) {
		Dictionary<string, object> result = null;
		if (listItems != null) {
			foreach (Dictionary<string, object> priceEntry in listItems) {
				if ((string)priceEntry["name"] == selectedItem) {
					result = priceEntry;
					break;
				}
			}
		}
		return result;
	}
	/// <summary>
	/// Adds the "price" of every non-null selection; e.g. width 120 plus shipment 30 with no trucks
	/// or wheels shows "$150". Each price must be stored as a boxed int for the casts to succeed.
	/// </summary>
	void RefreshPrice() {
		int total = 0;
		if (currentWidth != null) {
			total += (int)currentWidth["price"];
		}
		if (currentShipmentLocation != null) {
			total += (int)currentShipmentLocation["price"];
		}
		if (currentTrucks != null) {
			total += (int)currentTrucks["price"];
		}
		if (currentWheels != null) {
			total += (int)currentWheels["price"];
		}
		totalPrice.text = "$" + total.ToString();
	}
}}
