/*
 * Fetches a texture by URL through SocialManager's texture query and shows a spinning loading
 * indicator while it waits. When a texture arrives, the indicator is hidden and the texture goes
 * onto the renderer's second material.
 */
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class BillBoardHandler : MonoBehaviour
	{
		public MeshRenderer meshRenderer;
		public GameObject loadingIndicator;

		void Awake(){
			// Turns the indicator one full turn about its local z axis every 10 seconds, looping
			// without easing.
			iTween.RotateBy(loadingIndicator, iTween.Hash("z", 1, "time", 10, "islocal", true, "easetype", "linear", "looptype", "loop"));
		}

		public void GetImage(string url){
			StartCoroutine(_GetImage(url));
		}

		IEnumerator _GetImage(string location){
			yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "",2,true,""));
			Texture2D image = SocialManager.Instance.m_dRequestedTextures[location];
			// The entry is taken out of the shared dictionary once read, so the dictionary does
			// not keep it.
			SocialManager.Instance.m_dRequestedTextures.Remove(location);

			// With no texture the indicator keeps spinning and the material is left unchanged.
			if(image != null){
				loadingIndicator.SetActive(false);
				meshRenderer.materials[1].mainTexture = image;
			}
		}
	}
}
