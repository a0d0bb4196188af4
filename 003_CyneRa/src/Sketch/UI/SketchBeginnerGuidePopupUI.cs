/*
 * Declares serialized references to a guide root RectTransform, a message text and an arrow image,
 * and adds no behaviour of its own to UIPopupExtension.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Beginner guide popup controller.
    /// </summary>
    public class SketchBeginnerGuidePopupUI : CyneRa.Legacy.UIPopupExtension
    {
        //----------------------------------------------------VARIABLES---------------------------------------
        #region Variables
        
        [Header("Components")] 
        [SerializeField] private RectTransform _guideRootRect = default;
        [SerializeField] private TextMeshProUGUI _messageText = default;
        [SerializeField] private Image _arrowImage = default;
        
   
        #endregion
    }
}
