using System;

namespace Sketch.Core
{
    /// <summary>
    /// Shortcut event name to its keys and action string, as set in the scene.
    /// </summary>
    [Serializable]
    public class SketchKeyboardShortCutEventDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, KeyboardShortcutRef> { }
}
