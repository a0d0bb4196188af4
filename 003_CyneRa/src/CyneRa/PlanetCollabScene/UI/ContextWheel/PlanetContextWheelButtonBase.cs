/*
 * Context-wheel button that sets itself up from its action data. It localizes its label from the
 * action name and routes clicks through m_button. It then disables itself when the current
 * planet's config settings on the data blackboard forbid the action. Ping actions depend on
 * PlayerComm_AllowPing. Build actions depend on DesignSetting_AddingStrategy combined with the
 * user's school or admin flags. In each case a missing blackboard entry leaves the button enabled.
 */
using Custom.ContextWheel;
using Custom.PriorityEventService;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Common.DataModels;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI.ContextWheel
{
	public class PlanetContextWheelButtonBase : GenericContextWheelButton
	{
		[Header("Components")]
		[SerializeField]
		private Image _borderImage;

		[SerializeField]
		private Image _innerDisableImage;

		[SerializeField]
		private DataBlackboard _externalDataBlackboard;

		public PlanetContextWheelButtonType ButtonType { get; private set; }

		public override void InitUI(GenericContextWheelAction actionData, GenericContextWheel parentContextWheel, bool basedOnSceneSapece)
		{
			// Clicks are wired to m_button further down, and this other button component is
			// switched off.
			doozyUIButton.enabled = false;
			ParentContextWheel = parentContextWheel;
			BasedOnSceneSapece = basedOnSceneSapece;
			if (!BasedOnSceneSapece)
			{
				// A wheel not placed in scene space moves its button onto the layer named UI.
				base.gameObject.layer = LayerMask.NameToLayer("UI");
			}
			if (actionData != null)
			{
				LocalizedTextExtension textLocalizer = textMesh.GetComponent<LocalizedTextExtension>();
				if (textLocalizer)
				{
					textLocalizer.LocalisedKey = actionData.actionName;
					// The cache is refreshed after the key changes and before localizing, so the
					// text uses the new key.
					textLocalizer.GetCacheData();
					textLocalizer.LocaliseAndFormatToCurrentLanguage();
				}
				LocalContextWheelAction = actionData;
				m_button.onClick.AddListener(OnContextWheelButtonClicked);
				LocalContextWheelAction.OnActionInit(parentContextWheel, this);
				// The ping button is disabled only when the settings exist and explicitly forbid
				// pinging.
				if (actionData is PlanetContextWheelPingAction && _externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var pingSettings) && !(pingSettings as PlanetCollabConfigSettings).PlayerComm_AllowPing)
				{
					m_button.interactable = false;
				}
				if (actionData is PlanetContextWheelBuildAction && _externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out var buildSettings))
				{
					switch ((buildSettings as PlanetCollabConfigSettings).DesignSetting_AddingStrategy)
					{
					case PlanetDesignAddStrategy.SchoolUserOnly:
						// A missing IsSchoolUser entry leaves the button enabled; only a stored
						// false disables it. AdminOnly follows the same rule with IsAdmin.
						if (_externalDataBlackboard.TryGetData("PlanetCollab_ME_IsSchoolUser", out var isSchoolUser) && !(bool)isSchoolUser)
						{
							m_button.interactable = false;
						}
						break;
					case PlanetDesignAddStrategy.AdminOnly:
						if (_externalDataBlackboard.TryGetData("PlanetCollab_ME_IsAdmin", out var isAdmin) && !(bool)isAdmin)
						{
							m_button.interactable = false;
						}
						break;
					case PlanetDesignAddStrategy.NoOne:
						// NoOne disables building for every user, whatever the role flags hold;
						// any strategy not listed here leaves the button unchanged.
						m_button.interactable = false;
						break;
					}
				}
				if (actionData.actionSprite != null)
				{
					iconImage.sprite = actionData.actionSprite;
					iconImage.color = new Color(255f, 255f, 255f);
				}
			}
			else
			{
				Debug.Log("Context Wheel Action Data NULL...");
			}
		}
	}
}
