/*
 * Builds an indented text dump on Awake covering each chosen object's name, world position,
 * rotation, local scale, components with their public fields, and its children in turn.
 * BuildDebugString writes one object and calls itself for each child, and
 * BuildDebugStringComponents writes the component blocks. IncrementTab and DecrementTab keep the
 * shared tab prefix in step with the nesting depth and are called in matching pairs. Static
 * helpers read and write public fields by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Simple debugging class that will output the scene hierarchy for the objects in this gameObject starting at the
	/// top and working its way down the hierarchy.
	/// </summary>
	public class OutputSceneInfo : MonoBehaviour
	{
		#region Public Fields

		/// <summary>
		/// Objects to output their scene hierarchy
		/// </summary>
		public GameObject[] objectsToOutput;

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Returns null when the field does not exist or its value is not a T.
		/// </summary>
		public static T GetReference<T>(object inObj, string fieldName) where T : class
		{
			return GetField(inObj, fieldName) as T;
		}

		/// <summary>
		/// GetField yields null for a missing field, and unboxing null to a struct throws, so the
		/// field must exist.
		/// </summary>
		public static T GetValue<T>(object inObj, string fieldName) where T : struct
		{
			return (T) GetField(inObj, fieldName);
		}

		public static void SetField(object inObj, string fieldName, object newValue)
		{
			// Type.GetField(string) finds only public fields; an unknown name leaves the object
			// unchanged.
			FieldInfo fieldInfo = inObj.GetType().GetField(fieldName);
			if (fieldInfo != null)
			{
				fieldInfo.SetValue(inObj, newValue);
			}
		}

		#endregion

		#region Methods

		private static object GetField(object inObj, string fieldName)
		{
			object val = null;
			FieldInfo fieldInfo = inObj.GetType().GetField(fieldName);
			if (fieldInfo != null)
			{
				val = fieldInfo.GetValue(inObj);
			}

			return val;
		}

		private void Awake()
		{
			string result = "";

			// With no objects assigned, every root object found is dumped.
			if (objectsToOutput.Length > 0)
			{
				foreach (GameObject pObject in objectsToOutput)
				{
					BuildDebugString(pObject, ref result);
				}
			}
			else
			{
				// FindObjectsOfType returns only active objects, so inactive roots are left out of
				// the dump.
				GameObject[] objs = (GameObject[]) FindObjectsOfType(typeof (GameObject));

				foreach (GameObject obj in objs)
				{
					// We have a top level root object
					if (obj.transform.parent == null)
					{
						BuildDebugString(obj, ref result);
						continue;
					}
				}
			}

			result = result + "end";
		}

		private void IncrementTab()
		{
			// The prefix is rebuilt from scratch at four spaces per level, so depth 2 gives eight
			// spaces.
			tabcount++;
			tab = "";
			for (int i = 0; i < tabcount; ++i)
			{
				tab += "    ";
			}
		}

		private void DecrementTab()
		{
			tabcount--;
			tab = "";
			for (int i = 0; i < tabcount; ++i)
			{
				tab += "    ";
			}
		}

		private void BuildDebugString(GameObject pObject, ref string debugString)
		{
			debugString = debugString + tab + pObject.name + "\n";
			debugString = debugString + tab + pObject.transform.position.x.ToString() +
			              ", " + pObject.transform.position.y.ToString() +
			              ", " + pObject.transform.position.z.ToString() + "\n";
			// Only the x, y and z parts of the rotation quaternion are written; w is left out.
			debugString = debugString + tab + pObject.transform.rotation.x.ToString() +
			              ", " + pObject.transform.rotation.y.ToString() +
			              ", " + pObject.transform.rotation.z.ToString() + "\n";
			debugString = debugString + tab + pObject.transform.localScale.x.ToString() +
			              ", " + pObject.transform.localScale.y.ToString() +
			              ", " + pObject.transform.localScale.z.ToString() + "\n";
			// Each object's layout is its name and transform lines, then a { block holding its
			// components, followed by a [ list of children separated by commas.
			debugString = debugString + tab + "{\n";

			// Transform object
			IncrementTab();
			{
				BuildDebugStringComponents(pObject, ref debugString);

				// Child array
				{
					debugString += "\n" + tab + "[\n";
					IncrementTab();

					// Sort children by name
					List<Transform> sortedTransformList = new List<Transform>();
					foreach (Transform childTransform in pObject.transform)
					{
						sortedTransformList.Add(childTransform);
					}

					// Comparing t2 to t1 puts the children in descending name order.
					sortedTransformList.Sort(delegate (Transform t1, Transform t2) { return t2.name.CompareTo(t1.name); });

					// Use sorted children for output
					foreach (Transform childTransform in sortedTransformList)
					{
						GameObject childObject = childTransform.gameObject;
						BuildDebugString(childObject, ref debugString);
						debugString += "\n" + tab + ",\n";
					}

					DecrementTab();
					debugString += "\n" + tab + "]\n";
				}
			}
			DecrementTab();
			debugString += "\n" + tab + "}\n";
		}

		private void BuildDebugStringComponents(GameObject pObject, ref string debugString)
		{
			Component[] components = pObject.GetComponents<Component>();

			// Sort components by name for easier tracking
			Array.Sort(components, delegate (Component c1, Component c2) { if (c1 == null || c2 == null) { return (c1 == null).CompareTo(c2 == null); } return c1.name.CompareTo(c2.name); });

			// After sorting, false sorts before true, so missing scripts (null entries) go last.
			// Component.name is the GameObject's name, so non-null entries compare equal, and i is
			// the index after the sort.
			for (int i = 0; i < components.Length; ++i)
			{
				Component component = components[i];

				// A missing script appears as a null entry from GetComponents.
				if (component == null)
				{
					// This entry ends with a newline, so the next one starts on its own line.
					debugString += tab + pObject.name + " has an empty script attached in position: " + i + "\n";
					continue;
				}

				Type componentType = component.GetType();
				// Each component's block is headed by its ToString text.
				debugString = debugString + tab + component + "\n" + tab + "{\n";

				// Component Info
				IncrementTab();
				{
					// Member variables
					foreach (FieldInfo fieldInfo in componentType.GetFields())
					{
						// GetFields() lists public instance and static fields. Fields of type
						// string, int, bool or float print their value, and any other type prints
						// only its type name.
						object val = fieldInfo.GetValue(component);

						// String
						if (fieldInfo.FieldType == typeof (string))
						{
							debugString = debugString + tab + fieldInfo.Name + " : " + (val as string) + "\n";
						}
						else if (fieldInfo.FieldType == typeof (int))
						{
							debugString = debugString + tab + fieldInfo.Name + " : " + (int) val + "\n";
						}
						else if (fieldInfo.FieldType == typeof (bool))
						{
							debugString = debugString + tab + fieldInfo.Name + " : " + (bool) val + "\n";
						}
						else if (fieldInfo.FieldType == typeof (float))
						{
							debugString = debugString + tab + fieldInfo.Name + " : " + (float) val + "\n";
						}
						else
						{
							debugString = debugString + tab + fieldInfo.Name + " : " + fieldInfo.FieldType + "\n";
						}
					}
				}
				DecrementTab();
				debugString = debugString + tab + "\n" + tab + "}\n";
			}
		}

		#endregion

		#region Variables Declaration

		private int tabcount;

		private string tab = "";

		#endregion
	}
}
