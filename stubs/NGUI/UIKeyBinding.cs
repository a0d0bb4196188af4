// Stand-in for NGUI's UIKeyBinding (NGUI): a key that clicks its object, kept.
using UnityEngine;

public class UIKeyBinding : MonoBehaviour
{
    public enum Action { PressAndClick, Select, All }
    public enum Modifier { Any, Shift, Control, Alt, None }
    public KeyCode keyCode = KeyCode.None;
    public Modifier modifier = Modifier.Any;
    public Action action = Action.PressAndClick;
}
