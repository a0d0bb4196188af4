/*
 * Drives one design entry in a scroll list: it shows the design's title and thumbnail on a button,
 * raises an external event carrying the design's uid when clicked, and turns a loading image on or
 * off. A state machine first calls PreLoadInformation to request a cover picture, then calls Init,
 * SetItemData and the loading-image toggles once the data is ready. Init and PreLoadInformation
 * both record the uid that IsCurrentUIDMatch compares reply uids against. This lets a recycled
 * entry ignore replies meant for an earlier design. The entry owns the sprite it builds from the
 * thumbnail and destroys it when the sprite is replaced or the object is destroyed.
 */
using Custom.Editor;
using CyneRa.Common;
using Custom.PriorityEventService;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene.DataCaching;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
	public class DesignScrollViewObject : ScrollViewObjectBase
	{
		/// <summary>
		/// Overrides the base's parameterless Init with no work; setup happens in Init(DesignInfo).
		/// </summary>
		public override void Init()
		{
		}

		/// <summary>
		/// Only the sprite this object created in SetItemData is destroyed here, not the thumbnail
		/// texture it wraps.
		/// </summary>
		private void OnDestroy()
		{
			if (this._cachedSprite != null)
			{
				Object.Destroy(this._cachedSprite);
			}
		}

		public override void Init(DesignInfo itemData)
		{
			this.GetDeviceMemoryTable();
			this._currentUID = itemData.globalUID;
			// Removing before adding keeps a single click listener even when Init runs again for a
			// recycled entry.
			this._mButton.onClick.RemoveListener(new UnityAction(this.OnButtonClicked));
			this._mButton.onClick.AddListener(new UnityAction(this.OnButtonClicked));
		}

		private void OnButtonClicked()
		{
			this._externalEventNotifier.NotifyEvent("PlanetCollab_OnAddDesignInfoData", new CustomEventData
			{
				CustomStringData = this._currentUID
			});
		}

		public override void SetItemData(DesignInfo itemData)
		{
			// Clears the previous title and sprite first so nothing from an earlier design stays
			// visible, and destroys the old sprite so refreshes do not pile up sprites.
			this._mNameText.text = "";
			this._mButton.image.sprite = null;
			if (this._cachedSprite != null)
			{
				Object.Destroy(this._cachedSprite);
				this._cachedSprite = null;
			}
			// Falls back to linkedTitle when title is null or empty; if both are empty, the text
			// stays blank and the localizer below restores its initial key text instead.
			this._mNameText.text = (string.IsNullOrEmpty(itemData.title) ? itemData.linkedTitle : itemData.title);
			LocalizedTextExtension nameLocalizer = this._mNameText.GetComponent<LocalizedTextExtension>();
			if (nameLocalizer)
			{
				if (this._mNameText.text == "")
				{
					nameLocalizer.SetIgnoreKeyChangesRuntime(false);
					nameLocalizer.LocalisedKey = nameLocalizer.initialKey;
					nameLocalizer.GetCacheData();
					nameLocalizer.LocaliseAndFormatToCurrentLanguage();
				}
				else
				{
					// A real title was set, so the localizer is told to ignore key changes rather
					// than overwrite it.
					nameLocalizer.SetIgnoreKeyChangesRuntime(true);
				}
			}
			this._designTitleMarquee.StartTextMarquee();
			// Wraps the whole thumbnail with a centred pivot; for example, a 256 x 144 texture
			// gives Rect(0, 0, 256, 144). snapshotThumbnail must be non-null here.
			this._cachedSprite = Sprite.Create(itemData.snapshotThumbnail, new Rect(0f, 0f, (float)itemData.snapshotThumbnail.width, (float)itemData.snapshotThumbnail.height), new Vector2(0.5f, 0.5f));
			this._cachedSprite.name = "DesignSnapshot_" + itemData.globalUID;
			this._mButton.image.sprite = this._cachedSprite;
		}

		public override void DeactivateLoadingImage()
		{
			if (this._loadingImage == null)
			{
				return;
			}
			if (this._loadingImage.gameObject.activeInHierarchy)
			{
				this._loadingImage.gameObject.SetActive(false);
			}
		}

		public override void ActivateLoadingImage()
		{
			if (this._loadingImage == null)
			{
				return;
			}
			if (!this._loadingImage.gameObject.activeInHierarchy)
			{
				this._loadingImage.gameObject.SetActive(true);
			}
		}

		public override void PreLoadInformation(DesignInfo itemData, GameObject callbackObject)
		{
			this.ActivateLoadingImage();
			this._currentUID = itemData.globalUID;
			// Sends an event tuple of uid, design, the object the reply is for, and two true
			// flags; the loading image stays on until DeactivateLoadingImage runs.
			this._externalEventNotifier.NotifyEvent("SocialQueryEvent_Request_GetCoverPicture", new System.ValueTuple<string, DesignInfo, GameObject, bool, bool>(this._currentUID, itemData, callbackObject, true, true));
		}

		public override bool IsCurrentUIDMatch(string uid)
		{
			if (this._currentUID != uid)
			{
				return false;
			}
			return true;
		}

		private void OnEnable()
		{
			this._designTitleMarquee.StartTextMarquee();
		}

		private void GetDeviceMemoryTable()
		{
			// A score of 4GB or less marks the device as low memory, while every other score,
			// including Above_16GB, clears the flag.
			switch (PlanetCollabDataCachingHelper.GetDeviceMemoryScore(this._deviceMemorySizeTable.MemorySizeToIntSerializableDictionary, this._deviceMemorySizeTable.isDebugMode))
			{
			case DeviceMemorySizeType.BelowOrEqual_1GB:
			case DeviceMemorySizeType.BelowOrEqual_2GB:
			case DeviceMemorySizeType.BelowOrEqual_4GB:
				this._isDeviceLowMemory = true;
				return;
			case DeviceMemorySizeType.Above_16GB:
			default:
				this._isDeviceLowMemory = false;
				return;
			}
		}

		[SerializeField]
		private TextMeshProUGUI _mNameText;

		[SerializeField]
		private Button _mButton;

		[SerializeField]
		private Image _loadingImage;

		[SerializeField]
		private EventNotifier _externalEventNotifier;

		[SerializeField]
		private PlanetCollab_TextMarquee _designTitleMarquee;

		[SerializeField]
		private MemorySizeToIntSerializableDictionaryScriptable _deviceMemorySizeTable;

		private Sprite _cachedSprite;

		private string _currentUID;

		[SerializeField]
		[InspectorReadOnly]
		private bool _isDeviceLowMemory;
	}
}
