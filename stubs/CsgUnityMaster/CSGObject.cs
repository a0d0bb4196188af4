// Stand-in for CsgUnityMaster.CSGObject (CSG Unity Master): the mesh boolean between this object and others; the CSG library is not available here, so an operation reports failure through the progress callback, as the library does when it cannot finish.
using System;
using System.Collections;
using UnityEngine;

namespace CsgUnityMaster
{
    public class CSGObject : MonoBehaviour
    {
        public IEnumerator PerformCSG(CsgOperation.ECsgOperation operation, GameObject[] others, Func<float, bool, bool> progress, bool deleteSlaves = true)
        {
            Debug.LogWarning("CSGObject.PerformCSG: the CSG library is not available; " + operation + " of " + name + " with " + (others == null ? 0 : others.Length) + " objects not performed");
            progress?.Invoke(1f, true);
            yield break;
        }
    }
}
