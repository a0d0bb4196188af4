/*
 * Contract for a named mesh import page that is initialized, shown and hidden with untyped data,
 * then disposed.
 */
namespace CyneRa.MeshImportScene
{
    public interface IMeshImportPopPage
    {
        string PageName { get; }

        void InitPage(object initData);

        void DisposePage();

        void ShowPage(object withData);

        void HidePage(object withData);
    }
}
