/*
 * Gives every mesh-import page its default behaviour: InitPage stores the popup that owns the
 * page, ShowPage and HidePage toggle the page's GameObject, and DisposePage does nothing unless a
 * subclass overrides it.
 */
using UnityEngine;

namespace CyneRa.MeshImportScene
{
    public class MeshImportPopPage_Base : MonoBehaviour, IMeshImportPopPage
    {
        protected MeshImporterViewPopupUI _parentUI = null;
        
        public virtual string PageName { get; } = LocalPageName;
        public const string LocalPageName = "MeshImportPopPage_Base";
        
        public virtual void InitPage(object initData)
        {
            _parentUI = initData as MeshImporterViewPopupUI;
        }

        public virtual void ShowPage(object withData)
        {
            gameObject.SetActive(true);
        }

        public virtual void DisposePage()
        {
            
        }

        public virtual void HidePage(object withData)
        {
            gameObject.SetActive(false);
        }
    }
}
