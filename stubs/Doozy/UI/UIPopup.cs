// Stand-in for Doozy.Engine.UI.UIPopup (Doozy UI): popups made by name from registered prefabs (RegisterPopup, stand-in only), awake but hidden (their canvas off: not drawn, no clicks) until shown, shown and hidden at once (its show actions raised as it shows, its hide actions as it hides; a click on any of its buttons hides it when HideOnClickAnyButton is set, a click on the popup outside its buttons, its overlay, when HideOnClickOverlay is set, and it hides itself after a delay when AutoHideAfterShow is set); a hidden popup is destroyed (DestroyAfterHide) and lets the next queued one show.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Doozy.Engine.UI
{
    public class UIPopup : MonoBehaviour, IPointerClickHandler
    {
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        /// <summary>The popups shown and not yet hidden, oldest first.</summary>
        public static readonly List<UIPopup> VisiblePopups = new List<UIPopup>();

        public string PopupName;
        public UIPopupContentReferences Data = new UIPopupContentReferences();
        public UIContainer Container = new UIContainer();
        /// <summary>The actions raised as the popup shows (Doozy's UIPopupBehavior, of the same shape): shown at once, its show starts and finishes on Show.</summary>
        public UIViewBehavior ShowBehavior = new UIViewBehavior();
        /// <summary>The actions raised as the popup hides (Doozy's UIPopupBehavior): hidden at once, its hide starts and finishes on Hide.</summary>
        public UIViewBehavior HideBehavior = new UIViewBehavior();
        public bool HideOnClickOverlay;
        public bool HideOnClickAnyButton;
        public bool DestroyAfterHide = true;
        public bool AutoHideAfterShow;
        public float AutoHideAfterShowDelay;
        public int QueueRank;
        public bool AddToPopupQueue;

        public bool IsVisible { get; private set; }
        public bool IsHidden => !IsVisible;

        public static bool AnyPopupVisible { get { Prune(); return VisiblePopups.Count > 0; } }

        /// <summary>The most recently shown popup still visible, or null.</summary>
        public static UIPopup LastShownPopup { get { Prune(); return VisiblePopups.Count > 0 ? VisiblePopups[VisiblePopups.Count - 1] : null; } }

        /// <summary>Stand-in only: what Doozy's popup database holds, the prefab of a popup name.</summary>
        public static void RegisterPopup(string popupName, GameObject prefab) { s_Prefabs[popupName] = prefab; }

        /// <summary>A new, not yet shown instance of the named popup (under the "PopupCanvas" canvas when there is one), or null for an unknown name;
        /// it is active (awake) and its own canvas is off until Show.</summary>
        public static UIPopup GetPopup(string popupName)
        {
            if (string.IsNullOrEmpty(popupName) || !s_Prefabs.TryGetValue(popupName, out var prefab) || prefab == null)
            {
                Debug.LogWarning("UIPopup: no popup named '" + popupName + "' in the popup database");
                return null;
            }
            var canvas = UICanvas.GetUICanvas("PopupCanvas");
            var go = canvas != null ? Instantiate(prefab, canvas.transform) : Instantiate(prefab);
            go.name = popupName;
            var popup = go.GetComponent<UIPopup>();
            if (popup == null) { Destroy(go); return null; }
            popup.PopupName = popupName;
            (go.GetComponent<Canvas>() ?? go.AddComponent<Canvas>()).enabled = false;
            return popup;
        }

        public static void HidePopup(string popupName, bool instantAction = false)
        {
            Prune();
            foreach (var popup in VisiblePopups.ToArray())
                if (popup.PopupName == popupName) popup.Hide(instantAction);
        }

        static void Prune() { VisiblePopups.RemoveAll(p => p == null); }

        public virtual void Awake() { }
        public virtual void Start() { }
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }

        public virtual void OnDestroy()
        {
            VisiblePopups.Remove(this);
            UIPopupManager.Forget(this);
        }

        public void Show(bool instantAction = false)
        {
            if (IsVisible) return;
            gameObject.SetActive(true);
            GetComponent<Canvas>().enabled = true;
            IsVisible = true;
            VisiblePopups.Add(this);
            if (HideOnClickAnyButton)
                foreach (var button in Data.Buttons)
                    if (button != null) button.Button.onClick.AddListener(() => Hide());
            ShowBehavior.OnStart.Event.Invoke();
            ShowBehavior.OnFinished.Event.Invoke();
            if (AutoHideAfterShow) Hide(AutoHideAfterShowDelay);
        }

        /// <summary>A click that reaches the popup itself (none of its buttons took it): on the overlay behind its content.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (HideOnClickOverlay) Hide();
        }

        /// <summary>Hides after the delay in seconds (on the engine's frames).</summary>
        public void Hide(float delay)
        {
            if (delay <= 0f) { Hide(); return; }
            Invoke(nameof(HideNow), delay);
        }

        void HideNow() { Hide(); }

        public void Hide(bool instantAction = false)
        {
            if (!IsVisible) return;
            IsVisible = false;
            VisiblePopups.Remove(this);
            HideBehavior.OnStart.Event.Invoke();
            HideBehavior.OnFinished.Event.Invoke();
            if (DestroyAfterHide) Destroy(gameObject);
            else gameObject.SetActive(false);
            UIPopupManager.OnPopupHidden(this);
        }
    }
}
