// Stand-in for NGUI's UIPlaySound (NGUI): a UI sound; audio is inert.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, Custom, OnEnable, OnDisable }
    public Trigger trigger = Trigger.OnClick;
    [Range(0f, 1f)] public float volume = 1f;
    [Range(0f, 2f)] public float pitch = 1f;
    public void Play() { }
}
