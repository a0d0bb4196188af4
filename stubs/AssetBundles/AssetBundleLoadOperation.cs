// Stand-in for AssetBundles.AssetBundleLoadOperation (Unity's AssetBundle Manager sample): a load a coroutine can wait on; here every load is over at once.
using System.Collections;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }

        public bool MoveNext() { return !IsDone(); }

        public void Reset() { }

        public virtual bool IsDone() { return true; }
    }
}
