// Stand-in for NGUI's UIKeyNavigation (NGUI): keyboard navigation targets, kept.
using UnityEngine;

public class UIKeyNavigation : MonoBehaviour
{
    public GameObject onUp;
    public GameObject onDown;
    public GameObject onLeft;
    public GameObject onRight;
    public GameObject onClick;
    public GameObject onTab;
    public bool startsSelected = false;

    /// <summary>
    /// Gives the set target or null; NGUI instead finds the nearest widget in that direction when
    /// none is set.
    /// </summary>
    public GameObject GetLeft() { return onLeft; }
    public GameObject GetRight() { return onRight; }
    public GameObject GetUp() { return onUp; }
    public GameObject GetDown() { return onDown; }
}
