// Stand-in for Doozy.Engine.UI.UIDrawer (Doozy UI): a side drawer; Open and Close move its container at once (no animation).
using UnityEngine;

namespace Doozy.Engine.UI
{
    public class UIDrawer : MonoBehaviour
    {
        public UIDrawerContainer Container = new UIDrawerContainer();

        public bool IsOpened { get; private set; }

        public void Open(bool instantAction = false)
        {
            Container.Enable();
            if (Container.RectTransform != null) Container.RectTransform.anchoredPosition3D = Container.OpenedPosition;
            IsOpened = true;
        }

        public void Close(bool instantAction = false)
        {
            if (Container.RectTransform != null) Container.RectTransform.anchoredPosition3D = Container.ClosedPosition;
            Container.Disable();
            IsOpened = false;
        }
    }
}
