/*
 * Base for panels whose rectangle can be fitted to their content. Start calls the virtual InitUI
 * hook, which is empty here. SyncPanelScale asks the assigned fitter to resize with padding and
 * does nothing when none is assigned.
 */
using Custom.Tool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sketch.UI
{
    public class ScalablePanelUIBase : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _titleText;

        [Header("Scalable Base Components")]
        [SerializeField] protected CustomRectSizeFitter _localCustomRectSizeFitter;


        protected virtual void Start()
        {
            InitUI();
        }

        protected virtual void InitUI()
        {

        }

        public void SyncPanelScale()
        {
            if (_localCustomRectSizeFitter != null)
            {
                _localCustomRectSizeFitter.SyncRectSizeWithPadding();
            }
        }

        public virtual void SetTitle(string message)
        {
            _titleText.text = message;
        }
    }
}
