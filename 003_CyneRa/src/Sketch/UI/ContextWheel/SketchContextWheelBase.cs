/*
 * Builds one button per action in the wheel data and fades the wheel in. Each button is parented
 * under the root canvas group and initialised with its action. A SketchContextWheelButton also
 * gets an end-position style. Every button is animated to its layout slot with a delay that grows
 * with its index, and the display callbacks then run.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.UI.ContextWheel
{
    public class SketchContextWheelBase : GenericContextWheel
    {
        protected override void OnDisplay()
        {
            // With no data or no actions, no buttons are made, but the back button is still placed
            // and the wheel still fades in.
            if (LocalContextWheelData != null && LocalContextWheelData.contextWheelActions != null)
            {
                for (var i = 0; i < LocalContextWheelData.contextWheelActions.Count; ++i)
                {
                    var newInstanceButton = Instantiate(contextWheelButtonPrefab, rootCanvasGroup.transform)
                        .GetComponent<GenericContextWheelButton>();

                    newInstanceButton.InitUI(LocalContextWheelData.contextWheelActions[i], this, BasedOnSceneSapece);
                    if (newInstanceButton is SketchContextWheelButton sketchContextWheelButton)
                    {
                        // Example with three actions: index 0 is First, 1 is Default and 2 is
                        // Last. A single action gets Single instead of First.
                        if (LocalContextWheelData.contextWheelActions.Count == 1)
                        {
                            sketchContextWheelButton.SetBtnType(SketchContextWheelButtonType.Single);
                        }
                        else if (i == 0)
                        {
                            sketchContextWheelButton.SetBtnType(SketchContextWheelButtonType.First);
                        }
                        else if (i == LocalContextWheelData.contextWheelActions.Count - 1)
                        {
                            sketchContextWheelButton.SetBtnType(SketchContextWheelButtonType.Last);
                        }
                        else
                        {
                            sketchContextWheelButton.SetBtnType(SketchContextWheelButtonType.Default);
                        }
                    }

                    Vector3 lerpPosition = GetBtnLerpPos(displayType, i);
                    // Button i starts after i times expandDelayGap, so the buttons open one after
                    // another; buttons are tracked in SpawnedContextButtons.
                    newInstanceButton.LerpToLocalPos(lerpPosition, expandDuration, expandDelayGap * i);
                    SpawnedContextButtons.Add(newInstanceButton);
                }
            }

            if (backOrHideButton && rootCanvasGroup)
            {
                backOrHideButton.transform.localPosition = rootCanvasGroup.transform.localPosition;
            }

            //begin fadeIn animation
            rootFadeTweener.Duration = wheelFadeInDuration;
            rootFadeTweener.ShowUI();
            OnContextWheelDisplay?.Invoke(this);
        }
    }
}
