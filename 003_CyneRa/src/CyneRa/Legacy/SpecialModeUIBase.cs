/*
 * Base page for special modes. InitUI does nothing unless overridden.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class SpecialModeUIBase : MonoBehaviour
	{
		public virtual void InitUI()
		{
		}
	}
}
