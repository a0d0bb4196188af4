/*
 * Fills one player list card with name and level text, then fades its canvas group to full opacity
 * over 0.3 seconds using DOTween.
 */
using DG.Tweening;
using CyneRa.Common;
using CyneRa.FishNetModule.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_PlayerListCard : MonoBehaviour
    {
        [SerializeField] CanvasGroup _canvasGroup;
        [SerializeField] Image _profileImage;
        [SerializeField] TMP_Text _playerNameText;
        [SerializeField] TMP_Text _playerLevelText;

        public void Init(string name, string level)
        {
            _playerNameText.text = name;
            _playerLevelText.text = level;
            _canvasGroup.DOFade(1, 0.3f);
        }
    }
}
