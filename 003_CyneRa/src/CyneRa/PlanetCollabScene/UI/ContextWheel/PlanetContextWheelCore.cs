/*
 * Context wheel that spawns one button per configured action. The buttons fan out with staggered
 * timing, and each frame the wheel keeps its position tied to a target. In screen mode, LateUpdate
 * projects either a followed Transform or a fixed scene position through the spawner's scene
 * camera and converts the result into a position on the tracking canvas. In scene-space mode it
 * starts a coroutine that turns the wheel toward that camera. Hiding the wheel also destroys the
 * followed target's GameObject.
 */
using Custom.ContextWheel;
using Custom.PriorityEventService;
using CyneRa.Common.DataModels;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.UI.ContextWheel
{
	public class PlanetContextWheelCore : GenericContextWheel
	{
		[SerializeField]
		private RenderTexture _downScaleRenderTexture;

		public override void SetVisibleCenterTarget(Transform dynamicVisibleCenterTarget)
		{
			base.SetVisibleCenterTarget(dynamicVisibleCenterTarget);
		}

		protected override void OnHide()
		{
			base.OnHide();
			if (FollowTarget != null)
			{
				// The wheel destroys its follow target when it hides, so that target must be an
				// object made for the wheel, not a shared scene object.
				Object.Destroy(FollowTarget.gameObject);
			}
		}

		protected override void OnDisplay()
		{
			if (LocalContextWheelData != null && LocalContextWheelData.contextWheelActions != null)
			{
				for (int i = 0; i < LocalContextWheelData.contextWheelActions.Count; i++)
				{
					// Each button is created under the root canvas group, and its expand delay is
					// expandDelayGap times its index; for example, with a gap of 0.05 the third
					// button (i = 2) starts after 0.1.
					GenericContextWheelButton generatedButton = Object.Instantiate<GameObject>(contextWheelButtonPrefab, rootCanvasGroup.transform).GetComponent<GenericContextWheelButton>();
					generatedButton.InitUI(LocalContextWheelData.contextWheelActions[i], this, BasedOnSceneSapece);
					Vector3 btnLerpPos = GetBtnLerpPos(displayType, i);
					generatedButton.LerpToLocalPos(btnLerpPos, expandDuration, expandDelayGap * (float)i);
					SpawnedContextButtons.Add(generatedButton);
				}
			}
			if ((bool)backOrHideButton && (bool)rootCanvasGroup)
			{
				// The back/hide button is placed at the local position of the root canvas group.
				backOrHideButton.transform.localPosition = rootCanvasGroup.transform.localPosition;
			}
			rootFadeTweener.Duration = wheelFadeInDuration;
			rootFadeTweener.ShowUI();
			OnContextWheelDisplay?.Invoke(this);
		}

		protected override void LateUpdate()
		{
			if (FollowTarget != null)
			{
				if (BasedOnSceneSapece)
				{
					Quaternion targetSceneSpaceFacingRotation = Quaternion.LookRotation(rootCanvasGroup.transform.position - ParentSpawner.TrackingSceneCamera.transform.position, transform.up);
					// A new facing lerp starts only while none is flagged as running, so
					// LateUpdate does not start a coroutine every frame.
					if (!IsSceneSpaceItemFaceLerping)
					{
						IsSceneSpaceItemFaceLerping = true;
						_sceneSapceLerpingCoroutine = StartCoroutine(LerpRootRotationSceneSpace(targetSceneSpaceFacingRotation, sceneSpaceItemFacingLerpDuration));
					}
					return;
				}
				Vector3 viewportPoint = ParentSpawner.TrackingSceneCamera.WorldToViewportPoint(FollowTarget.position);
				// A negative viewport z means the target is behind the camera, so the wheel hides
				// instead of being placed.
				if (viewportPoint.z < 0f)
				{
					ParentSpawner.HideContextWheel(this);
					return;
				}
				float width = ParentSpawner.TrackingCanvasRect.sizeDelta.x;
				float height = ParentSpawner.TrackingCanvasRect.sizeDelta.y;
				// Viewport coordinates run from 0 to 1 and are shifted to a centered anchor; for a
				// canvas 1920 wide, x = 0.75 gives 0.75 * 1920 - 960 = 480.
				m_RectTransform.anchoredPosition = new Vector2(viewportPoint.x * width - width / 2f, viewportPoint.y * height - height / 2f);
			}
			else
			{
				// An infinite x marks that no scene position is set, and the wheel then stays
				// where it is.
				if (float.IsInfinity(FollowScenePosition.x))
				{
					return;
				}
				Vector3 viewportPoint = ParentSpawner.TrackingSceneCamera.WorldToViewportPoint(FollowScenePosition);
				float width = ParentSpawner.TrackingCanvasRect.sizeDelta.x;
				float height = ParentSpawner.TrackingCanvasRect.sizeDelta.y;
				m_RectTransform.anchoredPosition = new Vector2(viewportPoint.x * width - width / 2f, viewportPoint.y * height - height / 2f);
			}
		}
	}
}
