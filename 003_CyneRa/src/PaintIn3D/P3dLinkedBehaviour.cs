// Stand-in for PaintIn3D.P3dLinkedBehaviour<T> (Paint in 3D): every enabled instance of T in a linked list (FirstInstance, NextInstance, InstanceCount).
using UnityEngine;

namespace PaintIn3D
{
	/// <summary>
	/// Keeps every enabled instance of T in a static doubly linked list with the newest first,
	/// since static fields are separate for each T. Subclasses that override OnEnable or OnDisable
	/// must call the base method to stay linked.
	/// </summary>
	public abstract class P3dLinkedBehaviour<T> : MonoBehaviour where T : P3dLinkedBehaviour<T>
	{
		public static T FirstInstance;
		public static int InstanceCount;

		[System.NonSerialized] public T PrevInstance;
		[System.NonSerialized] public T NextInstance;

		protected virtual void OnEnable()
		{
			var self = (T)this;
			if (FirstInstance != null)
			{
				FirstInstance.PrevInstance = self;
				NextInstance = FirstInstance;
			}
			FirstInstance = self;
			InstanceCount++;
		}

		protected virtual void OnDisable()
		{
			// Unlinking the neighbours in both directions lets an instance leave from any
			// position.
			if (FirstInstance == this) FirstInstance = NextInstance;
			if (PrevInstance != null) PrevInstance.NextInstance = NextInstance;
			if (NextInstance != null) NextInstance.PrevInstance = PrevInstance;
			PrevInstance = null;
			NextInstance = null;
			InstanceCount--;
		}
	}
}
