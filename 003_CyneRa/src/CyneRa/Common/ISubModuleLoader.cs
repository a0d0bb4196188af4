/*
 * Contract for a named submodule that is initialized and disposed with untyped data.
 */
namespace CyneRa.Common
{
    public interface ISubModuleLoader
    {
        string GetLoaderName();

        void InitModule(object data);

        void DisposeModule(object data);
    }
}
