// Stand-in for Doozy.Engine.UI.UIContainer (Doozy UI): the RectTransform holding a view's or popup's content.
using System;
using UnityEngine;

namespace Doozy.Engine.UI
{
    [Serializable]
    public class UIContainer
    {
        public RectTransform RectTransform;
    }
}
