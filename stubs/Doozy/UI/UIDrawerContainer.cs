// Stand-in for Doozy.Engine.UI.UIDrawerContainer (Doozy UI): a drawer's sliding panel with its opened and closed positions.
using System;
using UnityEngine;

namespace Doozy.Engine.UI
{
    [Serializable]
    public class UIDrawerContainer
    {
        public RectTransform RectTransform;
        public Vector3 OpenedPosition;
        public Vector3 ClosedPosition;

        public void Enable() { if (RectTransform != null) RectTransform.gameObject.SetActive(true); }
        public void Disable() { if (RectTransform != null) RectTransform.gameObject.SetActive(false); }
    }
}
