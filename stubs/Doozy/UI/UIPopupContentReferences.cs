// Stand-in for Doozy.Engine.UI.UIPopupContentReferences (Doozy UI): the labels, images and buttons of a popup, in order.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Doozy.Engine.UI
{
    [Serializable]
    public class UIPopupContentReferences
    {
        public List<GameObject> Labels = new List<GameObject>();
        public List<GameObject> Images = new List<GameObject>();
        public List<UIButton> Buttons = new List<UIButton>();
    }
}
