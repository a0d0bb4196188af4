/*
 * Turns one recorded editor step into the prompt that a replay shows the user. ParseEditorState
 * reads the step's action type and shape states, and through shapeLinks it finds the recorded
 * shape and the matching live shape on the user's canvas. It then fills a ReplayActionInfo with
 * localised text, an Arabic variant, an icon name and, for colour steps, the colour and matcap.
 * The deltas are computed first, before the per-action switch, so the axis helpers in the switch
 * work on values from the same call. Along the way it writes ReplayManager fields such as
 * stepHighlightedShape, _axis, _direction, _uniformScale, shapesToDelete, _booleanType, fontChange
 * and autoSkipThisStep.
 */
using System;
using System.Linq;
using DataModel;
using TMPro;
using UnityEngine;
using ArabicSupport;
using CyneRa.Common.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Obvious.Soap;
using SpaceGraphicsToolkit;
using Custom.PriorityEventService;
using Newtonsoft.Json;
using SmartLocalization;

namespace CyneRa.Legacy
{
    public partial class ReplayManager : MonoBehaviour
    {
        /// <summary>
        /// Builds the prompt data for one recorded step and updates the manager's per-step fields
        /// as a side effect. A null state gives an empty ReplayActionInfo. A single-shape state
        /// whose buffer can't be decoded gives null, so callers must handle both results.
        /// </summary>
        public ReplayActionInfo ParseEditorState(DesignEditorState thisDesignEditorState)
        {
            // Created up front so every early exit and every unhandled action type still returns
            // an object; fields that no branch sets keep their defaults.
            ReplayActionInfo thisReplayInfo = new ReplayActionInfo();

            // A null state is logged and answered with the empty info, not null, so the caller
            // gets an object with no text or icon.
            if (thisDesignEditorState == null)
            {
                Debug.LogError("null design editor state");
                return thisReplayInfo;
            }

            // LastShape is the recorded shape state from the session, and currentShape is the
            // matching live shape on the user's canvas. Both stay null when no link or canvas
            // object is found; the ROTATE branch below then gives the plain rotate prompt, and
            // the TEXTCHANGE branch skips the step.
            DataModelShape LastShape = null;
            DataModelShape currentShape = null;

            // Set only when the single-shape path finds the live canvas object; the group path
            // fills it through its out parameter.
            ViewShape ViewShape = null;

            // The four vectors stay zero when no linked canvas shape is found. In that case the
            // MOVE and RESIZE branches below pass zero vectors to the axis helpers.
            Vector3 d = Vector3.zero;
            Vector3 r = Vector3.zero;
            Vector3 s = Vector3.zero;
            Vector3 s_abs = Vector3.zero;

            // An ungroup step drops the previous step's highlight here. Then an UNGROUP state with
            // an empty shape list ends with no highlight, while other action types with an empty
            // list keep whatever highlight was set before.
            if (thisDesignEditorState.actionType == UndoRedoType.UNGROUP)
            {
                stepHighlightedShape = null;
            }

            // Each of these three canvas icons is enabled only when the step's action matches it
            // and disabled otherwise. This runs even when the shape list is empty.
            ShapeManager.Instance.SetShapeUITypeEnabled(ShapeUIType.MenuBooleanIcon, thisDesignEditorState.actionType == UndoRedoType.BOOLEAN);
            ShapeManager.Instance.SetShapeUITypeEnabled(ShapeUIType.GroupIcon, thisDesignEditorState.actionType == UndoRedoType.GROUP);
            // Snapping icon: on only for SNAP steps.
            ShapeManager.Instance.SetShapeUITypeEnabled(ShapeUIType.SnappingIcon, thisDesignEditorState.actionType == UndoRedoType.SNAP);

            // Everything below, including undoRedoType, text and icon, is filled only when the
            // state carries at least one shape state; otherwise the returned info keeps its
            // defaults.
            if (thisDesignEditorState.shapeStatesList != null && thisDesignEditorState.shapeStatesList.Count > 0)
            {
                //get info about types of movements so you can highlight the affected shapes and describe the actions
                if (thisDesignEditorState.shapeStatesList.Count > 1)
                {
                    (d, r, s_abs, s) = GetUpdatedDeltaAndFinalValuesByGroup(thisDesignEditorState, out LastShape, out currentShape, out ViewShape);
                }
                else
                {
                    // Single-shape path: the recorded shape is decoded from the state's buffer. A
                    // failed decode ends the whole call with null rather than an empty info.
                    LastShape = thisDesignEditorState.shapeStatesList[0].ExtractBufferToDataModelShape();
                    if (LastShape == null)
                    {
                        // Null here, unlike the empty info returned for a null state above.
                        return null;
                    }
                    // The recorded id belongs to the replay session. shapeLinks maps it to the id
                    // of the user's own shape, which is how the live canvas object is found.
                    int tempReplayerTargetShapeId = LastShape.modelBase.shapeID;
                    //find the matching shape
                    ShapeLink foundShapeLink = shapeLinks.Where(obj => obj.replayShapeId == tempReplayerTargetShapeId).FirstOrDefault();
                    if (foundShapeLink != null)
                    {
                        // Id of the user's shape on the live canvas, taken from the link.
                        int tempUserShapeId = foundShapeLink.userShapeId;
                        //find a corresponding gui and scene object from the id mapping list
                        GameObject tempReplayerTargetShape = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(tempUserShapeId);
                        // The canvas may no longer hold the linked shape; then currentShape,
                        // ViewShape and the deltas stay at their null and zero starting values.
                        if (tempReplayerTargetShape)
                        {
                            ViewShape = tempReplayerTargetShape.GetComponent<ViewShape>();
                            // currentShape is the live model the user is editing, so the deltas
                            // below compare the recorded state against what is on screen now.
                            currentShape = ViewShape.dataModelShape;

                            // isAnnotation is copied only on this single-shape path; group steps
                            // leave it at its default.
                            thisReplayInfo.isAnnotation = currentShape.modelBase.isAnnotation;
                            (d, r, s_abs, s) = GetUpdatedDeltaAndFinalValues(LastShape, currentShape, ViewShape);
                        }
                    }
                }

                //Highlight the relevant shape on shape canvas from list of link ids
                if (LastShape != null)
                {
                    // The highlight normally targets the recorded shape. For an ungroup, the first
                    // related id is used instead, when there is one.
                    int idToLookFor = LastShape.modelBase.shapeID;

                    if (thisDesignEditorState.actionType == UndoRedoType.UNGROUP && thisDesignEditorState.relatedShapeIDList != null && thisDesignEditorState.relatedShapeIDList.Count > 0)
                    {
                        idToLookFor = thisDesignEditorState.relatedShapeIDList[0];
                    }

                    // The same replay-to-user id mapping as above, here for the highlight target.
                    ShapeLink tempLink = shapeLinks.Where(obj => obj.replayShapeId == idToLookFor).FirstOrDefault();

                    if (tempLink != null)
                    {
                        // The lookup may find no view shape, in which case the highlight is
                        // cleared rather than left from the last step.
                        ViewShape tempShape = ShapeManager.Instance.GetViewShapeByID(tempLink.userShapeId);
                        stepHighlightedShape = tempShape != null ? tempShape.gameObject : null;

                        // An ungroup highlights the chosen shape and also every canvas shape that
                        // shares its non-empty groupUID, so the user sees the whole group that is
                        // about to split.
                        if (thisDesignEditorState.actionType == UndoRedoType.UNGROUP && stepHighlightedShape != null)
                        {
                            ViewShape tempViewShape = stepHighlightedShape.GetComponent<ViewShape>();
                            // Outline-only highlight of the chosen shape. The last argument is
                            // true here and false for the group members below; that is the only
                            // argument that differs between the two calls.
                            tempViewShape.HighlightShape(outlineOnlyMat, true, 0, false, true, true);
                            // With no groupUID, only the chosen shape is outlined.
                            if (!string.IsNullOrEmpty(tempViewShape.dataModelShape.modelBase.groupUID))
                            {
                                // The loop also reaches the chosen shape itself, since it shares
                                // the groupUID, and calls HighlightShape on it again with the last
                                // argument false.
                                foreach (GameObject shape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
                                {
                                    ViewShape viewShape = shape.GetComponent<ViewShape>();
                                    if (viewShape.dataModelShape.modelBase.groupUID == tempViewShape.dataModelShape.modelBase.groupUID)
                                    {
                                        viewShape.HighlightShape(outlineOnlyMat, true, 0, false, true, false);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No link for the target id: no highlight for this step.
                        stepHighlightedShape = null;
                    }
                }
                else
                {
                    // No recorded shape was resolved, for example when the group path returns
                    // none, so nothing is highlighted.
                    stepHighlightedShape = null;
                }

                // Recorded only inside the non-empty branch; an empty-list state leaves
                // undoRedoType at its default.
                thisReplayInfo.undoRedoType = thisDesignEditorState.actionType;

                switch (thisDesignEditorState.actionType)
                {
                    // Move prompt, with three forms: a typed value on one axis, a drag of a
                    // coloured handle, or a plain "move it/them" line.
                    case UndoRedoType.MOVE:

                        // The value-entry form is used when this state is NUMERICAL or when
                        // CurrentReplayerState's precision is one of the three position axes.
                        if (thisDesignEditorState.precisionType == PrecisionType.NUMERICAL || CurrentReplayerState.precisionType == PrecisionType.POSITION_X || CurrentReplayerState.precisionType == PrecisionType.POSITION_Y || CurrentReplayerState.precisionType == PrecisionType.POSITION_Z)
                        {
                            if (thisDesignEditorState.precisionType == PrecisionType.NUMERICAL)
                            {
                                // For NUMERICAL input, SetAxisFromDelta chooses _axis from the
                                // position delta d.
                                SetAxisFromDelta(d);
                            }
                            else
                            {
                                // POSITION_X maps to Vector3.right and POSITION_Y to Vector3.up;
                                // any other value, POSITION_Z included, falls through to
                                // Vector3.forward.
                                _axis = thisDesignEditorState.precisionType == PrecisionType.POSITION_X ? Vector3.right : thisDesignEditorState.precisionType == PrecisionType.POSITION_Y ? Vector3.up : Vector3.forward;
                            }
                            // <arg> becomes the target position along _axis, taken from s_abs, and
                            // <arg2> becomes the coloured axis label.
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptPrecisionInput").Replace("<arg>", GetPositionInAxis(s_abs, _axis)).Replace("<arg2>", GetAxisStringWithColour(_axis));
                            // The Arabic variant repeats the same substitution on the text fetched
                            // with the false flag, and stores it in arabicUnfixedText.
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptPrecisionInput", false).Replace("<arg>", GetPositionInAxis(s_abs, _axis)).Replace("<arg2>", GetAxisStringWithColour(_axis));
                            }
                        }
                        else if (thisDesignEditorState.precisionType == PrecisionType.HANDLE)
                        {
                            // The handle form picks the axis from d and then the drag direction,
                            // both called with false flags, before naming the handle colour in the
                            // prompt.
                            SetAxisFromDelta(d, null, false, false);
                            SetDirectionFromDelta(d, false);
                            // The action word is lower-cased to fit inside the sentence. The
                            // Arabic line below leaves it as it is.
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptPrecisionHandle").Replace("<arg>", GetAxisColourNameString(_axis)).Replace("<arg2>", LanguageManager.Instance.GetTextValue("PromptMove").ToLower());
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptPrecisionHandle", false).Replace("<arg>", GetAxisColourNameString(_axis, false)).Replace("<arg2>", LanguageManager.Instance.GetTextValue("PromptMove", false));
                            }
                        }
                        else
                        {
                            // For Arabic, text puts the pronoun before the verb while
                            // arabicUnfixedText keeps the verb first. DUPLICATE, FLIP, DELETE,
                            // SNAP and the plain ROTATE prompt follow the same pair of orders.
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                // The pronoun follows the count: 3 shape states give
                                // PromptSuffixThem, 1 gives PromptSuffixIt.
                                thisReplayInfo.text = (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt")) + " " + LanguageManager.Instance.GetTextValue("PromptMove");
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptMove", false) + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem", false) : LanguageManager.Instance.GetTextValue("PromptSuffixIt", false));
                            }
                            else
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptMove") + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt"));
                            }
                        }
                        // Icon shown next to the prompt for this action.
                        thisReplayInfo.iconName = "MAK_Shaper_Move";
                        break;

                    case UndoRedoType.RESIZE:
                        // Stored before the precision check so that both SetAxisFromDelta calls
                        // below receive the resize mode of this step.
                        _uniformScale = thisDesignEditorState.resizeMode;
                        // The same value-entry condition as in MOVE.
                        if (thisDesignEditorState.precisionType == PrecisionType.NUMERICAL || CurrentReplayerState.precisionType == PrecisionType.POSITION_X || CurrentReplayerState.precisionType == PrecisionType.POSITION_Y || CurrentReplayerState.precisionType == PrecisionType.POSITION_Z)
                        {
                            if (thisDesignEditorState.precisionType == PrecisionType.NUMERICAL)
                            {
                                // For NUMERICAL input the axis comes from r and s, with the
                                // uniform-scale flag passed through.
                                SetAxisFromDelta(r, s, _uniformScale);
                            }
                            else
                            {
                                _axis = thisDesignEditorState.precisionType == PrecisionType.POSITION_X ? Vector3.right : thisDesignEditorState.precisionType == PrecisionType.POSITION_Y ? Vector3.up : Vector3.forward;
                            }
                            // <arg> is the target scale along _axis, read from s.
                            var thing1 = GetScaleInAxis(_axis, s);
                            var thing2 = GetAxisStringWithColour(_axis);
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptPrecisionInput").Replace("<arg>", thing1).Replace("<arg2>", thing2);
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptPrecisionInput", false).Replace("<arg>", thing1).Replace("<arg2>", thing2);
                            }
                        }
                        else
                        {
                            // The drag form picks the axis first, because _direction below is
                            // masked by it.
                            SetAxisFromDelta(r, s, _uniformScale, false);
                            // Only the components of d on the chosen axes are kept. With _axis
                            // (0,1,0) and d (0.2,-0.5,0.1), _direction becomes (0,-0.5,0).
                            _direction = new Vector3(Mathf.Abs(_axis.x) > 0 ? d.x : 0, Mathf.Abs(_axis.y) > 0 ? d.y : 0, Mathf.Abs(_axis.z) > 0 ? d.z : 0);
                            // HANDLE names the handle colour; any other precision gets the plain
                            // resize prompt.
                            if (thisDesignEditorState.precisionType == PrecisionType.HANDLE)
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptPrecisionHandle").Replace("<arg>", GetAxisColourNameString(_axis)).Replace("<arg2>", LanguageManager.Instance.GetTextValue("PromptResize").ToLower());
                                if (ArabicFixer.IsCurrentLanguageArabic)
                                {
                                    thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptPrecisionHandle", false).Replace("<arg>", GetAxisColourNameString(_axis, false)).Replace("<arg2>", LanguageManager.Instance.GetTextValue("PromptResize", false));
                                }
                            }
                            else
                            {
                                // The Arabic plain resize prompt carries no pronoun, while the
                                // non-Arabic one appends it/them by shape count.
                                if (ArabicFixer.IsCurrentLanguageArabic)
                                {
                                    thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptResize");
                                    thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptResize", false);
                                }
                                else
                                {
                                    thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptResize") + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt"));
                                }
                            }

                        }
                        // Icon for resize steps.
                        thisReplayInfo.iconName = "MAK_Shape Controls_Scale";
                        break;

                    // Rotation needs both the recorded and the live shape for its detailed forms.
                    // Without either one, the plain prompt at the end is used.
                    case UndoRedoType.ROTATE:

                        // Unlike MOVE and RESIZE, every precision test here reads this state's own
                        // precisionType.
                        if (currentShape != null && LastShape != null && (thisDesignEditorState.precisionType == PrecisionType.NUMERICAL || thisDesignEditorState.precisionType == PrecisionType.POSITION_X || thisDesignEditorState.precisionType == PrecisionType.POSITION_Y || thisDesignEditorState.precisionType == PrecisionType.POSITION_Z))
                        {
                            if (thisDesignEditorState.precisionType == PrecisionType.NUMERICAL)
                            {
                                // Both rotations are read at ShapeManager's current time, so
                                // keyframed shapes are compared at the same moment.
                                Quaternion oldRotation = LastShape.GetCombinedRotation(ShapeManager.Instance.CurrentTime);
                                var oldEuler = oldRotation.eulerAngles;
                                var newRotation = currentShape.GetCombinedRotation(ShapeManager.Instance.CurrentTime);
                                // Old minus new Euler angles per axis. An old of (0,90,0) and a
                                // new of (0,30,0) give (0,60,0), from which SetAxisFromDelta picks
                                // the axis.
                                Vector3 sliderRot = oldEuler - newRotation.eulerAngles;
                                SetAxisFromDelta(sliderRot);
                            }
                            else
                            {
                                _axis = thisDesignEditorState.precisionType == PrecisionType.POSITION_X ? Vector3.right : thisDesignEditorState.precisionType == PrecisionType.POSITION_Y ? Vector3.up : Vector3.forward;
                            }
                            // <arg> is the angle along _axis from GetRotationInAxis, which
                            // compares the live and recorded shapes.
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptPrecisionInput").Replace("<arg>", GetRotationInAxis(currentShape, LastShape, _axis)).Replace("<arg2>", GetAxisStringWithColour(_axis));
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptPrecisionInput", false).Replace("<arg>", GetRotationInAxis(currentShape, LastShape, _axis)).Replace("<arg2>", GetAxisStringWithColour(_axis));
                            }
                        }
                        else if (currentShape != null && LastShape != null && thisDesignEditorState.precisionType == PrecisionType.HANDLE)
                        {
                            // r2Q * r1Qi is the world-space turn that takes the recorded
                            // orientation to the live one.
                            var r2Q = currentShape.GetCombinedRotation(ShapeManager.Instance.CurrentTime);
                            var r1Qi = Quaternion.Inverse(LastShape.GetCombinedRotation(ShapeManager.Instance.CurrentTime));
                            var relativeQ = r2Q * r1Qi;
                            // Only the axis of that turn is used to choose the handle.
                            relativeQ.ToAngleAxis(out float angle, out Vector3 axis);
                            // The turn axis is brought into the recorded shape's local frame. With
                            // the recorded rotation at identity and the live one at 90 degrees
                            // about Y, sliderR is (0,1,0).
                            Vector3 sliderR = r1Qi * axis;
                            // The false flags match the handle form used for MOVE.
                            SetAxisFromDelta(sliderR, null, false, false);
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptPrecisionHandle").Replace("<arg>", GetAxisColourNameString(_axis)).Replace("<arg2>", LanguageManager.Instance.GetTextValue("PromptRotate").ToLower());
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptPrecisionHandle", false).Replace("<arg>", GetAxisColourNameString(_axis, false)).Replace("<arg2>", LanguageManager.Instance.GetTextValue("PromptRotate", false));
                            }
                        }
                        else
                        {
                            // Plain rotate prompt, built from the pieces below. Both the display
                            // and the unfixed strings are fetched whatever the language, and only
                            // Arabic uses the second pair.
                            string rotateString = LanguageManager.Instance.GetTextValue("PromptRotate");
                            string rotateStringArabic = LanguageManager.Instance.GetTextValue("PromptRotate", false);
                            string shapeOrShapesString = thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt");
                            string shapeOrShapesStringArabic = thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem", false) : LanguageManager.Instance.GetTextValue("PromptSuffixIt", false);

                            // The same Arabic word-order split as MOVE.
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.text = shapeOrShapesString + " " + rotateString;
                                thisReplayInfo.arabicUnfixedText = rotateStringArabic + " " + shapeOrShapesStringArabic;
                            }
                            else
                            {
                                thisReplayInfo.text = rotateString + " " + shapeOrShapesString;
                            }
                        }
                        // Icon for rotate steps.
                        thisReplayInfo.iconName = "MAK_Shape Controls_Rotate";

                        break;

                    case UndoRedoType.ADD:

                        // A new shape starts with no colour picked, so colourChosen is reset for
                        // this step.
                        colourChosen = false;
                        // The mesh comes from the live canvas shape linked to the first state, not
                        // from the recorded buffer.
                        DataModelMesh tempCurrentDataMesh = thisDesignEditorState.shapeStatesList.Count > 0 ? thisDesignEditorState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelMesh : null;

                        // With no mesh, the text is left unset while the icon is still cleared.
                        if (tempCurrentDataMesh != null)
                        {
                            // Text meshes get their own prompt; other meshes name the shape.
                            if (tempCurrentDataMesh.isText)
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptAddText");
                                if (ArabicFixer.IsCurrentLanguageArabic)
                                {
                                    thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptAddText", false);
                                }
                            }
                            else
                            {
                                // The shape's localised name fills <arg>. On this path
                                // arabicUnfixedText is set whatever the current language.
                                var shapeName = tempCurrentDataMesh.GetLocalisedName();
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptAddShape", false).Replace("<arg>", shapeName);
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptAddShape").Replace("<arg>", shapeName);
                            }

                        }
                        // Add steps show no icon.
                        thisReplayInfo.iconName = "";
                        break;

                    // Drawing has one fixed prompt and no icon.
                    case UndoRedoType.DRAW:
                        thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptDrawShape");
                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptDrawShape", false);
                        }
                        thisReplayInfo.iconName = "";
                        break;

                    // Copy prompt, with it/them chosen by shape count.
                    case UndoRedoType.DUPLICATE:

                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.text = (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt")) + " " + LanguageManager.Instance.GetTextValue("PromptCopy");
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptCopy", false) + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem", false) : LanguageManager.Instance.GetTextValue("PromptSuffixIt", false));
                        }
                        else
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptCopy") + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt"));
                        }
                        // Icon for duplicate steps.
                        thisReplayInfo.iconName = "MAK_Shape Controls_Copy";
                        break;

                    // Flip prompt; the icon uses the mirror graphic.
                    case UndoRedoType.FLIP:

                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.text = (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt")) + " " + LanguageManager.Instance.GetTextValue("PromptFlip");
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptFlip", false) + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem", false) : LanguageManager.Instance.GetTextValue("PromptSuffixIt", false));
                        }
                        else
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptFlip") + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt"));
                        }
                        thisReplayInfo.iconName = "MAK_Shape Controls_Mirror";
                        break;

                    // Colour and matcap are read from the first keyframe of the live shape linked
                    // to the first state. Red and matcap 0 are only fallbacks for an empty list.
                    case UndoRedoType.COLOUR:
                        thisReplayInfo.colour = thisDesignEditorState.shapeStatesList.Count > 0 ? DataModelShape.SerializableColorToColor32(thisDesignEditorState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelShape.modelBase.keyframes[0].colorPrimary) : (Color32)Color.red;
                        thisReplayInfo.matcap = thisDesignEditorState.shapeStatesList.Count > 0 ? thisDesignEditorState.shapeStatesList[0].GetRelatedViewShapeFromCanvas().dataModelShape.modelBase.keyframes[0].matcap : 0;

                        // A matcap above 0 marks a custom material, unless the current replayer
                        // state is an add step.
                        stateUsesMatcap = thisReplayInfo.matcap > 0 && CurrentReplayerState.actionType != UndoRedoType.ADD;

                        // Matcap steps get a custom-colour prompt; plain colours get the ordinary
                        // choose prompt.
                        if (stateUsesMatcap)
                        {
                            // While the colour picker is closed the user is told to open the
                            // custom colour option; once it is open, the prompt asks them to
                            // choose.
                            if (stateUsesMatcap && !MEColourPicker.IsColourPickerActive)
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptCustomColour");
                                if (ArabicFixer.IsCurrentLanguageArabic)
                                {
                                    thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptCustomColour", false);
                                }
                            }
                            else
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptChooseCustomColour");
                                if (ArabicFixer.IsCurrentLanguageArabic)
                                {
                                    thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptChooseCustomColour", false);
                                }
                            }
                        }
                        else
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptChooseColour");
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptChooseColour", false);
                            }
                        }

                        // Colour steps show no icon.
                        thisReplayInfo.iconName = "";
                        break;

                    // Text changes are worked out after the switch, where the font and text
                    // comparisons decide the prompt.
                    case UndoRedoType.TEXTCHANGE:
                        break;

                    // Delete prompt, followed by collecting the user's canvas objects for this
                    // step.
                    case UndoRedoType.DELETE:

                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.text = (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt")) + " " + LanguageManager.Instance.GetTextValue("PromptDelete");
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptDelete", false) + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem", false) : LanguageManager.Instance.GetTextValue("PromptSuffixIt", false));
                        }
                        else
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptDelete") + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt"));
                        }

                        thisReplayInfo.iconName = "MAK_Shape Controls_Delete";
                        // Cleared first so only this step's targets remain. States without a link
                        // or a canvas object are skipped, so the list can be shorter than
                        // shapeStatesList.
                        shapesToDelete.Clear();
                        // Here the state's shapeID is read directly, without decoding the buffer.
                        foreach (UndoRedoState shapeState in thisDesignEditorState.shapeStatesList)
                        {
                            ShapeLink foundShapeLink =
                                shapeLinks.Where(p => p.replayShapeId == shapeState.shapeID).FirstOrDefault();

                            if (foundShapeLink != null)
                            {
                                int thisShapeId = foundShapeLink.userShapeId;
                                //find a corresponding gui and scene object from the id mapping list
                                GameObject thisReplayerTargetShape = ShapeManager.Instance.shapeCanvas.GetExistingShapeFromCanvasById(thisShapeId);

                                if (thisReplayerTargetShape)
                                {
                                    shapesToDelete.Add(thisReplayerTargetShape);
                                }
                            }
                        }
                        break;

                    // Group step: the highlight moves to the group king, and the prompt says group
                    // or ungroup according to CheckGroupStatus.
                    case UndoRedoType.GROUP:

                        // These ids are matched against the replay canvas, not the user's canvas.
                        var groupids = thisDesignEditorState.shapeStatesList.Select(obj => obj.shapeID).ToList();
                        // The replay canvas's shape dictionary is filtered to the ids of this
                        // step, and the filtered pairs are copied into a list before the loop.
                        foreach (var pair in ReplayerShapeCanvas.ShapesDict.Where(pair => groupids.Contains(pair.Key)).ToList())
                        {
                            ViewShape vs = pair.Value.GetComponent<ViewShape>();

                            // Only the group king moves the highlight. If several kings match, the
                            // last one wins; if none has a link, the earlier highlight stays.
                            if (vs.dataModelShape.modelBase.isGroupKing)
                            {
                                ShapeLink foundShapeLink =
                                    shapeLinks.Where(p => p.replayShapeId == vs.dataModelShape.modelBase.shapeID).FirstOrDefault();

                                if (foundShapeLink != null)
                                {
                                    ViewShape tempShape = ShapeManager.Instance.GetViewShapeByID(foundShapeLink.userShapeId);
                                    // A link whose user shape is gone clears the highlight.
                                    stepHighlightedShape = tempShape != null ? tempShape.gameObject : null;
                                }
                            }
                        }

                        bool actionIsGroup = false;
                        ViewShape tempKingShape = null;

                        // CheckGroupStatus decides the wording: true gives the group prompt, false
                        // the ungroup prompt. The king shape it returns is not used here.
                        CheckGroupStatus(out actionIsGroup, out tempKingShape);

                        if (actionIsGroup)
                        {
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptGroup");
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptGroup", false);
                            }
                            else
                            {
                                // The non-Arabic form always appends PromptSuffixThem, since a
                                // group involves several shapes.
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptGroup") + " " + LanguageManager.Instance.GetTextValue("PromptSuffixThem");
                            }
                        }
                        else
                        {
                            if (ArabicFixer.IsCurrentLanguageArabic)
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptUngroup");
                                thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptUngroup", false);
                            }
                            else
                            {
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptUngroup") + " " + LanguageManager.Instance.GetTextValue("PromptSuffixThem");
                            }
                        }
                        // Group and ungroup share this icon.
                        thisReplayInfo.iconName = "MAK_Shape Control__Link";
                        break;

                    // Snap prompt, with the pronoun chosen by shape count.
                    case UndoRedoType.SNAP:

                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.text = (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt")) + " " + LanguageManager.Instance.GetTextValue("PromptSnap");
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptSnap", false) + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem", false) : LanguageManager.Instance.GetTextValue("PromptSuffixIt", false));
                        }
                        else
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptSnap") + " " + (thisDesignEditorState.shapeStatesList.Count > 1 ? LanguageManager.Instance.GetTextValue("PromptSuffixThem") : LanguageManager.Instance.GetTextValue("PromptSuffixIt"));
                        }

                        // Icon for snap steps.
                        thisReplayInfo.iconName = "MAK_Shape Controls_Magnet";
                        break;

                    // Ungroup prompt. Its highlight was chosen earlier from relatedShapeIDList.
                    case UndoRedoType.UNGROUP:

                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptUngroup");
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptUngroup", false);
                        }
                        else
                        {
                            thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptUngroup") + " " + LanguageManager.Instance.GetTextValue("PromptSuffixThem");
                        }

                        // Same icon as GROUP.
                        thisReplayInfo.iconName = "MAK_Shape Control__Link";
                        break;

                    case UndoRedoType.BOOLEAN:
                        // Subtraction is the default when no decoded shape reports a CSG type.
                        _booleanType = ModifierType.SUBTRACTION;
                        foreach (UndoRedoState shapeState in thisDesignEditorState.shapeStatesList)
                        {
                            // Each state is decoded in turn. Undecodable ones are skipped, and the
                            // first type other than NONE is used.
                            DataModelShape tempLastDataModelShape = shapeState.ExtractBufferToDataModelShape();

                            if (tempLastDataModelShape != null)
                            {
                                ModifierType tempBooleanType = tempLastDataModelShape.GetCSGType();
                                if (tempBooleanType != ModifierType.NONE)
                                {
                                    _booleanType = tempBooleanType;
                                    // This break leaves the foreach, not the switch.
                                    break;
                                }
                            }
                        }

                        // Subtraction and intersection get localised prompts; any other type falls
                        // back to the enum's name.
                        thisReplayInfo.text = _booleanType == ModifierType.SUBTRACTION ? LanguageManager.Instance.GetTextValue("PromptBooleanSubtract") : _booleanType == ModifierType.INTERSECTION ? LanguageManager.Instance.GetTextValue("PromptBooleanIntersect") : _booleanType.ToString();
                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.arabicUnfixedText = _booleanType == ModifierType.SUBTRACTION ? LanguageManager.Instance.GetTextValue("PromptBooleanSubtract", false) : _booleanType == ModifierType.INTERSECTION ? LanguageManager.Instance.GetTextValue("PromptBooleanIntersect", false) : _booleanType.ToString();
                        }
                        // Every type other than subtraction gets the intersect icon.
                        thisReplayInfo.iconName = _booleanType == ModifierType.SUBTRACTION ? "MAK_Shape Controls_Subtract" : "MAK_Shape Controls_Intersect";
                        break;

                    // Other action types leave text and icon at their defaults.
                    default:
                        break;
                }

                // A text change needs both the recorded and the live shape; without them neither
                // branch below matches, and the step is marked to be skipped.
                if (thisDesignEditorState.actionType == UndoRedoType.TEXTCHANGE)
                {
                    bool tempExtraBreakCondition = false;

                    // A font difference is checked before a text difference, so a step that
                    // changes both gets the font prompt.
                    if (currentShape != null && LastShape != null && currentShape.modelBase.fontName != LastShape.modelBase.fontName)
                    {
                        // Every text shape on the user's canvas whose text matches the live text,
                        // ignoring case, but whose font differs from the live font sets the font
                        // prompt. With the live text "Hello" in font A and a canvas shape "hello"
                        // in font B, the prompt names font A.
                        foreach (var pair in ShapeManager.Instance.shapeCanvas.ShapesDict)
                        {
                            ViewShape vs = pair.Value.GetComponent<ViewShape>();
                            string compare1 = vs.dataModelShape.modelBase.text.ToLower();
                            string compare2 = currentShape.modelBase.text.ToLower();

                            bool newFontEqualsOldFont = (vs.dataModelShape.modelBase.fontName == currentShape.modelBase.fontName);

                            if (vs.dataModelShape.modelBase.isText && compare1 == compare2 && !newFontEqualsOldFont)
                            {
                                // <arg> is the live shape's font name.
                                thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptFont").Replace("<arg>", currentShape.modelBase.fontName);
                                if (ArabicFixer.IsCurrentLanguageArabic)
                                {
                                    thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptFont", false).Replace("<arg>", currentShape.modelBase.fontName);
                                }

                                // fontChange tells the rest of the manager that this step is about
                                // the font, not the wording.
                                fontChange = true;
                                tempExtraBreakCondition = true;
                            }
                        }
                    }
                    else if (currentShape != null && LastShape != null && currentShape.modelBase.text.ToLower() != LastShape.modelBase.text.ToLower())
                    {
                        var oldText = LastShape.modelBase.text;

                        // The prompt quotes the recorded text, LastShape's, not the live one.
                        thisReplayInfo.text = LanguageManager.Instance.GetTextValue("PromptText").Replace("<arg>", oldText);
                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            thisReplayInfo.arabicUnfixedText = LanguageManager.Instance.GetTextValue("PromptText", false).Replace("<arg>", oldText);
                        }
                        fontChange = false;
                        tempExtraBreakCondition = true;
                    }
                    // With no font or text prompt, the step is marked to skip. This only ever sets
                    // the flag to true and never clears it.
                    if (!tempExtraBreakCondition)
                    {
                        autoSkipThisStep = true;
                    }
                }
            }
            // For an empty shape list, the info returned here is still the empty object from the
            // start.
            return thisReplayInfo;
        }
    }
}
