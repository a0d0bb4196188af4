/*
 * Abstract MonoBehaviour base, so submodule loaders can be scene components while implementing
 * ISubModuleLoader.
 */
using UnityEngine;

namespace CyneRa.Common
{
    public abstract class SubModuleLoaderBase : MonoBehaviour, ISubModuleLoader
    {
        public abstract void DisposeModule(object data);

        public abstract string GetLoaderName();

        public abstract void InitModule(object data);
    }
}
