using System;
using System.Collections.Generic;
using Custom.SerializableDictionary;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// The objects that make up one rotation handle axis.
	/// </summary>
	[Serializable]
	public class RotationHandleObjects
	{
		public List<GameObject> gameobjects = new List<GameObject>();
	}

	/// <summary>
	/// The rotation handle's objects by axis, as set in the scene.
	/// </summary>
	[Serializable]
	public class RotationHandleDictionary : SerializableDictionaryGeneric<RotationHandlerType, RotationHandleObjects> { }
}
