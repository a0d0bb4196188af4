using System;

namespace CyneRa.UI
{
    /// <summary>
    /// Gesture name to the child node showing its hint.
    /// </summary>
    [Serializable]
    public class InputGesturePopupChildDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, InputGesturePopupChildNode> { }
}
