/*
 * Runs a chain of step coroutines one after another inside a single coroutine, then calls a
 * completion callback. The asset type and id are stored in fields that the steps read, and the
 * steps pass results through _asset. So cLoadDesignInfo must run before cLoadDesignData for the
 * latter's shortcut to apply, and one sequence should run per component at a time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace CyneRa.Legacy.OldPlanet
{
	public class MEAssetLoader : MonoBehaviour
	{
		public enum AssetType
		{
			Design
		}

		private AssetType _assetType;

		private object _asset;

		private object _id;

		private WaitForSeconds _wait = new WaitForSeconds(0.1f);

		public void LoadAsset(AssetType assetType, object id ,UnityAction onComplete, params IEnumerator[] routines)
		{
			StartCoroutine(CoroutineSequence(assetType, id, onComplete, routines));
		}

		private IEnumerator CoroutineSequence(AssetType assetType, object id, UnityAction onComplete, params IEnumerator[] routines)
		{
			_assetType = assetType;
			_id = id;

			foreach (IEnumerator routine in routines)
			{
				// Each step's yielded values are passed on, so Unity waits on its WaitForSeconds
				// or nested Coroutine as if the step were running by itself.
				while (routine.MoveNext())
				{
					yield return routine.Current;
				}
			}
			onComplete?.Invoke();
		}

		public IEnumerator cLoadDesignInfo()
		{
			DesignInfo info = DesignManager.Instance.GetDesign(_id as string);
			if (info != null)
			{
				_asset = info;
				yield break;
			}

			// Waits for the preview request to finish before looking the design up again.
			yield return StartCoroutine(SocialManager.Instance.PreviewDesign(_id as string, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
			info = DesignManager.Instance.GetDesign(_id as string);
			if (info != null)
			{
				_asset = info;
				yield break;
			}
			Debug.LogError("Failed to get designInfo " + _id);
		}

		public IEnumerator cLoadDesignData()
		{
			DesignInfo info = _asset as DesignInfo;
			if (info != null && info.isDataLoaded)
			{
				_asset = info;
				yield break;
			}

			SocialManager.Instance.GetDesignData(_id as string);

			// Checks every 0.1 seconds until the design exists and reports its data as loaded.
			while (true)
			{
				info = DesignManager.Instance.GetDesign(_id as string);
				if (info != null && info.isDataLoaded)
				{
					_asset = info;
					yield break;
				}
				yield return _wait;
			}
		}

		public IEnumerator cGeneratePlanet()
		{
			yield return new WaitForSeconds(0.66f);
		}

		public IEnumerator cAddItems()
		{
			yield return new WaitForSeconds(0.66f);
		}
	}
}
