/*
 * Scores how closely the user's canvas matches each recorded replay step and totals those scores.
 * GetScoreBasedOnAction chooses a rule for the step's action type. Group, copy, delete, boolean
 * and colour steps are judged as a whole, and any other type averages
 * GetScoreBasedOnActionForSingleShape over every replay shape that has a linked user shape.
 * CalculateCurrentScore returns the colour-aware score and records the colour-ignoring score in
 * replayerMatchScoreDict, which InitReplayerScores must create or clear first. CalculateTotalScore
 * and GetNumScoreValues then sum and count those records, skipping the first
 * ReplayManager._startIdx entries. The per-shape helpers map distances, angles and colour
 * differences onto a 0–100 scale.
 */
using System.Collections.Generic;
using TextFx;
using System.Linq;
using DataModel;
using TMPro;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Holds one recorded step: the action index and the score for that step with colour ignored.
    /// </summary>
    public class ReplayerActionScore
    {
        public int actionID;
        public float actionScore;
    }

    public class ReplayerScoreManager : MonoBehaviour
    {
        /// <summary>
        /// Keyed by action index and filled by CalculateCurrentScore; it stays null until
        /// InitReplayerScores runs.
        /// </summary>
        public Dictionary<int, ReplayerActionScore> replayerMatchScoreDict;

        public void InitReplayerScores()
        {
            if (replayerMatchScoreDict == null)
            {
                replayerMatchScoreDict = new Dictionary<int, ReplayerActionScore>();
            }
            // Clearing on every init means scores from an earlier replay never leak into the new
            // total.
            replayerMatchScoreDict.Clear();
        }

        public float CalculateCurrentScore(int actionIndex, DesignEditorState actionState, bool scoring = false)
        {
            float ignoreColourScore = 0;
            // The colour-ignoring score arrives through the out parameter, while the returned
            // score still includes colour.
            float score = GetScoreBasedOnAction(actionState.actionType, out ignoreColourScore, scoring);
            ReplayerActionScore currActionScore = new ReplayerActionScore()
            {
                actionID = actionIndex, actionScore = ignoreColourScore
            };

            // CheckObject steps are scored but never recorded, so they do not count toward the
            // total. Dictionary.Add throws if the same actionIndex is recorded twice, and it fails
            // if InitReplayerScores has not created the dictionary.
            if (actionState.actionType != UndoRedoType.CheckObject)
            {
                replayerMatchScoreDict.Add(actionIndex, currActionScore);
            }

            return score;
        }

        /// <summary>
        /// Uses the straight-line distance between the two RGB triples, weighted by 0.3. For
        /// example, a red difference of 100 with green and blue equal gives a distance of 100 and a
        /// score of 70, and the score never drops below 0.
        /// </summary>
        public float GetColorSimilarityScore(SerializableColor colorA, SerializableColor colorB)
        {
            float dr = colorA.r - colorB.r;
            float dg = colorA.g - colorB.g;
            float db = colorA.b - colorB.b;

            float globalDistance = Mathf.Sqrt(dr * dr + dg * dg + db * db);

            return 100f - Mathf.Clamp(0.3f * globalDistance, 0, 100);
        }

        public float GetScoreBasedOnAction(UndoRedoType actionType, out float scoreIgnoringColour, bool scoring = false)
        {
            // Both scores start at 100, so Group or Ungroup steps with scoring true, and Delete
            // steps where nothing remains, keep the full score.
            float score = 100;
            scoreIgnoringColour = 100;
            int numMatches = 0;

            switch (actionType)
            {
                case UndoRedoType.Group:
                case UndoRedoType.Ungroup:
                    if (!scoring)
                    {
                        // Inside special mode, or before the user has acted on this step, a group
                        // step scores 0.
                        if (SpecialModeUIController.Instance != null && SpecialModeUIController.Instance.IsSpecialModeActive ||
                            !ReplayManager.Instance.HasActedThisStep)
                        {
                            score = scoreIgnoringColour = 0;
                        }
                        else
                        {
                            int numMistakes = 0;
                            Dictionary<string, string> actionGroupDictionary = new Dictionary<string, string>();
                            Dictionary<string, int> numShapesInGroup = new Dictionary<string, int>();

                            if (ReplayManager.Instance.CurrentReplayerState != null)
                            {
                                foreach (UndoRedoState shapeState in ReplayManager.Instance.CurrentReplayerState.shapeStatesList)
                                {
                                    GameObject shape = shapeState.GetRelatedShapeGameObjectFromCanvas();

                                    if (shape != null)
                                    {
                                        ViewShape shapeViewShape = shape.GetComponent<ViewShape>();
                                        DataModelShapeBase baseShape = shapeViewShape.dataModelShape.modelBase;
                                        ViewShape matchedShapeViewShape = ReplayManager.Instance.GetUsersShapeLink(baseShape.shapeID);

                                        if (matchedShapeViewShape)
                                        {
                                            float matchScore = 0;
                                            GetScoreBasedOnActionForSingleShape(UndoRedoType.AddObject, shapeViewShape, matchedShapeViewShape, out matchScore);

                                            // Only replay shapes whose placement match (scored as
                                            // AddObject) beats autoStepThreshold count toward
                                            // group mistakes; poorly matched shapes are ignored
                                            // here.
                                            if (matchScore > ReplayManager.Instance.autoStepThreshold)
                                            {
                                                // A pair counts when either side is grouped, and a
                                                // user shape with no group where one is expected is
                                                // a mistake.
                                                if (baseShape.groupUID != "" || matchedShapeViewShape.dataModelShape.modelBase.groupUID != "")
                                                {
                                                    if (matchedShapeViewShape.dataModelShape.modelBase.groupUID == "")
                                                    {
                                                        numMistakes++;
                                                    }

                                                    // Maps each replay group to the first non-empty user
                                                    // group its shapes fall into, and counts how many
                                                    // matched shapes belong to that replay group.
                                                    if (!actionGroupDictionary.ContainsKey(baseShape.groupUID))
                                                    {
                                                        actionGroupDictionary.Add(baseShape.groupUID, matchedShapeViewShape.dataModelShape.modelBase.groupUID);
                                                        numShapesInGroup.Add(baseShape.groupUID, 1);
                                                    }
                                                    else
                                                    {
                                                        numShapesInGroup[baseShape.groupUID]++;

                                                        if (actionGroupDictionary[baseShape.groupUID] == "" && matchedShapeViewShape.dataModelShape.modelBase.groupUID != "")
                                                        {
                                                            actionGroupDictionary[baseShape.groupUID] = matchedShapeViewShape.dataModelShape.modelBase.groupUID;
                                                        }

                                                        // A later shape of the same replay group that sits
                                                        // in a different user group than the mapped one is a
                                                        // mistake.
                                                        if (actionGroupDictionary[baseShape.groupUID] != matchedShapeViewShape.dataModelShape.modelBase.groupUID)
                                                        {
                                                            numMistakes++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Adds the gap between the size of the mapped user group on the main
                            // canvas and the size of the replay group. For example, a replay group
                            // of 3 shapes mapped to a user group of 5 adds 2 mistakes.
                            foreach (KeyValuePair<string, string> groupKeyPair in actionGroupDictionary)
                            {
                                int numShapesFromAction = numShapesInGroup[groupKeyPair.Key];
                                int numShapesInMainCanvas = 0;

                                foreach (GameObject canvasShape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
                                {
                                    if (canvasShape.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID == groupKeyPair.Value)
                                    {
                                        numShapesInMainCanvas++;
                                    }
                                }

                                if (numShapesInMainCanvas != numShapesFromAction)
                                {
                                    numMistakes += Mathf.Abs(numShapesInMainCanvas - numShapesFromAction);
                                }
                            }  
                            // This is integer arithmetic. For example, 1 mistake across 3 replay
                            // shapes gives 100 - 100/3 = 100 - 33 = 67.
                            score = 100 - (100 * numMistakes / ReplayManager.Instance.CurrentReplayerState.shapeStatesList.Count);
                            scoreIgnoringColour = score;
                        }
                    }
                    break;
                case UndoRedoType.MultipleCopy:
                    // A copy step starts at 0 and gains 100 for each copied shape that passes the
                    // position checks; the total is then averaged.
                    score = 0;
                    scoreIgnoringColour = 0;

                    if (ReplayManager.Instance.CurrentReplayerState == null)
                    {
                        return score;
                    }
      
                    if (ShapeManager.Instance.shapeCanvas.undoStates.Count == 0)
                    {
                        return score;
                    }
               
                    // Find the last Copy
                    DesignEditorState lastCopyState = null;
                    int stateIndex;
                    // Walks the undo history backwards to the most recent MultipleCopy state; if
                    // none exists the loop ends with stateIndex at -1.
                    for (stateIndex = ShapeManager.Instance.shapeCanvas.undoStates.Count - 1; stateIndex >= 0; stateIndex--)
                    {
                        lastCopyState = ShapeManager.Instance.shapeCanvas.undoStates[stateIndex];

                        if (lastCopyState != null && lastCopyState.actionType == UndoRedoType.MultipleCopy)
                        {
                            break;
                        }
                    }
                    if (stateIndex < 0)
                    {
                        Debug.LogError("GetScoreBasedOnAction - Error: unable to find the last copy undo state...");
                        return 0;
                    }

                    // A different number of shapes in the replay copy and the user's last copy
                    // scores 0 at once.
                    if (ReplayManager.Instance.CurrentReplayerState.relatedShapeIDList.Count != lastCopyState.relatedShapeIDList.Count)
                    {
                        return 0;
                    }

                    // Make sure I copied the same shapes
                    
                    // I copied the same shapes - check the Positions
                    foreach (UndoRedoState shapeState in ReplayManager.Instance.CurrentReplayerState.shapeStatesList)
                    {
                        if (shapeState.GetRelatedShapeGameObjectFromCanvas() != null)
                        {
                            // Every replay shape found on the canvas counts in the divisor,
                            // including those later skipped, so a skipped shape lowers the
                            // average.
                            numMatches++;

                            DataModelShape shapeData = shapeState.ExtractBufferToDataModelShape();
                            int shapeId = shapeData.modelBase.shapeID;
                            Vector3 replayShapeCopyPos = shapeData.GetPosition(0);
                            float replayShapeCopyRotX = shapeData.modelBase.keyframes[0].snapRotationX;
                            float replayShapeCopyRotY = shapeData.modelBase.keyframes[0].snapRotationY;
                            float replayShapeCopyRotZ = shapeData.modelBase.keyframes[0].snapRotationZ;

                            ViewShape mainViewShape = ReplayManager.Instance.GetUsersShapeLink(shapeId);

                            if (mainViewShape == null)
                            {
                                continue;
                            }

                            DataModelShape mainShape = mainViewShape.dataModelShape;
                            // Position is only compared for shapes created from other shapes or
                            // shapes with the same mesh; any other shape adds nothing.
                            if ((shapeData.modelBase.createdByShapes != null && shapeData.modelBase.createdByShapes.Count > 0) ||
                                    mainShape.modelBase.meshUID == shapeData.modelBase.meshUID)
                            {
                                Vector3 mainCanvasShapePos = mainShape.GetPosition(0);
                                // A zero replay coordinate is replaced by 1 so the ratio below
                                // never divides by zero. The coordinate fails only when the gap is
                                // over ten times the replay coordinate and also over 1. For
                                // example, replay x 2 and user x 30 give a gap of 28 and a ratio
                                // of 14, which fails, while user x 5 gives a ratio of 1.5, which
                                // passes.
                                float xDiv =replayShapeCopyPos.x == 0 ? 1 : replayShapeCopyPos.x;
                                float xFlatDis = Mathf.Abs(mainCanvasShapePos.x - xDiv);
                                if (xFlatDis / Mathf.Abs(xDiv) > 10 && xFlatDis > 1 )
                                    continue;
                            
                                float yDiv = replayShapeCopyPos.y == 0 ? 1 : replayShapeCopyPos.y;
                                float yFlatDis = Mathf.Abs(mainCanvasShapePos.y - yDiv);
                                if (yFlatDis / Mathf.Abs(yDiv) > 10 && yFlatDis > 1 )
                                    continue;
                                
                                float zDiv = replayShapeCopyPos.z == 0 ? 1 : replayShapeCopyPos.z;
                                float zFlatDis = Mathf.Abs(mainCanvasShapePos.z - zDiv);
                                if (zFlatDis / Mathf.Abs(zDiv) > 10 && zFlatDis > 1 )
                                    continue;

                                score += 100;
                            }
                        }                       
                    }

                    // The average is taken only when shapes were found; with none the score stays
                    // 0.
                    if (numMatches > 0)
                    {
                        score /= numMatches;  
                    }

                    scoreIgnoringColour = score;
                    break;
                case UndoRedoType.BooleanGroup:
                    // If this is a boolean group
                    if (ReplayManager.Instance.appliedBoolean && ReplayManager.Instance.correctBoolean || scoring)
                    {
                        score = 100;
                        scoreIgnoringColour = 100;
                    }
                    else
                    {
                        // Did not do a boolean group when it was needed, 0 points
                        score = 0;
                        scoreIgnoringColour = 0;
                    }
                    break;
                case UndoRedoType.Delete:
                    // Any shape that should have been deleted and still exists drops the step to
                    // 0; an empty list keeps 100.
                    foreach (GameObject shape in ReplayManager.Instance.shapesToDelete)
                    {
                        if (shape != null)
                        {
                            // Shapes left over, not all shapes were deleted, no points
                            score = 0;
                            scoreIgnoringColour = 0;
                        }
                    }

                    if (score > 0)
                    {
                        // Links to the deleted shapes are removed only after a full-score
                        // deletion.
                        ReplayManager.Instance.RemoveAllDeletedShapeLinks();
                    }
                    break;
                case UndoRedoType.ColourChange:
                    score = ReplayManager.Instance.colourChosen ? 100 : 0;
                    scoreIgnoringColour = ReplayManager.Instance.colourChosen ? 100 : 0;
                    break;
                default:
                    score = 0;
                    scoreIgnoringColour = 0;

                    // AddObject steps are always measured. Other types are measured only once the
                    // user has acted on this step or when scoring, and otherwise stay 0.
                    bool forceMeasure = actionType == UndoRedoType.AddObject || ReplayManager.Instance.HasActedThisStep || scoring;

                    if (ReplayManager.Instance.CurrentReplayerState != null && forceMeasure)
                    {
                        foreach (UndoRedoState shapeState in ReplayManager.Instance.CurrentReplayerState.shapeStatesList)
                        {
                            GameObject shape = shapeState.GetRelatedShapeGameObjectFromCanvas();

                            if (shape != null)
                            {
                                ViewShape shapeViewShape = shape.GetComponent<ViewShape>();
                                ViewShape matchedShapeViewShape = ReplayManager.Instance.GetUsersShapeLink(shapeViewShape.dataModelShape.modelBase.shapeID);

                                if (matchedShapeViewShape)
                                {
                                    float scoreIC = 0;
                                    score += GetScoreBasedOnActionForSingleShape(actionType, shapeViewShape, matchedShapeViewShape, out scoreIC);
                                    scoreIgnoringColour += scoreIC;
                                    numMatches++;
                                }
                            }
                        }

                        // With one match the sum already equals that shape's score, and with none
                        // it stays 0, so dividing is needed only for two or more.
                        if (numMatches > 1)
                        {
                            score /= numMatches;
                            scoreIgnoringColour /= numMatches;
                        }
                    }
                    break;
            }
            return score;
        }

        /// <summary>
        /// Each unit of distance costs 2 points, or 4 in precision mode. For example, a distance of
        /// 5 scores 90 normally and 80 in precision mode, and 50 or more units score 0 normally.
        /// </summary>
        public float GetPositionScore(Vector3 targetPos, Vector3 matchedPos, bool precision = false)
        {
            if (precision)
            {
                return Mathf.Clamp(100f - 4f * Vector3.Distance(targetPos, matchedPos), 0f, 100f);
            }

            return Mathf.Clamp(100f - 2f * Vector3.Distance(targetPos, matchedPos), 0f, 100f);
        }

        public float GetScoreBasedOnActionForSingleShape
        (
            UndoRedoType actionType,
            ViewShape targetViewShape,
            ViewShape matchedViewShape,
            out float scoreIgnoringColour
        )
        {
            // Returns 0 for both scores when either shape is missing, as UnityEngine.Object's
            // implicit bool test treats destroyed objects as missing.
            if (!targetViewShape || !matchedViewShape)
            {
                scoreIgnoringColour = 0;
                return 0;   
            }

            float score = 0;
            switch (actionType)
            {
                //  normal move
                case UndoRedoType.Move:
                    score = GetPositionScore(targetViewShape.dataModelShape.GetPosition(0), matchedViewShape.dataModelShape.GetPosition(0),
                        ReplayManager.Instance.CurrentReplayerState != null && ReplayManager.Instance.CurrentReplayerState.precisionType != PrecisionType.None);

                    scoreIgnoringColour = score;
                    
                    return score;
                
                //  rotation change or rotation lock
                case UndoRedoType.Rotation:
                case UndoRedoType.RotationLock:
                    // Quaternion.Angle gives 0–180 degrees, so dividing by 360 keeps this score
                    // between 50 and 100. For example, a 90° gap scores 75.
                    float angularDifference =
                        Quaternion.Angle(targetViewShape.dataModelShape.GetCombinedRotation(0),
                            matchedViewShape.transform.rotation) / 360f;

                    score = Mathf.Clamp(100 - angularDifference * 100, 0, 100);

                    if (actionType == UndoRedoType.Rotation)
                    {
                        // This line reads CurrentReplayerState with no null check. When precision
                        // is on (not None) and the type is not Offcut, a Rotation step is scored
                        // on a single axis instead.
                        if (ReplayManager.Instance.CurrentReplayerState.precisionType != PrecisionType.None &&
                            ReplayManager.Instance.CurrentReplayerState.precisionType != PrecisionType.Offcut)
                        {
                            score = CalculateSingleAxisRotationScore(
                                ReplayManager.Instance.TargetAxis,
                                targetViewShape,
                                        matchedViewShape);
                        }

                        scoreIgnoringColour = score;
                        return score;
                    }

                    float positionDifference = GetPositionScore(targetViewShape.dataModelShape.GetPosition(0), matchedViewShape.dataModelShape.GetPosition(0),
                        ReplayManager.Instance.CurrentReplayerState != null && ReplayManager.Instance.CurrentReplayerState.precisionType != PrecisionType.None);

                    // RotationLock averages the rotation score with the position score.
                    score = 0.5f * (positionDifference + score);

                    scoreIgnoringColour = score;
                    return score;

                case UndoRedoType.Scale:
                case UndoRedoType.Extrude:
                    Vector3 matchedScale = matchedViewShape.dataModelShape.GetScale(0);
                    bool failed = false;
                    // In precision mode any axis more than 10% away from the target scale fails
                    // the scale part outright. For example, a target x of 2 and a user x of 2.3 is
                    // a 15% gap.
                    if (ReplayManager.Instance.CurrentReplayerState.precisionType != PrecisionType.None)
                    {
                        Vector3 targetScale = targetViewShape.dataModelShape.GetScale(0);

                        float xScaleFailure = Mathf.Abs(matchedScale.x - targetScale.x) / targetScale.x * 100;
                        float yScaleFailure = Mathf.Abs(matchedScale.y - targetScale.y) / targetScale.y * 100;
                        float zScaleFailure = Mathf.Abs(matchedScale.z - targetScale.z) / targetScale.z * 100;

                        if (Mathf.Max(xScaleFailure, yScaleFailure, zScaleFailure) > 10)
                        {
                            // Size of shape was not within 10% of the original size
                            failed = true;
                            score = 0;
                        }
                    }

                    if (!failed)
                    {
                        // If didn't failed precision scale check, add scoring bonus based on how close the scales are
                        float scaleScore = 100 -
                            Vector3.Distance(targetViewShape.dataModelShape.GetScale(0), matchedScale);
                        if (matchedViewShape.dataModelMesh.meshType == MeshType.Primitive)
                        {
                            scaleScore += 50;
                        }
                        score = Mathf.Clamp(scaleScore, 0, 100);
                    }

                    score += GetPositionScore(targetViewShape.dataModelShape.GetPosition(0), matchedViewShape.dataModelShape.GetPosition(0),
                        ReplayManager.Instance.CurrentReplayerState != null && ReplayManager.Instance.CurrentReplayerState.precisionType != PrecisionType.None);

                    // The final result is the average of the scale part and the position part, so
                    // a failed scale check still earns up to 50 from position.
                    score /= 2f;
                    scoreIgnoringColour = score;
                    return score;
                case UndoRedoType.ColourChange:
                    score = GetColorSimilarityScore(
                        targetViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary,
                        matchedViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary);
                    // For a colour-change step the colour-ignoring score is always full.
                    scoreIgnoringColour = 100;
                    return score;
                case UndoRedoType.AddObject: // AddObject
                    // Shapes match when they share a mesh name or when both meshes are generated;
                    // otherwise both scores stay 0.
                    if (targetViewShape.dataModelMesh.meshName == matchedViewShape.dataModelMesh.meshName || (targetViewShape.dataModelMesh.isGenerated && matchedViewShape.dataModelMesh.isGenerated))
                    {
                        Vector3 targetPosition = targetViewShape.dataModelShape.GetPosition(0);
                        Vector3 matchedPosition = matchedViewShape.dataModelShape.GetPosition(0);
                        // Half the score comes from position and half from colour. Colour is
                        // counted as full when the next replay step is a ColourChange, because the
                        // colour is about to change anyway.
                        score = 0.5f * GetPositionScore(targetPosition, matchedPosition) +
                            0.5f * ((ReplayManager.Instance.NextReplayerState != null && ReplayManager.Instance.NextReplayerState.actionType == UndoRedoType.ColourChange)
                                    ? 100 : GetColorSimilarityScore(targetViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary, matchedViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary));
                        scoreIgnoringColour = GetPositionScore(targetPosition, matchedPosition);
                    }
                    else
                    {
                        scoreIgnoringColour = 0;
                    }
                    return score;
                case UndoRedoType.BooleanGroup:
                    // The boolean step scores 100 only when the boolean mode is
                    // ModifierType.AllShapes.
                    if (ShapeManager.Instance.booleanMode != ModifierType.AllShapes)
                    {
                        score = 0;
                    }
                    else
                    {
                        score = 100;
                    }

                    scoreIgnoringColour = score;
                    return score;

                case UndoRedoType.Text:
                    // When fontChange is set only the font name is compared; otherwise the text is
                    // compared with case ignored, and either way the result is all or nothing.
                    if (ReplayManager.Instance.fontChange)
                    {
                        score = targetViewShape.dataModelShape.modelBase.fontName == matchedViewShape.dataModelShape.modelBase.fontName ? 100 : 0;
                    }
                    else
                    {
                        // string comparison - could be improved?
                        score = targetViewShape.dataModelShape.modelBase.text.ToLower() == matchedViewShape.dataModelShape.modelBase.text.ToLower() ? 100 : 0;
                    }
                    scoreIgnoringColour = score;
                    return score;
            }
            // Action types with no case of their own score a full 100 on both measures.
            score = 100;
            scoreIgnoringColour = score;
            return score;
        }
        
        private float CalculateSingleAxisRotationScore(Vector3 axis, ViewShape replayerViewShape, ViewShape mainCanvasViewShape)
        {
            // Rotations are read at ShapeManager's current time rather than at keyframe 0, which
            // the other comparisons use.
            Quaternion replayerRotation = replayerViewShape.dataModelShape.GetCombinedRotation(ShapeManager.Instance.CurrentTime);
            Quaternion mainRotation = mainCanvasViewShape.dataModelShape.GetCombinedRotation(ShapeManager.Instance.CurrentTime);

            float diff = 0;
            float orig = 0;
            // The axis with the largest absolute component is used, and x wins ties, then y.
            float axisMax = new[] { Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z) }.Max();
            if (Mathf.Abs(axis.x) == axisMax)
            {
                diff = replayerRotation.eulerAngles.x - mainRotation.eulerAngles.x;
                orig = replayerRotation.eulerAngles.x;
            }
            else if (Mathf.Abs(axis.y) == axisMax)
            {
                diff = replayerRotation.eulerAngles.y - mainRotation.eulerAngles.y;
                orig = replayerRotation.eulerAngles.y;
            }
            else if (Mathf.Abs(axis.z) == axisMax)
            {
                diff = replayerRotation.eulerAngles.z - mainRotation.eulerAngles.z;
                orig = replayerRotation.eulerAngles.z;
            }

            // Any difference at or below float.Epsilon scores 100, and that includes negative
            // differences, where the user's angle is larger.
            if (diff <= float.Epsilon)
            {
                return 100;
            }

            // The score is the gap as a share of the replay angle. For example, a replay angle of
            // 90 and a user angle of 60 give a ratio of 1/3 and a score of about 66.7, and a gap
            // as large as the angle itself scores 0.
            float ratio = diff / orig;
            return Mathf.Max(0, (1 - ratio) * 100);
        }

        public int CalculateTotalScore()
        {
            if (replayerMatchScoreDict == null)
            {
                return 0;
            }

            float totalAward = 0;
            int numScoreValues = 0;
            foreach (KeyValuePair<int, ReplayerActionScore> replayActionScore in replayerMatchScoreDict)
            {
                // The first _startIdx entries the dictionary yields are skipped, leaving out steps
                // before a mid-replay start. When _startIdx is -1 nothing is skipped.
                if (numScoreValues < ReplayManager.Instance._startIdx)
                {
                    numScoreValues++;
                    continue;                    
                }
                totalAward += replayActionScore.Value.actionScore;
            }

            // The colour-ignoring step scores are added up and the result truncated to an int, not
            // averaged; callers can divide by GetNumScoreValues.
            return (int)totalAward;
        }

        public int GetNumScoreValues()
        {
            // Matches the skip in CalculateTotalScore, so an average uses the same count. For
            // example, 10 records with _startIdx 3 give 7.
            if (ReplayManager.Instance._startIdx != -1)
                return  replayerMatchScoreDict.Count() - ReplayManager.Instance._startIdx;
            return  replayerMatchScoreDict.Count();
        }

        public static GameObject GetClosestShape(Vector3 targetPos, string meshUid, List<GameObject> userShapes)
        {
            GameObject closestShape = null;

            float minDistance = Mathf.Infinity;

            foreach (GameObject shape in userShapes)
            {
                ViewShape foundViewShape = shape.GetComponent<ViewShape>();
                // Shapes that have been through a CSG operation, or merged by one other than
                // AllShapes, can never be chosen.
                if (foundViewShape.appliedCSG || foundViewShape.mergedByCSG != ModifierType.AllShapes)
                {
                    continue;
                }

                Vector3 diff = shape.transform.position - targetPos;
                // Squared distance is compared, and a shape with a different mesh gets a 0.1
                // penalty. For example, a same-mesh shape at 0.05 beats a different-mesh shape at
                // 0 (counted as 0.1). An empty or fully filtered list returns null.
                float sqaure = diff.sqrMagnitude;

                // if same shape, priority
                if (foundViewShape.dataModelMesh.uniqueID != meshUid)
                {
                    sqaure += 0.1f;
                }
                
                if (sqaure < minDistance)
                {
                    minDistance = sqaure;
                    closestShape = shape;
                }
            }
            return closestShape;
        }
    }
}
