// Stand-in for Doozy.Engine.UI.UIAction (Doozy UI): the UnityEvent a UI behaviour raises.
using System;
using UnityEngine.Events;

namespace Doozy.Engine.UI
{
    [Serializable]
    public class UIAction
    {
        public UnityEvent Event = new UnityEvent();
    }
}
