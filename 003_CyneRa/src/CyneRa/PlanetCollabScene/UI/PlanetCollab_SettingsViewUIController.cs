/*
 * Applies, restores and saves the planet scene's settings: camera sensitivity, four volumes,
 * language, graphics preset, render scale and player-list display. Changes arrive as local events
 * from the settings UI. Each is sent to the rest of the scene as an external event and written to
 * PlayerPrefs. On the loading-done cutscene event, the saved values are replayed once through the
 * same handlers. The external blackboard supplies the planet summary, the downscale render
 * texture, the default resolution and the active player dictionary. The local blackboard receives
 * the planet name, the planet code and a (name, level) player list for the view.
 */
using DG.Tweening;
using CyneRa.FishNetModule.Common;
using System.Collections.Generic;
using UnityEngine;
using static CyneRa.PlanetCollabScene.PlanetCameraSystem.PlanetCamera_BaseCameraFSM;
using TMPro;
using SmartLocalization;
using System;
using CyneRa.Common.DataModels;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_SettingsViewUIController : PlanetCollab_BaseViewUIController
	{
		[SerializeField]
		private DataBlackboard _externalBlackBoard;
		[Custom.Editor.InspectorReadOnly]
		[SerializeField]
		private RenderTexture _downScaleRenderTexture;
		/// <summary>
		/// Guards the one-time restore of saved settings in OnExternalEventReceived.
		/// </summary>
		private bool _animateOnce;

		/// <summary>
		/// The ordinals are the ints saved under the language key and sent by the UI, so reordering
		/// members changes what saved values mean.
		/// </summary>
		public enum LanguageSelection
		{
			ARABIC,
			CHINESE_TRADITIONAL,
			CHINESE_SIMPLIFIED,
			ENGLISH_UK,
			ENGLISH_US,
			SPANISH,
			UKRANIAN,
		}
		/// <summary>
		/// The member order here gives the index into the language manager's cultureInfos. Members
		/// are matched to LanguageSelection by name, so both enums need identical spellings.
		/// </summary>
		private enum LangaugeRemapToLanguageManager
		{
			CHINESE_SIMPLIFIED,
			SPANISH,
			ENGLISH_US,
			UKRANIAN,
			ENGLISH_UK,
			CHINESE_TRADITIONAL,
			ARABIC
		}

		private void Awake()
		{
			// Removing before adding keeps a handler from being registered twice.
			_externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
			_externalEventNotifier.OnEventNotified += OnExternalEventReceived;
			_localEventNotifier.OnEventNotified -= OnLocalEventReceived;
			_localEventNotifier.OnEventNotified += OnLocalEventReceived;

			_animateOnce = false;
		}

		private void OnEnable()
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_BlurSettingChange", true);
		}

		private void OnDisable()
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_BlurSettingChange", false);
		}

		private void OnDestroy()
		{
			// Resets the global anti-aliasing that ConfigAntiAliasing changed.
			QualitySettings.antiAliasing = 0;

			_externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
			_localEventNotifier.OnEventNotified -= OnLocalEventReceived;
		}

		private void OnExternalEventReceived(string eventName, object eventData)
		{
			switch (eventName)
			{
				case "PlanetCollab_TriggerLoadingDoneCutscene":
				{
					// Later cutscene events are ignored, so saved settings are restored only once
					// per instance.
					if (_animateOnce == true)
					{
						return;
					}
					// Sensitivity is saved on the slider's 0–100 scale and sent divided by 100; a
					// saved 80 becomes 0.8, and no key gives 0.5.
					_externalEventNotifier.NotifyEvent("CameraFSMEvent_OnSensitivitySettingsChange", PlayerPrefs.HasKey("PlanetCollab_PlayerPref_CameraSensitivity") ? (float)PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_CameraSensitivity") / 100f : 0.5f);

					float musicVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_MasterVolume") ? (float)PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_MasterVolume") : 50f;
					// Each handler writes its value back, so defaults of 50 become saved values
					// after the first run.
					OnMasterVolumeSettingChange(musicVolume);

					float bgVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_BackgroundVolume") ? (float)PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_BackgroundVolume") : 50f;
					OnBackgroundVolumeSettingChange(bgVolume);

					float sfxVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_SFXVolume") ? (float)PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_SFXVolume") : 50f;
					OnSFXVolumeSettingChange(sfxVolume);

					float narrativeVolume = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_NarrativeVolume") ? (float)PlayerPrefs.GetFloat("PlanetCollab_PlayerPref_NarrativeVolume") : 50f;
					OnNarrativeVolumeSettingChange(narrativeVolume);

					// With no saved key, ENGLISH_UK (3) is used, which maps to cultureInfos[4].
					int languageIndex = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_Language") ? PlayerPrefs.GetInt("PlanetCollab_PlayerPref_Language") : (int)LanguageSelection.ENGLISH_UK;
					OnLanguageChange(languageIndex);

					// Read before the graphics setting because that call saves its preset's render
					// scale over it; a saved percentage then wins, and with none the preset's stays.
					bool hasSavedRenderScale = PlayerPrefs.HasKey("PlanetCollab_PlayerPref_RenderScalePercentage");
					int renderScale = PlayerPrefs.GetInt("PlanetCollab_PlayerPref_RenderScalePercentage");

					if (PlayerPrefs.HasKey("PlanetCollab_PlayerPref_QualityLevel"))
					{
						int graphicSettings = PlayerPrefs.GetInt("PlanetCollab_PlayerPref_QualityLevel");
						OnGraphicSettingChange(graphicSettings);
					}
					else
					{
						InitialiseGraphicSettings();
					}

					if (hasSavedRenderScale)
					{
						OnRenderScaleChange(renderScale);
					}

					// Copies the planet's display name and code into the local blackboard for the
					// settings view to show.
					_externalBlackBoard.TryGetData("PlanetCollab_CurrentPlanetSummaryInfo", out object info);
					PlanetSummaryInfo summaryInfo = info as PlanetSummaryInfo;
					_localDataBlackboard.TryAddData("PlanetCollab_Settings_PlanetName", summaryInfo.displayName);
					_localDataBlackboard.TryAddData("PlanetCollab_Settings_PlanetCode", summaryInfo.planetCode);

					_animateOnce = true;
					break;
				}
				case "PlanetCollab_OnOtherPlayerSpawned":
				{
					// Spawns rebuild the list after a 0.5 s delay through Invoke by method name;
					// despawns rebuild it at once.
					Invoke("HandleRequestPlayerList", 0.5f);
					break;
				}
				case "PlanetCollab_OnOtherPlayerDespawned":
				{
					HandleRequestPlayerList();
					break;
				}
			}
		}

		private void InitialiseGraphicSettings()
		{
			// Mobile devices get preset 0 when reporting at most 4000 MB of system memory,
			// otherwise preset 2; all other platforms get preset 4.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) //android or apple
			{
				if (SystemInfo.systemMemorySize <= 4000) //4gb devices
				{
					OnGraphicSettingChange(0);
				}
				else
				{
					OnGraphicSettingChange(2);
				}
			}
			else
			{
				OnGraphicSettingChange(4);
			}
		}

		public void InitSettingsView()
		{
			_localEventNotifier.NotifyEvent("PlanetCollab_Settings_Init", null);
		}

		private void OnLocalEventReceived(string eventName, object eventData)
		{
			switch (eventName)
			{
				case "PlanetCollab_Settings_PlayerName":
				{
					// Each cast must match the boxed type the sender used: bool, float or int. A
					// mismatch throws an InvalidCastException.
					OnPlayerNameSettingChange((bool)eventData);
					break;
				}
				case "PlanetCollab_Settings_PlayerLevel":
				{
					OnPlayerLevelSettingChange((bool)eventData);
					break;
				}
				case "PlanetCollab_Settings_CameraSensitivity":
				{
					OnCameraSensitivitySliderChange((float)eventData);
					break;
				}
				case "PlanetCollab_Settings_LanguageChange":
				{
					OnLanguageChange((int)eventData);
					break;
				}
				case "PlanetCollab_Settings_Graphics":
				{
					OnGraphicSettingChange((int)eventData);
					break;
				}
				case "PlanetCollab_Settings_MasterVolume":
				{
					OnMasterVolumeSettingChange((float)eventData);
					break;
				}
				case "PlanetCollab_Settings_BackgroundVolume":
				{
					OnBackgroundVolumeSettingChange((float)eventData);
					break;
				}
				case "PlanetCollab_Settings_SFXVolume":
				{
					OnSFXVolumeSettingChange((float)eventData);
					break;
				}
				case "PlanetCollab_Settings_NarrativeVolume":
				{
					OnNarrativeVolumeSettingChange((float)eventData);
					break;
				}
				case "PlanetCollab_Settings_RenderScalePercentage":
				{
					OnRenderScaleChange((float)eventData);
					break;
				}
				case "PlanetCollab_Settings_RequestPlayerList":
				{
					HandleRequestPlayerList();
					break;
				}
			}
		}

		private void OnPlayerNameSettingChange(bool b)
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_PlayerNameSettingChange", b);
			PlayerPrefs.SetInt("PlanetCollab_PlayerPref_PlayerName", b == true ? 1 : 0);
		}

		private void OnPlayerLevelSettingChange(bool b)
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_PlayerLevelSettingChange", b);
			PlayerPrefs.SetInt("PlanetCollab_PlayerPref_PlayerLevel", b == true ? 1 : 0);
		}

		private void OnCameraSensitivitySliderChange(float f)
		{
			_externalEventNotifier.NotifyEvent("CameraFSMEvent_OnSensitivitySettingsChange", f / 100f);
			PlayerPrefs.SetFloat("PlanetCollab_PlayerPref_CameraSensitivity", f);
		}

		private void OnLanguageChange(int i)
		{
			// Any int outside 0–6 becomes an unnamed enum value whose ToString is the number, so
			// no name matches and the method returns without changing or saving anything.
			LanguageSelection selection = (LanguageSelection)i;

			int index = -1;
			string[] enumNames = Enum.GetNames(typeof(LangaugeRemapToLanguageManager));
			for (int j = 0; j < enumNames.Length; j++)
			{
				// ARABIC, 0 here, matches position 6 in the remap enum, so cultureInfos[6] is
				// chosen.
				if (enumNames[j] == selection.ToString())
				{
					index = j;
					break;
				}
			}

			if (index == -1)
			{
				return;
			}

			LanguageManager.Instance.ChangeLanguage(LanguageManager.Instance.GetAvailableLanguages.cultureInfos[index]);
			PlayerPrefs.SetInt("PlanetCollab_PlayerPref_Language", i);
		}

		private void OnGraphicSettingChange(int i)
		{
			// Values other than 0–4 still send this event and are saved, but change no render
			// scale, quality, shadows, anti-aliasing or fog.
			_externalEventNotifier.NotifyEvent("PlanetCollab_GraphicSettingChange", i);

			switch (i)
			{
				case 4:
				{
					// Presets 4 to 0 set render scale 100/80/60/40/20. The top two use Unity
					// quality level 3 with anti-aliasing; the lower three use level 0 without it.
					// Each call also overwrites the saved render scale.
					OnRenderScaleChange(100);
					QualitySettings.SetQualityLevel(3);
					QualitySettings.shadowDistance = 30f;
					// Must follow SetQualityLevel, because ConfigAntiAliasing reads the now-active
					// level's name.
					ConfigAntiAliasing(true);
					_externalEventNotifier.NotifyEvent("PlanetCollab_FogSettingChange", 4);
					break;
				}
				case 3:
				{
					OnRenderScaleChange(80);
					QualitySettings.SetQualityLevel(3);
					QualitySettings.shadowDistance = 30f;
					ConfigAntiAliasing(true);
					_externalEventNotifier.NotifyEvent("PlanetCollab_FogSettingChange", 3);
					break;
				}
				case 2:
				{
					OnRenderScaleChange(60);
					QualitySettings.SetQualityLevel(0);
					QualitySettings.shadowDistance = 30f;
					ConfigAntiAliasing(false);
					_externalEventNotifier.NotifyEvent("PlanetCollab_FogSettingChange", 2);
					break;
				}
				case 1:
				{
					OnRenderScaleChange(40);
					QualitySettings.SetQualityLevel(0);
					QualitySettings.shadowDistance = 30f;
					ConfigAntiAliasing(false);
					_externalEventNotifier.NotifyEvent("PlanetCollab_FogSettingChange", 1);
					break;
				}
				case 0:
				{
					OnRenderScaleChange(20);
					QualitySettings.SetQualityLevel(0);
					QualitySettings.shadowDistance = 30f;
					ConfigAntiAliasing(false);
					_externalEventNotifier.NotifyEvent("PlanetCollab_FogSettingChange", 0);
					break;
				}
			}

			PlayerPrefs.SetInt("PlanetCollab_PlayerPref_QualityLevel", i);
		}

		private void OnMasterVolumeSettingChange(float f)
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_MasterVolumeSettingChange", f);
			PlayerPrefs.SetFloat("PlanetCollab_PlayerPref_MasterVolume", f);
		}

		private void OnBackgroundVolumeSettingChange(float f)
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_BackgroundVolumeSettingChange", f);
			PlayerPrefs.SetFloat("PlanetCollab_PlayerPref_BackgroundVolume", f);
		}

		private void OnSFXVolumeSettingChange(float f)
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_SFXVolumeSettingChange", f);
			PlayerPrefs.SetFloat("PlanetCollab_PlayerPref_SFXVolume", f);
		}

		private void OnNarrativeVolumeSettingChange(float f)
		{
			_externalEventNotifier.NotifyEvent("PlanetCollab_NarrativeVolumeSettingChange", f);
			PlayerPrefs.SetFloat("PlanetCollab_PlayerPref_NarrativeVolume", f);
		}

		private void OnRenderScaleChange(float f)
		{
			// Both blackboard entries are required; if either is missing, nothing is resized or
			// saved.
			if (_externalBlackBoard.TryGetData("PlanetCollab_CameraDownScaleRenderTexture", out object downScaleRenderTextureObj) == true)
			{
				if (_externalBlackBoard.TryGetData("PlanetCollab_DefaultScreenResolution", out object defaultScreenResolutionObj) == true)
				{
					(int, int)? defaultScreenResolution = defaultScreenResolutionObj as (int, int)?;
					if (defaultScreenResolution == null)
					{
						Debug.LogError("[PlanetCollab_SettingsViewUIController]: invalid resolution");
						return;
					}

					_downScaleRenderTexture = (RenderTexture)downScaleRenderTextureObj;
					// The texture is released before its size changes and then recreated with the
					// new dimensions.
					_downScaleRenderTexture.Release();
					// Both sides scale by percent and are truncated; 1920×1080 at 60 gives
					// 1152×648.
					_downScaleRenderTexture.width = (int)((float)defaultScreenResolution.Value.Item1 * (f / 100));
					_downScaleRenderTexture.height = (int)((float)defaultScreenResolution.Value.Item2 * (f / 100));
					_downScaleRenderTexture.Create();

					// The fraction is dropped when saving, so 62.7 is stored as 62.
					PlayerPrefs.SetInt("PlanetCollab_PlayerPref_RenderScalePercentage", (int)f);
				}
			}
		}

		private void ConfigAntiAliasing(bool b)
		{
			// On Metal, anti-aliasing is always 0.
			if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Metal)
			{
				if (b == false)
				{
					QualitySettings.antiAliasing = 0;
				}
				else
				{
					// The level is looked up by its name in the project's quality list: Beautiful
					// and Fantastic get 8× MSAA, Good and Simple get 4×, and anything else gets
					// none.
					switch (QualitySettings.names[QualitySettings.GetQualityLevel()])
					{
						case "Beautiful":
						case "Fantastic":
						{
							QualitySettings.antiAliasing = 8;
							break;
						}
						case "Good":
						{
							QualitySettings.antiAliasing = 4;
							break;
						}
						case "Simple":
						{
							QualitySettings.antiAliasing = 4;
							break;
						}
						default:
						{
							QualitySettings.antiAliasing = 0;
							break;
						}
					}
				}
			}
			else
			{
				QualitySettings.antiAliasing = 0;
			}
		}

		private void HandleRequestPlayerList()
		{
			if (_externalBlackBoard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out object dictObj) == false)
			{
				return;
			}

			Dictionary<int, GameRoomPlayerInfo> dict = dictObj as Dictionary<int, GameRoomPlayerInfo>;
			if (dict == null)
			{
				return;
			}

			List<(string, string)> playerList = new List<(string, string)>();

			foreach (KeyValuePair<int, GameRoomPlayerInfo> entry in dict)
			{
				// Each playerInfo is comma-separated, with the name at field 1 and the level at
				// field 2.
				string[] split = entry.Value.playerInfo.Split(',');
				if (split == null)
				{
					return;
				}

				// Any entry with fewer than three fields aborts the whole rebuild, leaving the
				// previous list and sending no notification.
				if (split.Length < 2)
				{
					return;
				}
				string playerName = split[1];

				if (split.Length < 3)
				{
					return;
				}
				string playerLevel = split[2];

				playerList.Add((playerName, playerLevel));
			}

			// The old list is removed first so the new one takes its place, then the view is told
			// to rebuild.
			_localDataBlackboard.TryRemoveData("PlanetCollab_Settings_PlayerList");
			_localDataBlackboard.TryAddData("PlanetCollab_Settings_PlayerList", playerList);
			_localEventNotifier.NotifyEvent("PlanetCollab_Settings_InitPlayerList", null);
		}
	}
}
