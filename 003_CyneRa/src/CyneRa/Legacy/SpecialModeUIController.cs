/*
 * Keeps a single instance that shows one special-mode page at a time inside a shared panel. InitUI
 * hides every page, then activates and initialises the requested one. CloseUI hides only the
 * panel, so pages keep whatever active state they had.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class SpecialModeUIController : MonoBehaviour
	{
		public bool IsSpecialModeActive
		{
			get
			{
				// Follows the shared panel, not any single page.
				return _panelRoot.activeSelf;
			}
		}

		private void Awake()
		{
			if (Instance != null)
			{
				// Only this duplicate component is destroyed, not its GameObject, and Instance
				// keeps the first one.
				Destroy(this);
				return;
			}
			Instance = this;
		}

		public void InitUI(SpecialModeUIType page)
		{
			ResetAllPages();
			specialModeUIDict[page].gameObject.SetActive(true);
			specialModeUIDict[page].InitUI();
			_panelRoot.SetActive(true);
			SetLearnButtonsEnabled(false);
		}

		public bool IsModeOpen(SpecialModeUIType mode)
		{
			// Checks the key and null first, so unknown or missing pages report false.
			return specialModeUIDict.ContainsKey(mode) && specialModeUIDict[mode] != null && specialModeUIDict[mode].gameObject.activeSelf;
		}

		public void ResetAllPages()
		{
			foreach (KeyValuePair<SpecialModeUIType, SpecialModeUIBase> keyValuePair in specialModeUIDict)
			{
				if (keyValuePair.Value != null)
				{
					keyValuePair.Value.gameObject.SetActive(false);
				}
			}
			SetLearnButtonsEnabled(true);
		}

		public void CloseUI()
		{
			_panelRoot.SetActive(false);
			SetLearnButtonsEnabled(true);
		}

		private void SetLearnButtonsEnabled(bool on)
		{
		}

		public static SpecialModeUIController Instance;

		public SpecialModeUIDictionary specialModeUIDict;

		public GameObject _panelRoot;
	}
}
