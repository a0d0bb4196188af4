// Stand-in for Doozy.Engine.UI.UIViewBehavior (Doozy UI): the actions raised when a view starts and finishes showing or hiding.
using System;

namespace Doozy.Engine.UI
{
    [Serializable]
    public class UIViewBehavior
    {
        public UIAction OnStart = new UIAction();
        public UIAction OnFinished = new UIAction();
    }
}
