/*
 * Keeps a speech label on screen above its owner object and hides it once the active game's avatar
 * moves more than closeDistance away, or when there is no avatar. Hiding shrinks the label to zero
 * over half a second, then destroys it through iTween's completion callback, and removes it from
 * the GameKit's sayLabels list.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
	public class SayLabelUI : MonoBehaviour
	{
		public UILabel sayLabel;
		public float yOffset = 100f;
		public float closeDistance = 5f;

		GameObject _owner;
		Camera _camera;

		bool _hiding;

		void Awake(){
			_camera = ReferenceManagerSplash.Instance.editorShapesCamera;
		}

		void Update(){
			if(_owner != null){
				// The owner is projected to screen space each frame, and the label is raised by
				// yOffset.
				var position = _camera.WorldToScreenPoint(_owner.transform.position);
				transform.localPosition = position + Vector3.up * yOffset;
				// The flag stops HideText from starting a new shrink every frame.
				if(!_hiding){
					var character = GameMaker.Instance.ActiveGame != null ? GameMaker.Instance.ActiveGame.avatar : null;
					if(character != null){
						if(Vector3.Distance(character.transform.position, _owner.transform.position) > closeDistance){
							HideText();
						}
					} else {
						HideText();
					}
				}
			}
		}

		public void SetText(string words, GameObject owner){
			_owner = owner;
			sayLabel.gameObject.SetActive(true);
			sayLabel.text = words;
		}

		public void HideText(){
			_hiding = true;
			iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.5f, "easetype", "easeInQuad", "oncomplete", "Delete", "oncompletetarget", gameObject));
			var kit = GameMaker.Instance.ActiveGame as GameKit;
			// Only a GameKit keeps a list of labels to update.
			if(kit != null) kit.sayLabels.Remove(this);
		}

		/// <summary>
		/// Called by name as iTween's oncomplete target when the shrink finishes.
		/// </summary>
		void Delete(){
			Destroy(gameObject);
		}
	}
}
