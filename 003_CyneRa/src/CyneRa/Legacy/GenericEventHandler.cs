/*
 * Closes the visible slide panel when a UI click lands outside its collider. It listens to
 * UICamera clicks from Start until OnDestroy. Other code assigns visiblePanel, and clicks on
 * buttonsToSkip or on Popups-layer objects never close it.
 */
using System.Collections.Generic;
using UnityEngine;
namespace CyneRa.Legacy {
	public class GenericEventHandler : MonoBehaviour {
		
		public List<GameObject> buttonsToSkip;
		
		[HideInInspector]
		public PanelSlider visiblePanel;
		
		public static GenericEventHandler Instance;
		
		void Awake () {
			Instance = this;
		}
		
		void Start () {
			UICamera.onClick += OnClick;
		}
		
		void OnDestroy () {
			UICamera.onClick -= OnClick;
		}
		
		void OnClick (GameObject go) {
			
			if (visiblePanel && visiblePanel.panelCollider && !buttonsToSkip.Contains (UICamera.hoveredObject) && UICamera.hoveredObject.layer != LayerMask.NameToLayer("Popups")) {
				
				// Z comes from the collider centre, so only the hit's x and y decide containment.
				Vector3 hitPoint = new Vector3(UICamera.lastHit.point.x, UICamera.lastHit.point.y, visiblePanel.panelCollider.bounds.center.z);
				
				if (!visiblePanel.panelCollider.bounds.Contains(hitPoint)) {
					visiblePanel.ForceHide();
					visiblePanel = null;
				}
			}
		}
	}
}
