using System;
using UnityEngine.UI;

namespace Sketch.UI
{
    /// <summary>
    /// Tutorial video key to the button that plays it.
    /// </summary>
    [Serializable]
    public class SketchTutorialVideoDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<string, Button> { }
}
