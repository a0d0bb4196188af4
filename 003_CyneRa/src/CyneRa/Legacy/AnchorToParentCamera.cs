/*
 * Anchors this object's UIWidget to the nearest Camera on it or above it, falling back to the
 * splash popups camera, with offsets of -100 and 100.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class AnchorToParentCamera : MonoBehaviour 
	{
		/// <summary>
		/// Checks the given transform first and then climbs recursively, returning null at the
		/// root.
		/// </summary>
		Camera FindCameraInParent( Transform parent )
		{
			Camera cam = parent.GetComponent<Camera>();
			
			if( cam != null )
			{
				return cam;
			}
			
			if( parent.parent != null )
			{
				return FindCameraInParent( parent.parent );
			}
			
			return null;
		}
		
		void Start () 
		{
			UIWidget widget = GetComponent<UIWidget>();
			
			Camera cachedCamera = FindCameraInParent( transform.parent );

			if (cachedCamera == null)
	        {
		        cachedCamera = ReferenceManagerSplash.Instance.popupsCamera;
	        }
	        
	        if(widget != null &&  cachedCamera != null )
			{
				widget.SetAnchor(cachedCamera.gameObject, -100, -100, 100, 100);
			}
		}
	}
}
