using System;
using Custom.SerializableDictionary;

namespace CyneRa.Legacy
{
	/// <summary>
	/// The precision tool's tab buttons by precision kind, as set in the scene.
	/// </summary>
	[Serializable]
	public class PrecisionTabButtonDictionary : SerializableDictionaryGeneric<PrecisionUIType, UIButton> { }
}
