/*
 * Runs screen fades and camera zooms through one shared instance. FadeToBlack records a caller and
 * a method name and plays an alpha tween on fadeSprite forward, and FadeComplete then notifies
 * that caller by SendMessage. FadeBackIn plays the same tween in reverse, after which FadeComplete
 * hides the sprite. ZoomCamera tweens a value on this object that SetCameraOrthoSize or
 * SetCameraFOV applies to the stored camera, while also moving the iso world's camera target or
 * turning the camera.
 */
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
public class CameraFader : MonoBehaviour {
	private void Awake() {
		Instance = this;
		_tweener = fadeSprite.GetComponent<TweenAlpha>();
		_transparent = Color.black;
		_transparent.a = 0f;
	}
	/// <summary>
	/// True while a loading indicator is wanted and either one already exists or a fade to black is
	/// still running.
	/// </summary>
	public bool LoadingNow{get{return showLoadingIndicator && (loadingIndicator != null || _fadingToBlack);}
	}
public bool FadedOut{get{return _fadedToBlack;}
	}
	public bool FadingOut{get{return _fadingToBlack;}
	}
	public static CameraFader Instance;
	public UISprite fadeSprite;
	public bool showLoadingIndicator;
	public LoadingIndicator loadingIndicator;
	private TweenAlpha _tweener;
	private Color _transparent;
	private bool _fadingToBlack;
	private bool _fadedToBlack;
	private GameObject _caller;
	private string _returnMethodName;
	private Camera _zoomingCamera;
	private Transform _zoomingTarget;
	public void FadeToBlack(float time, GameObject caller, string returnMethodName = "", bool showLoadingIndicator = false) {
		_fadingToBlack = true;
		_caller = caller;
		_returnMethodName = returnMethodName;
		fadeSprite.gameObject.SetActive(value: true);
		_tweener.duration = time;
		_tweener.PlayForward();
	}
	public void FadeBackIn(float time = 0.5f) {
		_fadingToBlack = false;
		_fadedToBlack = false;
		_tweener.duration = time;
		_tweener.PlayReverse();
	}
	/// <summary>
	/// Decides by _fadingToBlack which way the finished fade went. After a fade to black it marks
	/// the screen as faded, copies approachingLocation into heroLocation and messages the caller,
	/// but only if the caller is still active in the hierarchy. After a fade in it hides the sprite
	/// and removes any loading indicator. _fadingToBlack is cleared in both cases.
	/// </summary>
	public void FadeComplete() {
		if (_fadingToBlack) {
			_fadedToBlack = true;
			if (_caller.activeInHierarchy) {
				IsoWorld.Instance.heroLocation = IsoWorld.Instance.approachingLocation;
				_caller.SendMessage(_returnMethodName, SendMessageOptions.DontRequireReceiver);
			}
			if (showLoadingIndicator) {
				loadingIndicator = PopupManager.CreateLoadingIndicator(fadeSprite.transform.parent.gameObject).GetComponent<LoadingIndicator>();
			}
		}
		else {
			fadeSprite.gameObject.SetActive(value: false);
			if (loadingIndicator != null) {
				loadingIndicator.DeleteMe();
				loadingIndicator = null;
			}
		}
		_fadingToBlack = false;
	}
	/// <summary>
	/// Shares _zoomingCamera with every other zoom, so starting a new zoom redirects the size
	/// updates of any zoom still running. The completion keys ride only on the camera-target move,
	/// and that move only happens while the iso world has a camera; oncompleteparams is passed only
	/// when it is non-null.
	/// </summary>
	public void ZoomCamera(Camera cam, Vector3 zoomTarget, float time, float fromSize, float toSize, string onComplete = "", GameObject onCompleteTarget = null, Object onCompleteParams = null) {
		_zoomingCamera = cam;
		iTween.Stop(cam.gameObject);
		iTween.ValueTo(base.gameObject, iTween.Hash("from", fromSize, "to", toSize, "time", time, "easetype", iTween.EaseType.easeOutQuad, "onupdate", "SetCameraOrthoSize"));
		if (IsoWorld.Instance.isoWorldCamera) {
			if (!string.IsNullOrEmpty(onComplete)) {
				if (onCompleteParams) {
					iTween.MoveTo(IsoWorld.Instance.cameraTarget, iTween.Hash("position", zoomTarget, "time", time, "easetype", iTween.EaseType.easeOutQuad, "oncomplete", onComplete, "oncompletetarget", onCompleteTarget, "oncompleteparams", onCompleteParams));
				}
				else {
					iTween.MoveTo(IsoWorld.Instance.cameraTarget, iTween.Hash("position", zoomTarget, "time", time, "easetype", iTween.EaseType.easeOutQuad, "oncomplete", onComplete, "oncompletetarget", onCompleteTarget));
				}
			}
			else {
				iTween.MoveTo(IsoWorld.Instance.cameraTarget, iTween.Hash("position", zoomTarget, "time", time, "easetype", iTween.EaseType.easeOutQuad));
			}
		}
	}
	/// <summary>
	/// In this overload the completion callback rides on the size tween, and perspective switches
	/// the updates to fieldOfView. For the iso world camera, the target move and rotation take one
	/// second less than the zoom, e.g. a 3 s zoom settles position and rotation at 2 s. Any other
	/// camera simply turns to face the target over the full time.
	/// </summary>
	public void ZoomCamera(Camera cam, Transform zoomTarget, float time, float fromSize, float toSize, string onComplete = "", GameObject onCompleteTarget = null, Object onCompleteParams = null, bool perspective = false) {
		_zoomingCamera = cam;
		_zoomingTarget = zoomTarget;
		string updateMethod = "SetCameraOrthoSize";
		if (perspective) {
			updateMethod = "SetCameraFOV";
		}
		if (string.IsNullOrEmpty(onComplete)) {
			iTween.ValueTo(base.gameObject, iTween.Hash("from", fromSize, "to", toSize, "time", time, "easetype", iTween.EaseType.easeOutQuad, "onupdate", updateMethod));
		}
		else if (onCompleteParams) {
			iTween.ValueTo(base.gameObject, iTween.Hash("from", fromSize, "to", toSize, "time", time, "easetype", iTween.EaseType.easeOutQuad, "onupdate", updateMethod, "oncomplete", onComplete, "oncompletetarget", onCompleteTarget, "oncompleteparams", onCompleteParams));
		}
		else {
			iTween.ValueTo(base.gameObject, iTween.Hash("from", fromSize, "to", toSize, "time", time, "easetype", iTween.EaseType.easeOutQuad, "onupdate", updateMethod, "oncomplete", onComplete, "oncompletetarget", onCompleteTarget));
		}
		if (cam == IsoWorld.Instance.isoWorldCamera) {
			iTween.MoveTo(IsoWorld.Instance.cameraTarget, iTween.Hash("position", zoomTarget.position, "time", time - 1f, "easetype", iTween.EaseType.easeOutQuad));
			iTween.RotateTo(IsoWorld.Instance.cameraTarget, iTween.Hash("rotation", zoomTarget.transform, "time", time - 1f, "easetype", iTween.EaseType.easeOutQuad));
		}
		else {
			cam.transform.DOLookAt(zoomTarget.position, time);
		}
	}
	void SetCameraOrthoSize(float value) {
		_zoomingCamera.orthographicSize = value;
	}
	void SetCameraFOV(float value) {
		_zoomingCamera.fieldOfView = value;
	}
	/// <summary>
	/// Stops tweens on the last zoomed camera and, if a fade to black is still running, fades back
	/// in over 0.33 s.
	/// </summary>
	public void CancelCameraFades() {
		if (_zoomingCamera != null) {
			iTween.Stop(_zoomingCamera.gameObject);
		}
		if (FadingOut) {
			FadeBackIn(0.33f);
		}
	}
}}
