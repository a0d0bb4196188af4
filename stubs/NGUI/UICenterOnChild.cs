// Stand-in for NGUI's UICenterOnChild (NGUI): centres a scroll view on a child (moved at once), then runs onFinished.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);
    public delegate void OnFinished();

    public float springStrength = 8f;
    public float nextPageThreshold = 0f;
    public OnFinished onFinished;
    public OnCenterCallback onCenter;

    GameObject mCenteredObject;
    public GameObject centeredObject { get { return mCenteredObject; } }

    /// <summary>
    /// Recenter does nothing here. NGUI finds the child nearest the panel's centre and springs to
    /// it.
    /// </summary>
    public void Recenter() { }

    public void CenterOn(Transform target)
    {
        if (target == null) return;
        var sv = GetComponentInParent<UIScrollView>();
        if (sv != null) sv.MoveRelative(sv.transform.InverseTransformPoint(sv.transform.position) - sv.transform.InverseTransformPoint(target.position));
        mCenteredObject = target.gameObject;
        onCenter?.Invoke(mCenteredObject);
        onFinished?.Invoke();
    }
}
