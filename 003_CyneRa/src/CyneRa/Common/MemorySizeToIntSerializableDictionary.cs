/*
 * Serializable dictionary keyed by DeviceMemorySizeType with int values, usable as a serialized
 * field.
 */
using System;
using UnityEngine;

namespace CyneRa.Common
{
	[Serializable]
	public class MemorySizeToIntSerializableDictionary : Custom.SerializableDictionary.SerializableDictionaryGeneric<DeviceMemorySizeType, int>
	{
	}
}
