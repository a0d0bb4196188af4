/*
 * Builds the polygon context wheel itself instead of calling base.OnDisplay. It copies the
 * configured actions, drops one of them depending on the sketch state, and spawns a button for
 * each remaining action with a shape type set by its position. The buttons animate out with
 * staggered delays before the wheel fades in and OnContextWheelDisplay is raised.
 */
using System.Collections.Generic;
using Custom.ContextWheel;
using Sketch.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sketch.UI.ContextWheel {
    public class SketchPolygonContextWheel : SketchContextWheelBase {
        protected override void OnDisplay() {
            if (LocalContextWheelData != null && LocalContextWheelData.contextWheelActions != null) {
                // A copy, so removing an entry never changes the shared wheel data.
                var canvasActiveActions = new List<GenericContextWheelAction>(LocalContextWheelData.contextWheelActions);
                // Example: with actions [A, B, C], a stereo state shows A and B and any other
                // state shows B and C; with a single action no button remains.
                if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, false)) {
                    canvasActiveActions.RemoveAt(canvasActiveActions.Count - 1);
                }
                else {
                    canvasActiveActions.RemoveAt(0);
                }

                for (var index = 0; index < canvasActiveActions.Count; index++) {
                    var actionData = canvasActiveActions[index];
                    var generatedButton = Instantiate(contextWheelButtonPrefab, rootCanvasGroup.transform).GetComponent<GenericContextWheelButton>();
                    generatedButton.InitUI(actionData, this, BasedOnSceneSapece);
                    if (generatedButton is SketchContextWheelButton) {
                        var temp = generatedButton as SketchContextWheelButton;
                        // The type follows position: a lone button is Single, the two ends are
                        // First and Last, and the rest are Default.
                        if (canvasActiveActions.Count == 1) {
                            temp.SetBtnType(SketchContextWheelButtonType.Single);
                        }
                        else {
                            if (index == 0) {
                                temp.SetBtnType(SketchContextWheelButtonType.First);
                            }
                            else if (index == canvasActiveActions.Count - 1) {
                                temp.SetBtnType(SketchContextWheelButtonType.Last);
                            }
                            else {
                                temp.SetBtnType(SketchContextWheelButtonType.Default);
                            }
                        }
                    }

                    var targetPos = GetBtnLerpPos(displayType, index);

                    // The delay grows with the index, so button 0 starts at once and each next one
                    // starts expandDelayGap later.
                    generatedButton.LerpToLocalPos(targetPos, expandDuration, expandDelayGap * index);
                    SpawnedContextButtons.Add(generatedButton);
                }
            }

            if (backOrHideButton && rootCanvasGroup) {
                // Puts the back or hide button at the wheel's center.
                backOrHideButton.transform.localPosition = rootCanvasGroup.transform.localPosition;
            }

            rootFadeTweener.Duration = wheelFadeInDuration;
            rootFadeTweener.ShowUI();
            OnContextWheelDisplay?.Invoke(this);
        }
    }
}
