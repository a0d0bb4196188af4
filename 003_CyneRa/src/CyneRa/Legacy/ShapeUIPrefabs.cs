using System;
using Custom.SerializableDictionary;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Shape manipulation UI objects by kind, as set in the scene.
	/// </summary>
	[Serializable]
	public class ShapeUIPrefabs : SerializableDictionaryGeneric<ShapeUIType, GameObject> { }
}
