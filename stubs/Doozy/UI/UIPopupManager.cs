// Stand-in for Doozy.Engine.UI.UIPopupManager (Doozy UI): shows popups now, or through the popup queue, one at a time, the highest QueueRank first (in arrival order among equals).
using System.Collections.Generic;

namespace Doozy.Engine.UI
{
    public static class UIPopupManager
    {
        static readonly List<UIPopup> s_Queue = new List<UIPopup>();
        static UIPopup s_CurrentQueued;

        /// <summary>The popups waiting in the queue.</summary>
        public static int QueueCount { get { s_Queue.RemoveAll(p => p == null); return s_Queue.Count; } }

        public static void ShowPopup(UIPopup popup, bool addToPopupQueue, bool instantAction = false)
        {
            if (popup == null) return;
            if (!addToPopupQueue)
            {
                popup.Show(instantAction);
                return;
            }
            if (!s_Queue.Contains(popup)) s_Queue.Add(popup);
            if (s_CurrentQueued == null || !s_CurrentQueued.IsVisible) ShowNextInQueue();
        }

        static void ShowNextInQueue()
        {
            s_CurrentQueued = null;
            s_Queue.RemoveAll(p => p == null);
            if (s_Queue.Count == 0) return;
            var next = s_Queue[0];
            foreach (var popup in s_Queue)
                if (popup.QueueRank > next.QueueRank) next = popup;
            s_Queue.Remove(next);
            s_CurrentQueued = next;
            next.Show();
        }

        internal static void OnPopupHidden(UIPopup popup)
        {
            s_Queue.Remove(popup);
            if (popup == s_CurrentQueued || s_CurrentQueued == null) ShowNextInQueue();
        }

        internal static void Forget(UIPopup popup)
        {
            s_Queue.Remove(popup);
            if (ReferenceEquals(popup, s_CurrentQueued)) ShowNextInQueue();
        }
    }
}
