// Stand-in for Doozy.Engine.UI.UIView (Doozy UI): a named view (category/name) shown or hidden at once, raising its show/hide behaviours' start and finish actions
// (a show's finish a frame later, unless instant);
// at the scene's start it hides or shows as its start behaviour says, and a hidden view's object goes inactive when the view says so.
using System.Collections.Generic;
using UnityEngine;

namespace Doozy.Engine.UI
{
    public class UIView : MonoBehaviour
    {
        static readonly List<UIView> s_Views = new List<UIView>();

        public string ViewCategory = "Uncategorized";
        public string ViewName = "Unnamed";
        public UIViewBehavior ShowBehavior = new UIViewBehavior();
        public UIViewBehavior HideBehavior = new UIViewBehavior();
        public UIContainer Container = new UIContainer();
        public UIViewStartBehavior BehaviorAtStart = UIViewStartBehavior.DoNothing;
        public bool DisableGameObjectWhenHidden;

        /// <summary>A view counts as visible while its object is active, until Hide.</summary>
        public bool IsVisible { get; private set; } = true;
        public bool IsHidden => !IsVisible;

        protected virtual void Awake() { if (!s_Views.Contains(this)) s_Views.Add(this); }
        protected virtual void OnDestroy() { s_Views.Remove(this); }

        protected virtual void Start()
        {
            if (BehaviorAtStart == UIViewStartBehavior.Hide) Hide(true);
            else if (BehaviorAtStart == UIViewStartBehavior.PlayShowAnimation) Show();
        }

        public void Show(bool instantAction = false)
        {
            gameObject.SetActive(true);
            ShowBehavior.OnStart.Event.Invoke();
            IsVisible = true;
            if (instantAction || !isActiveAndEnabled) ShowBehavior.OnFinished.Event.Invoke();
            else StartCoroutine(FinishShowing());
        }

        /// <summary>The show's end, a frame on (as its animation's end comes; the view's scripts have started by then).</summary>
        System.Collections.IEnumerator FinishShowing()
        {
            yield return null;
            if (IsVisible) ShowBehavior.OnFinished.Event.Invoke();
        }

        public void Hide(bool instantAction = false)
        {
            HideBehavior.OnStart.Event.Invoke();
            IsVisible = false;
            HideBehavior.OnFinished.Event.Invoke();
            if (DisableGameObjectWhenHidden) gameObject.SetActive(false);
        }

        static IEnumerable<UIView> Views(string category, string name)
        {
            s_Views.RemoveAll(v => v == null);
            return s_Views.FindAll(v => v.ViewCategory == category && (name == null || v.ViewName == name));
        }

        public static bool IsViewVisible(string viewCategory, string viewName)
        {
            foreach (var view in Views(viewCategory, viewName))
                if (view.IsVisible && view.gameObject.activeInHierarchy) return true;
            return false;
        }

        public static void ShowView(string viewCategory, string viewName, bool instantAction = false)
        {
            foreach (var view in Views(viewCategory, viewName)) view.Show(instantAction);
        }

        public static void HideView(string viewCategory, string viewName, bool instantAction = false)
        {
            foreach (var view in Views(viewCategory, viewName)) view.Hide(instantAction);
        }

        public static void HideViewCategory(string viewCategory, bool instantAction = false)
        {
            foreach (var view in Views(viewCategory, null)) view.Hide(instantAction);
        }
    }
}
