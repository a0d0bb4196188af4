/*
 * Decides, on each call, what the replay lesson should ask the user to do next and which control
 * or shape to highlight. ShowHighlight runs a chain of checks in a fixed order. Most checks run
 * only while no earlier check has set a key, and each one builds a key string and a localised
 * prompt; the failed-boolean check is the exception and replaces any earlier key. The key is kept
 * in _interimDisplay between calls, so comparing against the previous key stops the same prompt
 * and outlines from being redone on every call. When no key is set, the recorded replay step is
 * shown and the highlight target comes from the step's action type; the result is false in the
 * guard case and wherever a needed highlight cannot be placed.
 */
using CyneRa.Extensions;
using CyneRa.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy {
    public partial class ReplayManager : MonoBehaviour {
        /// <summary>
        /// Works in three stages. First it chooses newInterimDisplay and prompt from the blocking
        /// checks. Then it shows the prompt, or the replay step when nothing blocks it. Finally it
        /// places the control highlight for the chosen key or action type. Only a few checks
        /// compare against the previous _interimDisplay, and the value is overwritten only after
        /// all checks have run.
        /// </summary>
        private bool ShowHighlight() {
            // Nothing is changed while feedback is showing, a comment is visible or there is no
            // current replay step; callers get the same false as for a highlight that cannot be
            // placed.
            if (_showingFeedback || _replayerUIManager.CommentVisible() || CurrentReplayerState == null) {
                return false;
            }
            // While the user's current shape action is Move, true is returned without touching
            // prompts or highlights, so whatever was shown before stays as it was.
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Move) {
                return true;
            }
            // Branches below set hideEditorPanel as they go; it is acted on only if the method
            // reaches its last lines, so any early false return drops it.
            bool hideEditorPanel = false;
            // The editor overlay is turned off on every pass that gets this far. Only the Prefab
            // score branch and the typed-value precision branches turn it back on, so it stays
            // visible only while one of those keeps applying.
            _replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(false);
            // An empty newInterimDisplay means nothing blocks the recorded step. Any other value
            // is a key such as PressUndo or SelectShape, which later selects the highlight branch.
            // prompt collects the text for the description label.
            string newInterimDisplay = string.Empty;
            ReplayActionInfo prompt = new ReplayActionInfo();
            // The blocking checks apply only when the design was loaded as a match replay and the
            // replay has finished initialising. Otherwise the key stays empty and the method goes
            // on to show the recorded step.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && HasLoadedAndInitialized) {
                // While grouping is active this block always sets a key: a per-shape key while a
                // shape is returned, GroupFinish when none is. Only the boolean override further
                // down can replace it.
                if (newInterimDisplay == string.Empty && ShapeManager.Instance.groupingActive) {
                    bool addToGroup = false;
                    ViewShape viewShape = null;
                    // CheckGroupStatus fills both out parameters: the shape to act on and whether
                    // it is to be added to the group or removed from it. A null shape leads to the
                    // GroupFinish branch.
                    CheckGroupStatus(out addToGroup, out viewShape);
                    if (viewShape != null) {
                        // stepHighlightedShape is shared across calls. The SelectShape check, the
                        // 3D highlight after the key is stored, the Snap case and the cleanup when
                        // the step is finally shown all read it.
                        stepHighlightedShape = viewShape.gameObject;
                        if (addToGroup) {
                            // The key carries the shape ID, so moving on to another shape changes
                            // the key and triggers the re-outline below even if the add/remove
                            // direction stays the same. For example, shape 12 gives GroupShape12
                            // and then shape 15 gives GroupShape15.
                            newInterimDisplay = "GroupShape" + viewShape.dataModelShape.modelBase.shapeID.ToString();
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptGroupAdd", true);
                            // When the current language is Arabic, the same text key is also
                            // fetched with false into arabicUnfixedText. Every prompt in this
                            // method follows this pairing.
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptGroupAdd", false);
                            }
                        } else {
                            newInterimDisplay = "UngroupShape" + viewShape.dataModelShape.modelBase.shapeID.ToString();
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptGroupRemove", true);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptGroupRemove", false);
                            }
                        }
                        // Outlines are redrawn only when the key differs from the previous call's
                        // key, so a repeated call for the same shape leaves them alone. The step
                        // sequence is stopped and both kinds of highlight are cleared first, so
                        // only the target shape and its group stay outlined.
                        if (newInterimDisplay != _interimDisplay) {
                            ReplayerShapeCanvas.StopPlayingStepSequence();
                            HideAllHighlights();
                            HighlightManager.Instance.HideHighlight();
                            viewShape.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                            // For an add, every shape on the user canvas with the same non-empty
                            // groupUID is outlined too. A null or empty groupUID skips the loop.
                            if (addToGroup && !string.IsNullOrEmpty(viewShape.dataModelShape.modelBase.groupUID)) {
                                foreach (GameObject canvasShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas) {
                                    ViewShape vs = canvasShape.GetComponent<ViewShape>();
                                    if (vs.dataModelShape.modelBase.groupUID == viewShape.dataModelShape.modelBase.groupUID) {
                                        vs.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                                    }
                                }
                            }
                        }
                    } else {
                        // With no shape returned, the step highlight is dropped and all highlights
                        // are hidden. The GroupFinish key later leads to the GroupApply control
                        // being highlighted.
                        stepHighlightedShape = null;
                        HideAllHighlights();
                        newInterimDisplay = "GroupFinish";
                        prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptGroupConfirm", true);
                        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                            prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptGroupConfirm", false);
                        }
                    }
                }
                // Asks the user to select the step's shape. This runs only if the shape is still
                // on the user canvas and the previous key was not a ConfirmBoolean one. When that
                // shape is already selected, nothing is set and the checks below go on.
                if (newInterimDisplay == string.Empty && stepHighlightedShape != null && !_interimDisplay.StartsWith("ConfirmBoolean") && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Contains(stepHighlightedShape)) {
                    if (ShapeManager.Instance.selectedShapes.Count != 0) {
                        // Another shape is selected instead of the target. The prompt and outline
                        // are redone only when the previous key was not SelectShape, so repeated
                        // calls do not redraw them.
                        if (!ShapeManager.Instance.selectedShapes.Contains(stepHighlightedShape)) {
                            if (_interimDisplay != "SelectShape") {
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSelectShape", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSelectShape", false);
                                }
                                HideAllHighlights();
                                ViewShape vs = stepHighlightedShape.GetComponent<ViewShape>();
                                vs.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                                // Shapes sharing the target's non-empty groupUID are outlined with
                                // it, so a grouped target shows with all its group members.
                                if (!string.IsNullOrEmpty(vs.dataModelShape.modelBase.groupUID)) {
                                    foreach (GameObject canvasShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas) {
                                        ViewShape vs2 = canvasShape.GetComponent<ViewShape>();
                                        if (vs2.dataModelShape.modelBase.groupUID == vs.dataModelShape.modelBase.groupUID) {
                                            vs2.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                                        }
                                    }
                                }
                            }
                            // The key is set even when prompt and outline were not redone. This
                            // keeps SelectShape in place across calls and lets the 3D highlight
                            // block further down run each time.
                            newInterimDisplay = "SelectShape";
                        }
                    } else {
                        // With nothing selected, the same prompt and outline as in the branch
                        // above are shown, under the same previous-key condition.
                        if (_interimDisplay != "SelectShape") {
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSelectShape", true);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSelectShape", false);
                            }
                            HideAllHighlights();
                            ViewShape vs = stepHighlightedShape.GetComponent<ViewShape>();
                            vs.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                            if (!string.IsNullOrEmpty(vs.dataModelShape.modelBase.groupUID)) {
                                foreach (GameObject canvasShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas) {
                                    ViewShape vs2 = canvasShape.GetComponent<ViewShape>();
                                    if (vs2.dataModelShape.modelBase.groupUID == vs.dataModelShape.modelBase.groupUID) {
                                        vs2.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                                    }
                                }
                            }
                        }
                        newInterimDisplay = "SelectShape";
                    }
                }
                if (newInterimDisplay == string.Empty) {
                    // Each ShapeLink pairs a user shape ID with a replay shape ID. The loop looks
                    // for a link whose two shapes no longer both exist or, for Rotate steps, a
                    // user rotation about a different axis from the recorded one; either case sets
                    // PressUndo.
                    foreach (ShapeLink shapeLink in shapeLinks) {
                        // For Move, Resize and Snap steps, a link whose replay shape is among the
                        // shapes this step changes is skipped, so the step's own shapes are not
                        // compared here.
                        if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Move || CurrentReplayerState.actionType == DataModel.UndoRedoType.Resize || CurrentReplayerState.actionType == DataModel.UndoRedoType.Snap) {
                            bool hasAlreadyImprovement = false;
                            foreach (UndoRedoState ang in CurrentReplayerState.shapeStatesList) {
                                if (shapeLink.replayShapeId == ang.shapeID) {
                                    hasAlreadyImprovement = true;
                                    break;
                                }
                            }
                            if (hasAlreadyImprovement) {
                                continue;
                            }
                        }
                        // replayShape is looked up on the replayer canvas and userShape on the
                        // user canvas; either may come back null when that shape is gone.
                        GameObject replayShape = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(shapeLink.replayShapeId);
                        ViewShape viewShape = null;
                        GameObject userShape = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(shapeLink.userShapeId);
                        if (replayShape != null) {
                            viewShape = replayShape.GetComponent<ViewShape>();
                        }
                        // Remove steps skip the comparison entirely, so a missing shape never
                        // causes PressUndo here for them.
                        if (CurrentReplayerState.actionType != DataModel.UndoRedoType.Remove) {
                            // If the replay shape, its ViewShape or the user shape is missing, the
                            // user is asked to undo and the Undo control is highlighted. The loop
                            // stops at the first such link.
                            if (viewShape == null || userShape == null) {
                                newInterimDisplay = "PressUndo";
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", false);
                                }
                                hideEditorPanel = true;
                                HideAllHighlights();
                                HighlightManager.Instance.Highlight("Undo", true);
                                break;
                            }
                            ViewShape userViewShape = userShape.GetComponent<ViewShape>();
                            // userShape is known to be non-null here because of the check above. A
                            // missing ViewShape component is only logged and the link is passed
                            // over.
                            if (userViewShape == null) {
                                Debug.LogError("userViewShape is null - id " + shapeLink.userShapeId.ToString());
                            } else if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Rotate) {
                                // The rotation comparison runs only when the newest user undo
                                // state is a Rotate and is not the state GetUndoStepForLastMatch
                                // returns. The newest state is read at index Count - 1, so the
                                // user canvas is expected to hold at least one undo state here.
                                DesignEditorState undoStateForMatch = GetUndoStepForLastMatch();
                                DesignEditorState lastUndoState = ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1];
                                if (undoStateForMatch != lastUndoState && lastUndoState.actionType == DataModel.UndoRedoType.Rotate) {
                                    foreach (UndoRedoState ang in lastUndoState.shapeStatesList) {
                                        // Only the entry in that undo state whose extracted shape
                                        // ID matches the link's user shape is compared.
                                        DataModelShape dataModelShape = ang.ExtractBufferToDataModelShape();
                                        if (dataModelShape.modelBase.shapeID == shapeLink.userShapeId) {
                                            Quaternion snapRotation = dataModelShape.GetSnapRotation(0f);
                                            float rot = dataModelShape.GetRotation(0f);
                                            // undoShapeRot rebuilds the rotation stored in that
                                            // undo entry: the snap rotation followed by rot
                                            // degrees about -Vector3.forward. For example, an
                                            // identity snap rotation with rot 90 gives a 90-degree
                                            // turn about -Z.
                                            Quaternion undoShapeRot = snapRotation * Quaternion.AngleAxis(rot, -Vector3.forward);
                                            Quaternion rotYouSee = userViewShape.dataModelShape.GetCombinedRotation(0f);
                                            Quaternion rotTheySee = viewShape.dataModelShape.GetCombinedRotation(0f);
                                            // diffUs is the rotation that takes the user's current
                                            // rotation to the replay shape's, and diffThem the one
                                            // that takes the stored undo rotation to it. If either
                                            // is within 0.01 of identity, the rotations already
                                            // agree and nothing is prompted.
                                            Quaternion diffUs = Quaternion.Inverse(rotYouSee) * rotTheySee;
                                            Quaternion diffThem = Quaternion.Inverse(undoShapeRot) * rotTheySee;
                                            bool isSameRotation = diffUs.IsSimilar(Quaternion.identity, 0.01f) || diffThem.IsSimilar(Quaternion.identity, 0.01f);
                                            if (!isSameRotation) {
                                                // Otherwise the axes of the two difference rotations
                                                // are compared, since the x, y, z part of a
                                                // quaternion points along its rotation axis. An
                                                // angle strictly between 5 and 175 degrees means the
                                                // axes are neither parallel nor opposite. For
                                                // example, axes (0,0,1) and (1,0,0) give 90 and
                                                // prompt, while (0,0,1) and (0,0,-1) give 180 and do
                                                // not.
                                                Vector3 v1 = new Vector3(diffUs.x, diffUs.y, diffUs.z).normalized;
                                                Vector3 v2 = new Vector3(diffThem.x, diffThem.y, diffThem.z).normalized;
                                                float angle = Vector3.Angle(v2, v1);
                                                if (angle > 5f && angle < 175f) {
                                                    // Unlike the missing-shape case, the loop is not
                                                    // left here and no highlight is placed yet. The Undo
                                                    // control is highlighted later from the PressUndo
                                                    // key.
                                                    newInterimDisplay = "PressUndo";
                                                    prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", true);
                                                    if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                                        prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Copy, Prefab and Bool steps skip this check. For other steps, any shape on the
                // user canvas that was not pre-placed and has no ShapeLink asks the user to undo
                // and calls HideAllShapes(true). The first such shape ends the loop.
                if (newInterimDisplay == string.Empty && CurrentReplayerState != null && CurrentReplayerState.actionType != DataModel.UndoRedoType.Copy &&
                    CurrentReplayerState.actionType != DataModel.UndoRedoType.Prefab &&
                    CurrentReplayerState.actionType != DataModel.UndoRedoType.Bool
                ) {
                    foreach (GameObject userShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas) {
                        if (!_prePlacedShapes.Contains(userShape)) {
                            ViewShape userViewShape = userShape.GetComponent<ViewShape>();
                            // userViewShape is tested with Unity's object truth check, so a shape
                            // without a ViewShape component is passed over rather than compared.
                            if (userViewShape && shapeLinks.Where(x => x.userShapeId == userViewShape.dataModelShape.modelBase.shapeID).FirstOrDefault() == null) {
                                newInterimDisplay = "PressUndo";
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", false);
                                }
                                HideAllShapes(true);
                                break;
                            }
                        }
                    }
                }
                // This check is not gated on newInterimDisplay. After a boolean has been applied
                // while correctBoolean is false, it replaces any key and prompt set above.
                // correctBoolean is written by the boolean-type check further down in this method.
                if (appliedBoolean && !correctBoolean) {
                    newInterimDisplay = "PressUndo";
                    prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", true);
                    if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                        prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptUndo", false);
                    }
                    HideAllShapes(true);
                }
                // While a precision panel is open, a step recorded with precision asks the user to
                // open the tool matching its action, unless that tool is already on. A step
                // without precision asks the user to close whichever tool is on, checked in the
                // order move, scale, rotate.
                if (newInterimDisplay == string.Empty && PrecisionToolUIManager.Instance != null && PrecisionToolUIManager.Instance.IsPrecisionOpen) {
                    if (CurrentReplayerState.precisionType != DataModel.PrecisionType.None) {
                        // Each clause is false only when the step's action matches and its tool is
                        // already on. For example, a Resize step with the precise scale UI on
                        // fails the first clause and sets nothing. With the scale UI off, all
                        // three clauses hold and OpenPrecisionScale is chosen.
                        if ((CurrentReplayerState.actionType != DataModel.UndoRedoType.Resize || !ShapeManager.Instance.IsPreciseScaleUIOn) &&
                            (CurrentReplayerState.actionType != DataModel.UndoRedoType.Rotate || !ShapeManager.Instance.IsRotationHandlesOn) &&
                            (CurrentReplayerState.actionType != DataModel.UndoRedoType.Move || !ShapeManager.Instance.IsPreciseMoveUIOn)) {
                            if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Move) {
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionMove", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionMove", false);
                                }
                                newInterimDisplay = "OpenPrecisionMove";
                            } else if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Resize) {
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionScale", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionScale", false);
                                }
                                newInterimDisplay = "OpenPrecisionScale";
                            } else if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Rotate) {
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionRotate", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionRotate", false);
                                }
                                newInterimDisplay = "OpenPrecisionRotate";
                            }
                        }
                    } else {
                        // hideEditorPanel and HideAllShapes(true) apply here even when none of the
                        // three tools is on. In that case the key stays empty and the later checks
                        // still run.
                        hideEditorPanel = true;
                        if (ShapeManager.Instance.IsPreciseMoveUIOn) {
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptClosePrecisionMove", true);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptClosePrecisionMove", false);
                            }
                            newInterimDisplay = "ClosePrecisionMove";
                        } else if (ShapeManager.Instance.IsPreciseScaleUIOn) {
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptClosePrecisionScale", true);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptClosePrecisionScale", false);
                            }
                            newInterimDisplay = "ClosePrecisionScale";
                        } else if (ShapeManager.Instance.IsRotationHandlesOn) {
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptClosePrecisionRotate", true);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptClosePrecisionRotate", false);
                            }
                            newInterimDisplay = "ClosePrecisionRotate";
                        }
                        HideAllShapes(true);
                    }
                }
                // An open colour picker on a step that is not a Colour step asks the user to close
                // it. The ApplyCustomColour key later highlights the control with that name.
                if (newInterimDisplay == string.Empty && MEColourPicker.IsColourPickerActive && CurrentReplayerState.actionType != DataModel.UndoRedoType.Colour) {
                    prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCloseCustomColour", true);
                    if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                        prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCloseCustomColour", false);
                    }
                    newInterimDisplay = "ApplyCustomColour";
                }
                if (newInterimDisplay == string.Empty && CurrentReplayerState.actionType == DataModel.UndoRedoType.Resize) {
                    // _switchResizeFrom holds the user's proportional-scaling option and is
                    // compared with the mode recorded for the step. On a mismatch the text key
                    // follows the current option: true gives PromptToggleResizeFree, false gives
                    // PromptToggleResizeFixed.
                    _switchResizeFrom = ShapeManager.Instance.GetOptionScaleProportional();
                    if (_switchResizeFrom != CurrentReplayerState.resizeMode) {
                        prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue(_switchResizeFrom ? "PromptToggleResizeFree" : "PromptToggleResizeFixed", true);
                        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                            prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue(_switchResizeFrom ? "PromptToggleResizeFree" : "PromptToggleResizeFixed", false);
                        }
                        newInterimDisplay = "SwapResize";
                    }
                }
                // Colour steps that use a matcap ask the user to open the custom colour picker,
                // then choose a matcap, then close the picker. Nothing is set once the picker is
                // closed and a matcap has been chosen.
                if (newInterimDisplay == string.Empty && CurrentReplayerState.actionType == DataModel.UndoRedoType.Colour && stateUsesMatcap) {
                    if (MEColourPicker.IsColourPickerActive || !matcapChosen ) {
                        // With the picker closed, the colour edit icon is shown and the prompt is
                        // written only on the first call with this key. The key itself is set
                        // every time, so the current-colour highlight is still placed later.
                        if ( !MEColourPicker.IsColourPickerActive) {
                            ReferenceManagerStart.Instance.ShowHideColorEditIcon(true);
                            if (_interimDisplay != "OpenCustomColours") {
                                HighlightManager.Instance.HideHighlight(); 
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCustomColour", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCustomColour", false);
                                }
                            }
                            newInterimDisplay = "OpenCustomColours";
                        } else {
                            // With the picker open, the prompt asks for a matcap until one is
                            // chosen and then asks to close the picker. Both use SelectMatcap,
                            // which later highlights Matcaps or ApplyCustomColour to match, and
                            // the prompt is tagged with the Colour action type.
                            if (!matcapChosen) {
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptChooseCustomColour", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptChooseCustomColour", false);
                                }
                            } else {
                                prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCloseCustomColour", true);
                                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                    prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCloseCustomColour", false);
                                }
                            }
                            newInterimDisplay = "SelectMatcap";
                            prompt.undoRedoType = DataModel.UndoRedoType.Colour;
                        }
                    }
                }
                // The open-tool prompts are repeated for steps recorded with precision, this time
                // whether or not the precision panel is open. A key is set only when the tool for
                // the step's own action is off.
                if (newInterimDisplay == string.Empty && CurrentReplayerState.precisionType != DataModel.PrecisionType.None) {
                    if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Move && !ShapeManager.Instance.IsPreciseMoveUIOn) {
                        prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionMove", true);
                        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                            prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionMove", false);
                        }
                        newInterimDisplay = "OpenPrecisionMove";
                    } else if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Resize && !ShapeManager.Instance.IsPreciseScaleUIOn) {
                        prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionScale", true);
                        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                            prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionScale", false);
                        }
                        newInterimDisplay = "OpenPrecisionScale";
                    } else if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Rotate && !ShapeManager.Instance.IsRotationHandlesOn) {
                        prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionRotate", true);
                        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                            prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPrecisionRotate", false);
                        }
                        newInterimDisplay = "OpenPrecisionRotate";
                    }
                }
                // A Prefab step that adds an annotation asks the user to open the presentation
                // panel while Doozy reports that view as hidden. The loop stops at the first
                // annotation shape, and the lookup expects each state's shape to exist on the
                // replayer canvas.
                if (newInterimDisplay == string.Empty && CurrentReplayerState.actionType == DataModel.UndoRedoType.Prefab && !Doozy.Engine.UI.UIView.IsViewVisible("Editor", "PresentationPanel")) {
                    foreach (UndoRedoState ang in CurrentReplayerState.shapeStatesList) {
                        GameObject replayShape = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(ang.shapeID);
                        if (replayShape.GetComponent<ViewShape>().dataModelShape.modelBase.isAnnotation) {
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPresentation", true);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptOpenPresentation", false);
                            }
                            prompt.isAnnotation = true;
                            newInterimDisplay = "PromptOpenPresentation";
                            break;
                        }
                    }
                }
                // Boolean steps with the boolean mode open compare the user's chosen mode with
                // _booleanType. A mismatch asks for the right type and records correctBoolean as
                // false; a match asks for confirmation and records it as true.
                if (newInterimDisplay == string.Empty && CurrentReplayerState.actionType == DataModel.UndoRedoType.Bool && ShapeManager.Instance.IsSpecialModeOpen(SpecialModeUIType.Boolean)) {
                    // If the prompt has already been displayed, do not repeat the prompt to choose the boolean type.
                    if (ShapeManager.Instance.booleanMode != _booleanType) {
                        // The prompt is rebuilt only when the previous key was not this same
                        // SelectBoolean key. The name put in place of <arg> comes from
                        // TitleBooleanSubtract for Difference and TitleBooleanIntersect for
                        // Intersect; any other type uses its enum name as written.
                        if (_interimDisplay != "SelectBoolean" + _booleanType.ToString()) {
                            string text = _booleanType == DataModel.ModifierType.Difference ? global::SmartLocalization.LanguageManager.Instance.GetTextValue("TitleBooleanSubtract", true) : _booleanType == DataModel.ModifierType.Intersect ? global::SmartLocalization.LanguageManager.Instance.GetTextValue("TitleBooleanIntersect", true) : _booleanType.ToString();
                            prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCutType", true).Replace("<arg>", text);
                            if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                                text = _booleanType == DataModel.ModifierType.Difference ? global::SmartLocalization.LanguageManager.Instance.GetTextValue("TitleBooleanSubtract", false) : _booleanType == DataModel.ModifierType.Intersect ? global::SmartLocalization.LanguageManager.Instance.GetTextValue("TitleBooleanIntersect", false) : _booleanType.ToString();
                                prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptCutType", false).Replace("<arg>", text);
                            }
                        }
                        // The key carries the required type, so a change of _booleanType between
                        // calls makes the comparison above fail and the prompt is rebuilt.
                        newInterimDisplay = "SelectBoolean" + _booleanType.ToString();
                        correctBoolean = false;
                    } else {
                        prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptConfirm", true);
                        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                            prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptConfirm", false);
                        }
                        newInterimDisplay = "ConfirmBoolean" + _booleanType.ToString();
                        correctBoolean = true;
                    }
                }
                // Prefab steps with nothing else pending are scored, and both branches need
                // colourChosen to be false. Taking a threshold of 0.5 only to illustrate: a score
                // of 0.3 with a max of 1 takes the first branch. A score of 0 with a max of 1, or
                // 0.3 with a max of 0.4, takes the second. A score of 0.7 takes neither.
                if (newInterimDisplay == string.Empty && CurrentReplayerState.actionType == DataModel.UndoRedoType.Prefab) {
                    float maxScore = 0f;
                    // GetScoreBasedOnAction returns the player's score for the action and writes
                    // the highest possible score into maxScore.
                    float playerScore = this.ReplayerScoreManager.GetScoreBasedOnAction(CurrentReplayerState.actionType, out maxScore, false);
                    if (playerScore > 0f && playerScore <= autoStepThreshold && maxScore > autoStepThreshold && !colourChosen) {
                        CalculateCurrentStepScore();
                        // If the first state's replay shape has no ShapeLink yet, one is added.
                        // The user side is the first selected shape or, failing that, the shape of
                        // the first state in the newest user undo state. Indexing
                        // shapeStatesList[0] expects the step to hold at least one state.
                        int id = CurrentReplayerState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelShape.modelBase.shapeID;
                        if (shapeLinks.Where(x => x.replayShapeId == id).FirstOrDefault() == null) {
                            GameObject user = null;
                            if (ShapeManager.Instance.selectedShapes.Count > 0) {
                                user = ShapeManager.Instance.selectedShapes[0];
                            } else if (ShapeManager.Instance.shapeCanvas.undoStates.Count > 0 && ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].shapeStatesList.Count > 0) {
                                int id2 = ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].shapeStatesList[0].shapeID;
                                user = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(id2);
                            }
                            shapeLinks.Add(new ShapeLink(user.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID, CurrentReplayerState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelShape.modelBase.shapeID));
                        }
                        if (CurrentReplayerState.shapeStatesList.Count > 0) {
                            // A Colour-type DesignEditorState is built from the replay shape and
                            // the step's camera, time and user name. It is parsed to refresh the
                            // description label, the palette colour and matcap, and the unselected
                            // palette button.
                            DesignEditorState dets = new DesignEditorState(ReplayerShapeCanvas, CurrentReplayerState.shapeStatesList[0].GetRelatedShapeGameObjectFromCanvas(), DataModel.UndoRedoType.Colour, CurrentReplayerState.cameraPos, CurrentReplayerState.cameraDir, CurrentReplayerState.modificationTime, CurrentReplayerState.username);
                            // With a selection, the outline moves off the replay shape onto the
                            // ViewShape that GetUsersShapeLink returns for the first selected
                            // shape's ID, when there is one.
                            if (ShapeManager.Instance.selectedShapes.Count > 0) {
                                CurrentReplayerState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().RemoveHighlightOnly();
                                ViewShape usersShapeLink = GetUsersShapeLink(ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.shapeID);
                                if (usersShapeLink != null) {
                                    usersShapeLink.HighlightShape(outlineOnlyMat, true, 0f, false, true);
                                }
                            }
                            ReplayActionInfo actionInfo = ParseEditorState(dets);
                            // stateUsesMatcap is cleared whether or not parsing returns a result,
                            // so the matcap colour check above no longer applies on later calls.
                            stateUsesMatcap = false;
                            if (actionInfo != null) {
                                ReplayerUIManager.UpdateDescriptionLabel(actionInfo);
                                _replayerUIManager.GetLearnUI().SetPaletteColor(actionInfo.colour, actionInfo.matcap);
                                UpdateUnselectedPaletteButton(actionInfo);
                            }
                        }
                    } else if (playerScore <= autoStepThreshold && !colourChosen) {
                        // colourChosen is saved before ParseEditorState and written back after it,
                        // so this call leaves that flag as it was. The editor overlay is then
                        // shown.
                        bool tempColourUsedInSample = colourChosen;
                        DesignEditorState designEditorState = CurrentReplayerState;
                        ReplayActionInfo mergeActionInfo = ParseEditorState(designEditorState);
                        if (mergeActionInfo != null) {
                            ReplayerUIManager.UpdateDescriptionLabel(mergeActionInfo);
                        }
                        colourChosen = tempColourUsedInSample;
                        _replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(true);
                    }
                }
            }
            // Any prompt text collected above is shown now. The SelectShape and snapping block
            // further down may overwrite the label again with its own text.
            if(!string.IsNullOrEmpty(prompt.text)) 
                ReplayerUIManager.UpdateDescriptionLabel(prompt);
            // With no key set, the recorded step itself is shown. PlayStepSequence runs only while
            // _playedSequence is false and then sets it, so it does not restart on each call.
            if (newInterimDisplay == string.Empty) {
                if (!_playedSequence) {
                    ReplayerShapeCanvas.PlayStepSequence();
                    _playedSequence = true;
                }
                // Cleanup runs only on the first call after a prompt had been showing. The outline
                // on stepHighlightedShape and on every user shape sharing its groupUID is removed,
                // other highlights are hidden, and the step's own description is parsed and shown
                // again.
                if (_interimDisplay != string.Empty) {
                    HighlightManager.Instance.HideHighlight();
                    if (stepHighlightedShape != null) {
                        ViewShape vs = stepHighlightedShape.GetComponent<ViewShape>();
                        vs.RemoveHighlight();
                        if (!string.IsNullOrEmpty(vs.dataModelShape.modelBase.groupUID)) {
                            foreach (GameObject canvasShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas) {
                                ViewShape vs2 = canvasShape.GetComponent<ViewShape>();
                                if (vs2.dataModelShape.modelBase.groupUID == vs.dataModelShape.modelBase.groupUID) {
                                    vs2.RemoveHighlight();
                                }
                            }
                        }
                    }
                    HideAllHighlights();
                    prompt = ParseEditorState(CurrentReplayerState);
                    ReplayerUIManager.UpdateDescriptionLabel(prompt);
                    // Each of the step's shapes is outlined on the replayer canvas. Colour steps
                    // are the exception: stepHighlightedShape is outlined instead when it is set.
                    // A shape missing from the replayer canvas is only logged.
                    foreach (UndoRedoState ang in CurrentReplayerState.shapeStatesList) {
                        GameObject replayShape = ReplayerShapeCanvas.GetExistingShapeFromCanvasById(ang.shapeID);
                        if (replayShape == null) {
                            Debug.LogError("replayShape is null - id " + ang.shapeID.ToString());
                        } else if (CurrentReplayerState.actionType == DataModel.UndoRedoType.Colour) {
                            if (stepHighlightedShape != null) {
                                stepHighlightedShape.GetComponent<ViewShape>().HighlightShape(outlineOnlyMat, true, 0f, false, true);
                            }
                        } else {
                            replayShape.GetComponent<ViewShape>().HighlightShape(outlineOnlyMat, false, 0f, false, true);
                        }
                    }
                }
            }
            // The key is stored for the next call. Every comparison against _interimDisplay above
            // read the previous call's value.
            _interimDisplay = newInterimDisplay;
            // SelectShape, or grouping or snapping with a step shape set, asks HighlightManager to
            // mark the shape in 3D. While snapping, the target is first replaced with the current
            // step's first shape. Snapping always shows PromptSnapTarget; otherwise a false result
            // from HighlightShape3D shows PromptFindShape and a true one PromptSelectShape.
            if (_interimDisplay == "SelectShape" || ((ShapeManager.Instance.groupingActive || ShapeManager.Instance.SnappingActive) && stepHighlightedShape != null)) {
                if (ShapeManager.Instance.SnappingActive) {
                    stepHighlightedShape = CurrentReplayerState.shapeStatesList[0].GetRelatedShapeGameObjectFromCanvas();
                }
                bool inThr = HighlightManager.Instance.HighlightShape3D(stepHighlightedShape);
                if (ShapeManager.Instance.SnappingActive) {
                    prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSnapTarget", true);
                } else if (!inThr) {
                    prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptFindShape", true);
                } else {
                    prompt.text = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSelectShape", true);
                }
                if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic) {
                    if (ShapeManager.Instance.SnappingActive) {
                        prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSnapTarget", false);
                    } else if (!inThr) {
                        prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptFindShape", false);
                    } else {
                        prompt.arabicUnfixedText = global::SmartLocalization.LanguageManager.Instance.GetTextValue("PromptSelectShape", false);
                    }
                }
                // While grouping, the label keeps the group prompt already shown. The grouping
                // check always sets its own key, so SelectShape cannot be the reason this block
                // ran.
                if (!ShapeManager.Instance.groupingActive) {
                        ReplayerUIManager.UpdateDescriptionLabel(prompt);
                }
            } else if (_interimDisplay == "PressUndo") {
                if (PrecisionToolUIManager.Instance != null && PrecisionToolUIManager.Instance.IsPrecisionOpen) {
                    if (ShapeManager.Instance.IsPreciseMoveUIOn) {
                        HighlightManager.Instance.Highlight("UndoPrecisionPosition", true);
                    } else if (ShapeManager.Instance.IsPreciseScaleUIOn) {
                        HighlightManager.Instance.Highlight("UndoPrecisionSize", true);
                    } else {
                        HighlightManager.Instance.Highlight("UndoPrecisionRotate", true);
                    }
                } else {
                    HighlightManager.Instance.Highlight("Undo", true);
                }
            } else if (_interimDisplay.StartsWith("ClosePrecision")) {
                if (ShapeManager.Instance.IsPreciseScaleUIOn) {
                    HighlightManager.Instance.Highlight("Scale", true, true);
                } else if (ShapeManager.Instance.IsPreciseMoveUIOn) {
                    HighlightManager.Instance.Highlight("Move", true);
                } else if (ShapeManager.Instance.IsRotationHandlesOn) {
                    HighlightManager.Instance.Highlight("Rotate", true, true);
                } else {
                    return false;
                }
            } else if (_interimDisplay == "OpenCustomColours") {
                // OpenCustomColours highlights the control named after the current colour.
                HighlightManager.Instance.Highlight(ReferenceManagerStart.Instance.currentColor.name, false);
            } else if (_interimDisplay == "ApplyCustomColour") {
                HighlightManager.Instance.Highlight("ApplyCustomColour", true);
            } else if (_interimDisplay == "SelectMatcap") {
                if (!matcapChosen) {
                    HighlightManager.Instance.Highlight("Matcaps", false);
                } else {
                    HighlightManager.Instance.Highlight("ApplyCustomColour", true);
                }                
            } else if (_interimDisplay == "GroupFinish") {
                HighlightManager.Instance.Highlight("GroupApply", true);
            } else if (_interimDisplay.StartsWith("ConfirmBoolean")) {
                HighlightManager.Instance.Highlight("BooleanTick", true);
            } else if (_interimDisplay == "SwapResize") {
                hideEditorPanel = true;
                if (ShapeManager.Instance.selectedShapes.Count > 0) {
                    HighlightManager.Instance.Highlight("SwapResize", true, true);
                } else {
                    return false;
                }
            } else if (_interimDisplay.StartsWith("OpenPrecision")) {
                hideEditorPanel = true;
                if (ShapeManager.Instance.selectedShapes.Count > 0) {
                    if (PrecisionToolUIManager.Instance != null && PrecisionToolUIManager.Instance.IsPrecisionOpen) {
                        if (_interimDisplay.Contains("Move")) {
                            HighlightManager.Instance.Highlight("PrecisionMoveTab", true);
                        } else if (_interimDisplay.Contains("Scale")) {
                            HighlightManager.Instance.Highlight("PrecisionScaleTab", true);
                        } else if (_interimDisplay.Contains("Rotate")) {
                            HighlightManager.Instance.Highlight("PrecisionRotateTab", true);
                        }
                    } else {
                        if (_interimDisplay.Contains("Move")) {
                            HighlightManager.Instance.Highlight("Move", true);
                        } else if (_interimDisplay.Contains("Scale")) {
                            HighlightManager.Instance.Highlight("Scale", true, true);
                        } else if (_interimDisplay.Contains("Rotate")) {
                            HighlightManager.Instance.Highlight("Rotate", true, true);
                        }
                    }
                } else {
                    return false;
                }
            } else if (_interimDisplay.StartsWith("SelectBoolean")) {
                // SelectBoolean highlights the control named after the required boolean type's
                // enum value.
                HighlightManager.Instance.Highlight(_booleanType.ToString(), true);
            } else if (_interimDisplay == string.Empty) {
                // With no key, the highlight follows the step's recorded action type. Most types
                // need a selection and return false without one; Move, Draw, Prefab and Colour do
                // not. Any type not listed returns false.
                switch (CurrentReplayerState.actionType) {
                    case DataModel.UndoRedoType.Move:
                        // Move steps recorded without precision get no highlight here. With the
                        // precise move UI on, a Direction step is passed to HighlightHandle, and a
                        // false result is passed on.
                        if (CurrentReplayerState.precisionType != DataModel.PrecisionType.None) {
                            if (ShapeManager.Instance.IsPreciseMoveUIOn) {
                                if (CurrentReplayerState.precisionType == DataModel.PrecisionType.Direction) {
                                    hideEditorPanel = false;
                                    if(!HighlightHandle(DataModel.UndoRedoType.Move, _axis, _direction)) {
                                        return false;
                                    }
                                } else if (CurrentReplayerState.precisionType == DataModel.PrecisionType.Manual || CurrentReplayerState.precisionType == DataModel.PrecisionType.FormulaParsed || CurrentReplayerState.precisionType == DataModel.PrecisionType.FormulaRaw || CurrentReplayerState.precisionType == DataModel.PrecisionType.ManualFormulaResult) {
                                    // Typed-value steps highlight the input field for the first
                                    // non-zero component of _axis. For example, _axis (0,2,0)
                                    // gives PrecisionMoveInputY, and an all-zero _axis falls
                                    // through to Z. The editor overlay is turned back on and
                                    // hideEditorPanel is set.
                                    string frame = (_axis.x != 0) ? "PrecisionMoveInputX" : (_axis.y != 0) ? "PrecisionMoveInputY" : "PrecisionMoveInputZ";
                                    HighlightManager.Instance.Highlight(frame, false);
                                    _replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(true);
                                    hideEditorPanel = true;
                                }
                            } else {
                                // With the precise move UI off, the Move button is highlighted
                                // only when shapes are selected; hideEditorPanel is set either
                                // way.
                                if (ShapeManager.Instance.selectedShapes.Count > 0) {
                                    HighlightManager.Instance.Highlight("Move", true);
                                }
                                hideEditorPanel = true;
                            }
                        }
                        break;
                    case DataModel.UndoRedoType.Resize:
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            // Resize steps with precision follow the same pattern as Move: a
                            // handle, an axis input field, or the Scale button while the scale UI
                            // is off.
                            if (CurrentReplayerState.precisionType != DataModel.PrecisionType.None) {
                                if (ShapeManager.Instance.IsPreciseScaleUIOn) {
                                    if (CurrentReplayerState.precisionType == DataModel.PrecisionType.Direction) {
                                        if (!HighlightHandle(DataModel.UndoRedoType.Resize, _axis, _direction)) {
                                            return false;
                                        }
                                    } else if (CurrentReplayerState.precisionType == DataModel.PrecisionType.Manual || CurrentReplayerState.precisionType == DataModel.PrecisionType.FormulaParsed || CurrentReplayerState.precisionType == DataModel.PrecisionType.FormulaRaw || CurrentReplayerState.precisionType == DataModel.PrecisionType.ManualFormulaResult) {
                                        string frame = (_axis.x != 0) ? "PrecisionSizeInputX" : (_axis.y != 0) ? "PrecisionSizeInputY" : "PrecisionSizeInputZ";
                                        HighlightManager.Instance.Highlight(frame, false);
                                        _replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(true);
                                        hideEditorPanel = true;
                                    }
                                } else {
                                    if (ShapeManager.Instance.selectedShapes.Count > 0) {
                                        HighlightManager.Instance.Highlight("Scale", true, true);
                                    }
                                    hideEditorPanel = true;
                                }
                            } else {
                                // Without precision, the scale handle is chosen by matching the
                                // first non-zero component of _axis with the selection's right and
                                // up vectors. A right-vector match uses the plain call, while an
                                // up-vector match adds a rotation of 90, or 0 with _uniformScale.
                                // isFlip is set when that component is negative; for example,
                                // _axis (0,-1,0) with up (0,1,0) and right (1,0,0) gives the
                                // up-vector call with isFlip true.
                                bool isFlip = false;
                                bool isProportional = false;
                                if (_axis.x != 0) {
                                    if (ShapeManager.Instance.selectionControlsRightNormalised.x != 0) {
                                        isFlip = _axis.x < 0;
                                        HighlightManager.Instance.Highlight("Scale", false, isFlip, isProportional);
                                    } else if (ShapeManager.Instance.selectionControlsUpNormalised.x != 0) {
                                        isFlip = _axis.x < 0;
                                        HighlightManager.Instance.Highlight("Scale", false, isFlip, isProportional, false, _uniformScale ? 0 : 90);
                                    } else {
                                        // If neither vector has that component, the step is parsed
                                        // again and false is returned. An all-zero _axis places no
                                        // scale highlight at all and still returns true.
                                        ParseEditorState(CurrentReplayerState);
                                        return false;
                                    }
                                } else if (_axis.y != 0) {
                                    if (ShapeManager.Instance.selectionControlsRightNormalised.y != 0) {
                                        isFlip = _axis.y < 0;
                                        HighlightManager.Instance.Highlight("Scale", false, isFlip, isProportional);
                                    } else if (ShapeManager.Instance.selectionControlsUpNormalised.y != 0) {
                                        isFlip = _axis.y < 0;
                                        HighlightManager.Instance.Highlight("Scale", false, isFlip, isProportional, false, _uniformScale ? 0 : 90);
                                    } else {
                                        ParseEditorState(CurrentReplayerState);
                                        return false;
                                    }
                                } else if (_axis.z != 0) {
                                    if (ShapeManager.Instance.selectionControlsRightNormalised.z != 0) {
                                        isFlip = _axis.z < 0;
                                        HighlightManager.Instance.Highlight("Scale", false, isFlip, isProportional);
                                    } else if (ShapeManager.Instance.selectionControlsUpNormalised.z != 0) {
                                        isFlip = _axis.z < 0;
                                        HighlightManager.Instance.Highlight("Scale", false, isFlip, isProportional, false, _uniformScale ? 0 : 90);
                                    } else {
                                        ParseEditorState(CurrentReplayerState);
                                        return false;
                                    }
                                }
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Rotate:
                        // Rotate steps with precision mirror the Resize logic using the rotation
                        // handles. Without precision, the Rotate control is highlighted with the
                        // flags false and true, whatever the axis.
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            if (CurrentReplayerState.precisionType != DataModel.PrecisionType.None) {
                                if (ShapeManager.Instance.IsRotationHandlesOn) {
                                    if (CurrentReplayerState.precisionType == DataModel.PrecisionType.Direction) {
                                        if (!HighlightHandle(DataModel.UndoRedoType.Rotate, _axis, _direction)) {
                                            return false;
                                        }
                                    } else if (CurrentReplayerState.precisionType == DataModel.PrecisionType.Manual || CurrentReplayerState.precisionType == DataModel.PrecisionType.FormulaParsed || CurrentReplayerState.precisionType == DataModel.PrecisionType.FormulaRaw || CurrentReplayerState.precisionType == DataModel.PrecisionType.ManualFormulaResult) {
                                        string frame = (_axis.x != 0) ? "PrecisionRotateInputX" : (_axis.y != 0) ? "PrecisionRotateInputY" : "PrecisionRotateInputZ";
                                        HighlightManager.Instance.Highlight(frame, false);
                                        _replayerUIManager.GetLearnUI().editorOverlay.gameObject.SetActive(true);
                                        hideEditorPanel = true;
                                    }
                                } else {
                                    if (ShapeManager.Instance.selectedShapes.Count > 0) {
                                        HighlightManager.Instance.Highlight("Rotate", true, true);
                                    }
                                    hideEditorPanel = true;
                                }
                            } else {
                                HighlightManager.Instance.Highlight("Rotate",false,true);
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Remove:
                        // Remove, Flip and Copy share a two-stage pattern: the Menu control while
                        // the menu is closed, then the action's own button once it is open.
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            if (!ShapeManager.Instance.MenuOpen) {
                                HighlightManager.Instance.Highlight("Menu", true);
                            } else {
                                HighlightManager.Instance.Highlight("Delete", true);
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Bool:
                        // Shape highlights are cleared first. With the boolean mode open, the tick
                        // is highlighted; otherwise the Menu control, then Cut.
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            HideAllHighlights();
                            if (ShapeManager.Instance.IsSpecialModeOpen(SpecialModeUIType.Boolean)) {
                                    HighlightManager.Instance.Highlight("BooleanTick", true);
                            } else {
                                if (!ShapeManager.Instance.MenuOpen) {
                                    HighlightManager.Instance.Highlight("Menu", true);
                                } else {
                                    HighlightManager.Instance.Highlight("Cut", true);
                                }
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Merge:
                        // Merge follows the menu pattern with Group as its button and also sets
                        // hideEditorPanel.
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            hideEditorPanel = true;
                            if (!ShapeManager.Instance.MenuOpen) {
                                HighlightManager.Instance.Highlight("Menu", true);
                            } else {
                                HighlightManager.Instance.Highlight("Group", true);
                            }

                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Flip:
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            if (!ShapeManager.Instance.MenuOpen) {
                                HighlightManager.Instance.Highlight("Menu", true);
                            } else {
                                HighlightManager.Instance.Highlight("Flip", true);
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Snap:
                        // Before the menu highlight, stepHighlightedShape is pointed at the user
                        // shape linked to the first state's shape ID, or cleared when the step has
                        // no states. If no link or view shape is found, the previous value stays.
                        // A non-null value is what lets the snapping branch after the key is
                        // stored run on a later call.
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            if (CurrentReplayerState.shapeStatesList.Count > 0) {
                                int thisId = CurrentReplayerState.shapeStatesList[0].ExtractBufferToDataModelShape().modelBase.shapeID;
                                ShapeLink thisSl = shapeLinks.Where(x => x.replayShapeId == thisId).FirstOrDefault();
                                if (thisSl != null) {
                                    ViewShape vs = ShapeManager.Instance.GetViewShapeByID(thisSl.userShapeId);
                                    if (vs != null) {
                                        stepHighlightedShape = vs.gameObject;
                                    }
                                }
                            } else {
                                stepHighlightedShape = null;
                            }
                            if (!ShapeManager.Instance.MenuOpen) {
                                HighlightManager.Instance.Highlight("Menu", true);
                            } else {
                                HighlightManager.Instance.Highlight("Magnet", true);
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Copy:
                        if (ShapeManager.Instance.selectedShapes.Count > 0) {
                            if (!ShapeManager.Instance.MenuOpen) {
                                HighlightManager.Instance.Highlight("Menu", true);
                            } else {
                                HighlightManager.Instance.Highlight("Copy", true);
                            }
                        } else {
                            return false;
                        }
                        break;
                    case DataModel.UndoRedoType.Draw:
                        // Draw steps highlight the DrawShape control without needing a selection.
                        HighlightManager.Instance.Highlight("DrawShape", true);
                        break;
                    case DataModel.UndoRedoType.Prefab:
                        // If the first state's replay shape is already linked, only the colour
                        // control in _highlightColourTransform is highlighted, and only when it is
                        // set. Otherwise the add control for that mesh is highlighted: AddText for
                        // text meshes, AddNote for the annotation note mesh, or the shape entry
                        // for its uniqueID.
                        if (CurrentReplayerState.shapeStatesList.Count > 0) {
                            int id = CurrentReplayerState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelShape.modelBase.shapeID;
                            if (shapeLinks.Where(x => x.replayShapeId == id).FirstOrDefault() != null) {
                                if (_highlightColourTransform != null) {
                                    HighlightManager.Instance.Highlight(_highlightColourTransform.name, false);
                                }
                                break;
                            }
                        }
                        DataModelMesh dmesh = (CurrentReplayerState.shapeStatesList.Count > 0) ? CurrentReplayerState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelMesh : null;
                        if (dmesh != null) {
                            hideEditorPanel = true;
                            if (dmesh.isText) {
                                HighlightManager.Instance.Highlight("AddText", false);
                            } else if (dmesh.uniqueID == AnnotationsManager.Instance.noteMeshUid) {
                                HighlightManager.Instance.Highlight("AddNote", false);
                            } else {
                                HighlightManager.Instance.HighlightShape(dmesh.uniqueID);
                            }
                        }
                        break;
                    case DataModel.UndoRedoType.Colour:
                        // The target colour control is highlighted only while a different colour
                        // is the current one.
                        if (_highlightColourTransform != null && ReferenceManagerStart.Instance.currentColor != _highlightColourTransform) {
                            HighlightManager.Instance.Highlight(_highlightColourTransform.name, false);
                        }
                        break;
                    default:
                        // Action types without a case here place no highlight and report false.
                        return false;
                }
            }
            // When any branch above set hideEditorPanel, HideAllHighlights runs after the control
            // highlight has been placed. This call is separate from
            // HighlightManager.Instance.HideHighlight; the group prompt above uses both together.
            if (hideEditorPanel) {
                HideAllHighlights();
            }
            return true;
        }
    }
}
