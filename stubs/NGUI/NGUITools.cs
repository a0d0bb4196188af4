// Stand-in for NGUI's NGUITools (NGUI): helpers to add children, set layers, find components and destroy children.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Here this is a plain field starting at 1. NGUI's setting is kept in PlayerPrefs.
    /// </summary>
    public static float soundVolume = 1f;

    public static GameObject AddChild(GameObject parent) { return AddChild(parent, true, -1); }
    public static GameObject AddChild(GameObject parent, int layer) { return AddChild(parent, true, layer); }
    public static GameObject AddChild(GameObject parent, bool undo) { return AddChild(parent, undo, -1); }

    /// <summary>
    /// The undo flag is ignored here. In the editor outside play mode, NGUI registers the new
    /// object with Undo.
    /// </summary>
    public static GameObject AddChild(GameObject parent, bool undo, int layer)
    {
        var go = new GameObject();
        if (parent != null)
        {
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = layer == -1 ? parent.layer : layer;
        }
        return go;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab) { return AddChild(parent, prefab, -1); }

    public static GameObject AddChild(GameObject parent, GameObject prefab, int layer)
    {
        var go = Object.Instantiate(prefab);
        if (go != null)
        {
            go.name = prefab.name;
            if (parent != null)
            {
                var t = go.transform;
                t.SetParent(parent.transform, false);
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                if (layer == -1) go.layer = parent.layer;
                else if (layer > -1 && layer < 32) go.layer = layer;
            }
        }
        return go;
    }

    public static T AddChild<T>(GameObject parent) where T : Component
    {
        var go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        var comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        return comp;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : go.GetComponentInParent<T>();
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        return trans == null ? null : trans.GetComponentInParent<T>();
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        var t = go.transform;
        for (int i = 0, imax = t.childCount; i < imax; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }

    public static void SetChildLayer(Transform t, int layer)
    {
        for (int i = 0; i < t.childCount; ++i)
        {
            var child = t.GetChild(i);
            child.gameObject.layer = layer;
            SetChildLayer(child, layer);
        }
    }

    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount != 0)
        {
            var child = t.GetChild(0);
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }

    public static void Destroy(Object obj) { if (obj != null) Object.Destroy(obj is Transform tr ? tr.gameObject : obj); }
    public static void DestroyImmediate(Object obj) { if (obj != null) Object.DestroyImmediate(obj); }

    public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
    public static void SetActive(GameObject go, bool state, bool compatibilityMode) { SetActive(go, state); }
    public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }
    public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

    public static Camera FindCameraForLayer(int layer) { return UICamera.FindCameraForLayer(layer) ?? Camera.main; }

    /// <summary>
    /// These bodies are empty in this stub, so no widget is told of a parent change and no depth
    /// changes. In NGUI they notify widgets or raise or lower depths.
    /// </summary>
    public static void MarkParentAsChanged(GameObject go) { }
    public static void BringForward(GameObject go) { }
    public static void PushBack(GameObject go) { }

}
