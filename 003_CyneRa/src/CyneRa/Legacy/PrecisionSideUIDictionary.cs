using System;
using Custom.SerializableDictionary;

namespace CyneRa.Legacy
{
	/// <summary>
	/// The precision tool's side panels by precision kind, as set in the scene.
	/// </summary>
	[Serializable]
	public class PrecisionSideUIDictionary : SerializableDictionaryGeneric<PrecisionUIType, PrecisionToolUIBase> { }
}
