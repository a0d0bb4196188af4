/*
 * Shows a tutorial hint for one input gesture, picked by gestureType. On enable it either opens a
 * video popup, spawns a gesture prefab through inputSelectorLauncher, or plays a hand animation.
 * Each frame, Update places a glove prefab over the on-screen spot that the gesture type points
 * at. Positions are taken in the editor shapes camera, turned into screen points and then into
 * world points of otherUICamera, so the glove sits over 3D content on the UI layer. Drag types
 * loop a timed press-then-drag motion from _start to _end and trace a shared line behind the
 * glove. AddHand must create _gesture before any Update path moves it, and RemoveHand destroys
 * both the glove and the shared line.
 */
using System;
using System.Collections.Generic;
using Custom.Tool;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;
using Input = UnityEngine.Input;

namespace CyneRa.Legacy
{
    public class DisplayGesture : MonoBehaviour
    {
        /// <summary>
        /// Shape ID the glove should point at. With -1, the ID filter in GetShapeToSelectPosition
        /// lets every shape through.
        /// </summary>
        public int target = -1;
        /// <summary>
        /// When this is null, OnEnable skips both the video and the launcher-prefab branches and
        /// goes straight to the hand-animation fallback.
        /// </summary>
        public InputSelectorLauncher inputSelectorLauncher;
        public GestureType gestureType;
        public Transform targetTransform;
        public bool reverse;
        public string customAnimName;
        public string videoName;
        public string videoNameMac;
        public bool playVideoAndAnim;
        public Animator handAnimator;
        public string handAnimationName;
        /// <summary>
        /// Maps the normalised time of one drag loop to the fraction of the way from _start to
        /// _end. The default eases in and out from 0 to 1.
        /// </summary>
        public AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        /// <summary>
        /// Glove or gesture instance currently shown. The Update paths call AddHand while this is
        /// null.
        /// </summary>
        private GameObject _gesture;
        /// <summary>
        /// Start of the drag loop, in otherUICamera world space. It is recomputed every frame from
        /// the current shape, icon or screen positions.
        /// </summary>
        private Vector3 _start;
        private Vector3 _end;
        /// <summary>
        /// Time.time when the current drag loop began. It is reset by AddHand and whenever a loop
        /// runs past _animLength.
        /// </summary>
        private float _animStart;
        /// <summary>
        /// Seconds per drag loop. For example, with _animStart 10, at time 11 the loop is halfway,
        /// so evalX is 0.5.
        /// </summary>
        private float _animLength = 2.0f;
        /// <summary>
        /// For the first 0.25 s of each loop the glove shows child 0; after that it shows children
        /// 1 and 2.
        /// </summary>
        private float _dragUpTime = 0.25f;
        private AdvanceTutorialOnAction _advance;
        /// <summary>
        /// Static, so every instance shares one line object. DrawLine creates it on demand, and
        /// RemoveHand destroys it; after that, Unity's null check lets the next DrawLine build a
        /// fresh one.
        /// </summary>
        private static DrawLine _line;
        
        private void Awake()
        {
            _advance = GetComponent<AdvanceTutorialOnAction>();
            // Falls back to a child so a hint can sit on a parent of its AdvanceTutorialOnAction.
            if (_advance == null)
            {
                _advance = GetComponentInChildren<AdvanceTutorialOnAction>();
            }
        }

        private void OnEnable()
        {
            // Removes any gesture left under the shared gesturesParent and hides the popup before
            // this hint shows its own.
            ClearGestures();
            // Stays true unless a video or a launcher prefab takes over the hint.
            var drawCustomAnimation = true;
            
            if (inputSelectorLauncher != null)
            {
                if (UserSettings.selectedGesture.hasVideos && videoName != "")
                {
                    // The file name is the part of videoPrefix after its last '/', joined to
                    // videoName without ".mp4". For example, prefix "a/b/pinch_" with "zoom.mp4"
                    // gives "pinch_zoom". With no '/', LastIndexOf gives -1 and Substring(0) keeps
                    // the whole prefix.
                    var baseName = UserSettings.selectedGesture.videoPrefix.LastIndexOf('/');
                    var fileName = UserSettings.selectedGesture.videoPrefix.Substring(baseName + 1) + videoName.Replace(".mp4", "");
                    PopupGenerator.ShowViewPopup("InputGesturePopup", fileName.Replace(".mp4", ""));
                    // With playVideoAndAnim set, the hand animation below still plays alongside
                    // the video.
                    drawCustomAnimation = playVideoAndAnim;
                }
                else if (gestureType != GestureType.ClearGestures)
                {
                    // Double-tap hints skip the launcher prefab when the selected gesture's prefab
                    // is "pinchZoom". drawCustomAnimation then stays true and the fallback below
                    // runs instead.
                    if (!((gestureType == GestureType.DoubleTapShape
                          || gestureType == GestureType.DoubleTapPlatform)
                          && UserSettings.selectedGesture.prefabName == "pinchZoom"))
                    {
                        _gesture = inputSelectorLauncher.CreateGesturePrefab();

                        var anim = _gesture.GetComponent<Animator>();
                        if (anim == null)
                        {
                            anim = _gesture.GetComponentInChildren<Animator>();
                        }

                        // Picks the first that is set: this component's customAnimName, then the
                        // selected gesture's customAnim, then "reverse". If none applies, the
                        // prefab's default state keeps playing.
                        if (!string.IsNullOrEmpty(customAnimName))
                        {
                            anim.Play(customAnimName);
                        }
                        else if (!string.IsNullOrEmpty(UserSettings.selectedGesture.customAnim))
                        {
                            anim.Play(UserSettings.selectedGesture.customAnim);
                        }
                        else if (reverse)
                        {
                            anim.Play("reverse");
                        }

                        // A launcher prefab replaces any hand animation or glove drawn by this
                        // component.
                        drawCustomAnimation = false;
                    }
                }
            }

            if (drawCustomAnimation)
            {
                if (handAnimator != null)
                {
                    // A scene hand animator shows the gesture on its own; Update returns early for
                    // it as well.
                    handAnimator.Play(handAnimationName);
                }
                else
                {
                    if (gestureType == GestureType.PinchZoom
                        || gestureType == GestureType.PanCamera)
                    {
                        // Other gesture types get their glove from Update, which calls AddHand
                        // when needed.
                        AddHand();
                    }
                    else if (gestureType == GestureType.DoubleTapPlatform)
                    {
                        // Plays on the target's own Animator rather than on a glove.
                        targetTransform.GetComponent<Animator>().Play("doubleTap");
                    }
                }
            }
        }

        private void OnDisable()
        {
            RemoveHand();

            // Hides the video popup whether or not OnEnable showed it.
            PopupGenerator.HidePopup("InputGesturePopup", false);
        }

        private void Update()
        {
            if (handAnimator != null)
            {
                return;
            }

            if (gestureType == GestureType.SelectShape
                || gestureType == GestureType.DoubleTapShape)
            {
                // For SelectShape, once the first selected shape is outside the designated area
                // the glove is removed and the frame ends here.
                if (gestureType == GestureType.SelectShape
                    && _gesture != null
                    && ShapeManager.Instance.selectedShapes.Count > 0
                    && !ShapeInDesignatedArea(ShapeManager.Instance.selectedShapes[0]))
                {
                    RemoveHand();
                    return;
                }
                // The glove shows while the canvas holds shapes and either nothing is selected or
                // the first selected shape is inside the designated area.
                if (ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count > 0
                    && (ShapeManager.Instance.selectedShapes.Count == 0
                        || ShapeInDesignatedArea(ShapeManager.Instance.selectedShapes[0])))
                {
                    if (_gesture == null)
                    {
                        AddHand();
                    }

                    // Only SelectShape skips locked shapes; DoubleTapShape considers all of them.
                    var shapePos = GetShapeToSelectPosition(gestureType == GestureType.SelectShape);
                    // The Vector2 cast drops the screen depth, so ScreenToWorldPoint on
                    // otherUICamera uses depth 0 and the glove lands on the UI plane over the
                    // shape.
                    var shapePoint = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(shapePos);
                    var screenPos = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);
                    _gesture.transform.position = screenPos;
                }
            }
            else if (gestureType == GestureType.SelectMenu
                     || gestureType == GestureType.SelectDelete
                     || gestureType == GestureType.SelectResize)
            {
                // The glove follows the shape's menu icon, delete icon or resize swap button, and
                // only while a shape is selected.
                if (ShapeManager.Instance.selectedShapes.Count == 0 && _gesture != null)
                {
                    RemoveHand();
                }
                else if (ShapeManager.Instance.selectedShapes.Count > 0)
                {
                    if (_gesture == null)
                    {
                        AddHand();
                    }

                    var shapePos = gestureType == GestureType.SelectMenu
                        ? ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].transform.position
                        : gestureType == GestureType.SelectDelete
                            ? ShapeManager.Instance.cachedShapeUIs[ShapeUIType.DeleteIcon].transform.position
                            : ShapeManager.Instance.resizeSwap.swapButtonTrans.position;
                    var shapePoint = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(shapePos);
                    var screenPos = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);
                    _gesture.transform.position = screenPos;
                }
            }
            else if (gestureType == GestureType.DragFixedResize
                     || gestureType == GestureType.DragFreeResize)
            {
                // The drag hint shows only while the scale icon is active, and goes away as soon
                // as it is hidden.
                if (!ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].activeSelf && _gesture != null)
                {
                    RemoveHand();
                }
                else if (ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].activeSelf)
                {
                    if (_gesture == null)
                    {
                        AddHand();
                    }

                    Vector2 originalPt = Vector2.zero, directionPt = Vector2.zero;

                    // Free resize with a zero z in selectionControlsUpNormalised ignores the icon.
                    // It uses a fixed vertical drag at 15% of the screen width instead.
                    if (gestureType == GestureType.DragFreeResize
                        && ShapeManager.Instance.selectionControlsUpNormalised.z == 0)
                    {
                        var fwd = DesignInfo.IsShaperEditor(ShapeManager.Instance.GetDesign().designType)
                            ? ShapeManager.Instance.selectedShapes[0].transform
                            : VoxelPersistance.BrushTransformObject.transform;
                        // The drag direction depends on whether the camera and the shape or brush
                        // face the same way. A positive dot product drags from a third to two
                        // thirds of the screen height; otherwise it goes the other way. For
                        // example, on 1920x1080 the upward drag runs from (288, 356.4) to (288,
                        // 712.8) in screen pixels.
                        if (Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, fwd.forward) > 0)
                        {
                            _start = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(new Vector2(Screen.width * 0.15f, Screen.height * 0.33f));
                            _end = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(new Vector2(Screen.width * 0.15f, Screen.height * 0.66f));
                        }
                        else
                        {
                            _start = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(new Vector2(Screen.width * 0.15f, Screen.height * 0.66f));
                            _end = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(new Vector2(Screen.width * 0.15f, Screen.height * 0.33f));
                        }
                    }
                    else
                    {
                        // The drag starts at the scale icon's "dragOrigin" child. The end point is
                        // that same point moved 20 units along -z, then projected to the screen.
                        var shapePos = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.Find("dragOrigin").transform.position;
                        originalPt = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(shapePos);
                        _start = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(originalPt);

                        shapePos = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.Find("dragOrigin").transform.position + new Vector3(0f, 0f, -20f);
                        directionPt = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(shapePos);
                        if (gestureType == GestureType.DragFixedResize)
                        {
                            // Fixed resize also shifts the end point 125 screen pixels to the
                            // right.
                            directionPt += new Vector2(125, 0);
                        }
                        _end = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(directionPt);
                    }

                    // Starts a new loop once the current one has run its length. For example, with
                    // _animStart 10 and length 2, the loop restarts at any time after 12.
                    if (Time.time > _animStart + _animLength)
                    {
                        _animStart = Time.time;
                    }

                    // These three lines need the glove prefab to have at least three children:
                    // child 0 before _dragUpTime, children 1 and 2 after it.
                    _gesture.transform.GetChild(0).gameObject.SetActive(Time.time - _animStart < _dragUpTime);
                    _gesture.transform.GetChild(1).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                    _gesture.transform.GetChild(2).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                    // InverseLerp clamps, so evalX stays in 0..1 even if a frame lands past the
                    // loop end.
                    var evalX = Mathf.InverseLerp(_animStart, _animStart + _animLength, Time.time);
                    // The Lerp is in 2D, so the glove's z is set to 0.
                    _gesture.transform.position = Vector2.Lerp(_start, _end, curve.Evaluate(evalX));
                    // Redraws the trail from _start to the glove's new position.
                    DrawLine();
                }
            }
            else if (gestureType == GestureType.DragShapeToTarget)
            {
                // The glove shows only while the first selected shape is outside the target area,
                // and is removed once it arrives.
                if (ShapeManager.Instance.selectedShapes.Count > 0 && !ShapeInDesignatedArea(ShapeManager.Instance.selectedShapes[0]))
                {
                    if (_gesture == null)
                    {
                        AddHand();
                    }

                    // The default skipLocked of true means locked shapes are never chosen as the
                    // drag source.
                    var shapePos = GetShapeToSelectPosition();
                    var shapePoint = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(shapePos);
                    _start = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);

                    shapePoint = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(targetTransform.position);
                    _end = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);

                    if (Time.time > _animStart + _animLength)
                    {
                        _animStart = Time.time;
                    }

                    _gesture.transform.GetChild(0).gameObject.SetActive(Time.time - _animStart < _dragUpTime);
                    _gesture.transform.GetChild(1).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                    _gesture.transform.GetChild(2).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                    var evalX = Mathf.InverseLerp(_animStart, _animStart + _animLength, Time.time);
                    _gesture.transform.position = Vector2.Lerp(_start, _end, curve.Evaluate(evalX));
                    DrawLine();
                }
                else if (_gesture != null)
                {
                    RemoveHand();
                }
            }
            else if (gestureType == GestureType.DragBlocksToTarget)
            {
                // The hint shows only while a brush object exists; its position is the drag start.
                if (VoxelPersistance.BrushTransformObject != null)
                {
                    if (_gesture == null)
                    {
                        AddHand();
                    }

                    var shapePos = VoxelPersistance.BrushTransformObject.transform.position;
                    var shapePoint = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(shapePos);
                    _start = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);

                    shapePoint = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(targetTransform.position);
                    _end = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);

                    if (Time.time > _animStart + _animLength)
                    {
                        _animStart = Time.time;
                    }

                    _gesture.transform.GetChild(0).gameObject.SetActive(Time.time - _animStart < _dragUpTime);
                    _gesture.transform.GetChild(1).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                    _gesture.transform.GetChild(2).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                    var evalX = Mathf.InverseLerp(_animStart, _animStart + _animLength, Time.time);
                    _gesture.transform.position = Vector2.Lerp(_start, _end, curve.Evaluate(evalX));
                    DrawLine();
                }
                else if (_gesture != null)
                {
                    RemoveHand();
                }
            }
            else if (gestureType == GestureType.DragBlockerBox)
            {
                if (_gesture == null)
                {
                    AddHand();
                }

                // Fixed voxel coordinates in the current frame give the drag start, and a second
                // fixed voxel gives the end. The (Vector3)(Vector2) casts set z to 0.
                var pos = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(14, 14, 25);
                // Debug.DrawLine shows only in the editor's Scene view and has no effect on the
                // hint.
                Debug.DrawLine(pos, pos + Vector3.forward * 10, Color.blue);
                var shapePoint =  ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(pos);
                var original = (Vector3) (Vector2) ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(shapePoint);
                _start = original;

                var directionPos =
                    Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelWorldPosition(24, 25, 35);
                var directionPt = (Vector2) ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(directionPos);
                _end = (Vector3) (Vector2) ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(directionPt);


                if (Time.time > _animStart + _animLength)
                {
                    _animStart = Time.time;
                }

                _gesture.transform.GetChild(0).gameObject.SetActive(Time.time - _animStart < _dragUpTime);
                _gesture.transform.GetChild(1).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                _gesture.transform.GetChild(2).gameObject.SetActive(Time.time - _animStart >= _dragUpTime);
                var evalX = Mathf.InverseLerp(_animStart, _animStart + _animLength, Time.time);
                _gesture.transform.position = Vector2.Lerp(_start, _end, curve.Evaluate(evalX));
                DrawLine();
            }
        }

        /// <summary>
        /// Destroys every child of the shared gesturesParent, including gloves made by other
        /// DisplayGesture instances, then hides the video popup.
        /// </summary>
        public void ClearGestures()
        {
            for (var i = ReferenceManagerStart.Instance.gesturesParent.childCount - 1; i >= 0; i--)
            {
                Destroy(ReferenceManagerStart.Instance.gesturesParent.GetChild(i).gameObject);
            }
            PopupGenerator.HidePopup("InputGesturePopup", false);
        }

        private void DrawLine()
        {
            if (_line == null)
            {
                var go = new GameObject("GestureLine");
                _line = go.AddComponent<DrawLine>();
            }

            // The line runs from _start to the glove's current position, so it grows as the glove
            // moves. PopupTutorials.dragLineSteps sets the number of points.
            _line.SetPolyline(ReferenceManagerStart.Instance.otherUICamera, PointsInLine(_start, _gesture.transform.position, PopupTutorials.Instance.dragLineSteps), 
            ReferenceManagerSplash.Instance.colourMusk, 15);
        }
        
        /// <summary>
        /// Returns floor(count) points spaced distance/count apart, starting one step from start.
        /// For example, a distance of 10 with count 5 gives points at 2, 4, 6, 8 and 10, so start
        /// itself is left out.
        /// </summary>
        private List<Vector3> PointsInLine(Vector3 start, Vector3 end, float count)
        {
            var points = new List<Vector3>();
            var displacementMag = Vector3.Distance(start, end) / count;
            for (var i = 1; i <= count; ++i)
            {
                points.Add(LerpByDistance(start, end, i * displacementMag));
            }

            return points;
        }
        Vector3 LerpByDistance(Vector3 A, Vector3 B, float x)
        {
            // Returns the point x units from A toward B. When A equals B, Normalize gives zero and
            // the result is A.
            return x * Vector3.Normalize(B - A) + A;
        }

        /// <summary>
        /// Creates the glove under the shared gesturesParent by loading a prefab from Resources,
        /// using a different prefab for pinch, pan and everything else.
        /// </summary>
        private void AddHand()
        {
            // different model for different gesture
            if (gestureType == GestureType.PinchZoom)
            {
                if (SystemInfo.deviceModel.ToLower().Contains("chromebook"))
                {
                    _gesture = NGUITools.AddChild(ReferenceManagerStart.Instance.gesturesParent.gameObject, Resources.Load("gestures/altDrag") as GameObject);
                }
                else
                {
                    _gesture = NGUITools.AddChild(ReferenceManagerStart.Instance.gesturesParent.gameObject, Resources.Load("gestures/altDrag") as GameObject);
                    // Anchors the widget to the UI camera so the glove keeps its place on screen.
                    _gesture.GetComponent<UIWidget>().SetAnchor(ReferenceManagerStart.Instance.otherUICamera.gameObject);
                }
            }
            else if (gestureType == GestureType.PanCamera)
            {
                _gesture = NGUITools.AddChild(ReferenceManagerStart.Instance.gesturesParent.gameObject, Resources.Load("gestures/ctrlDrag") as GameObject);
                _gesture.GetComponent<Animator>().Play("glove_key_drag_square_anim");
                _gesture.GetComponent<UIWidget>().SetAnchor(ReferenceManagerStart.Instance.otherUICamera.gameObject);
            }
            else
            {
                _gesture = NGUITools.AddChild(ReferenceManagerStart.Instance.gesturesParent.gameObject, Resources.Load("gestures/gloveTap") as GameObject);
                if (gestureType == GestureType.DoubleTapShape || gestureType == GestureType.DoubleTapPlatform)
                {
                    _gesture.GetComponent<Animator>().Play("doubleTap");
                }
            }

            var anim = _gesture.GetComponent<Animator>();
            if (anim == null)
            {
                anim = _gesture.GetComponentInChildren<Animator>();
            }

            // Drag* gesture types disable the animator, because Update moves the glove and toggles
            // its children by hand.
            if (gestureType.ToString().StartsWith("Drag"))
            {
                anim.enabled = false;
            }

            if (reverse)
            {
                anim.Play("reverse");
            }

            // Starts the first drag loop at the moment the glove appears.
            _animStart = Time.time;
        }

        private void RemoveHand()
        {
            if (_gesture != null)
            {
                Destroy(_gesture);
            }

            // Destroys the shared line even when another instance created it.
            if (_line != null)
            {
                Destroy(_line.gameObject);
            }
        }

        /// <summary>
        /// Returns the first canvas shape that passes every filter. Locked shapes are skipped when
        /// skipLocked is set; DragShapeToTarget needs the shape to be selected; a set target must
        /// match; and under DragAllShapesIntoArea shapes already in the box are skipped. A shape
        /// matching target returns its mesh-bounds centre in world space. With target -1, only a
        /// group king is returned, at its group's centre. If nothing qualifies the result is
        /// Vector3.zero.
        /// </summary>
        private Vector3 GetShapeToSelectPosition(bool skipLocked = true)
        {
            for (var i = 0; i < ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count; i++)
            {
                var shapeInfo = ShapeManager.Instance.shapeCanvas.ShapesInCanvas[i].GetComponent<ViewShape>();

                if (!skipLocked || !PopupTutorials.Instance.ActiveTutorial.lockShapeIds.Contains(shapeInfo.dataModelShape.modelBase.shapeID))
                {
                    if (gestureType == GestureType.DragShapeToTarget && !ShapeManager.Instance.selectedShapes.Contains(shapeInfo.gameObject))
                    {
                        continue;
                    }

                    if (target != -1 && shapeInfo.dataModelShape.modelBase.shapeID != target)
                    {
                        continue; // skip this shape as it is not the target
                    }

                    // Skips shapes already inside the area box, so the glove points at one still
                    // to be moved.
                    if (_advance && _advance.action == AdvanceTutorialOnAction.ActionType.DragAllShapesIntoArea)
                    {
                        if (_advance.GetComponent<BoxCollider>().bounds.Contains(ShapeManager.Instance.shapeCanvas.ShapesInCanvas[i].transform.position))
                        {
                            continue;
                        }
                    }

                    if (shapeInfo.dataModelShape.modelBase.shapeID == target)
                    {
                        var localToWorldMatrix = ShapeManager.Instance.shapeCanvas.ShapesInCanvas[i].transform.localToWorldMatrix;
                        return localToWorldMatrix.MultiplyPoint(shapeInfo.meshForDisplay.bounds.center);
                    }

                    if (shapeInfo.dataModelShape.modelBase.isGroupKing || shapeInfo.dataModelShape.modelBase.shapeID == target)
                    {
                        return ShapeManager.Instance.shapeCanvas.GetWorldCenterOfGroupedShapes(shapeInfo.dataModelShape.modelBase.groupUID);
                    }
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Returns true only when an AdvanceTutorialOnAction on this object or a child uses
        /// DragAllShapesIntoArea and the shape's position lies inside that action's BoxCollider
        /// bounds. Every other case returns false.
        /// </summary>
        private bool ShapeInDesignatedArea(GameObject shape)
        {
            var advance = GetComponentInChildren<AdvanceTutorialOnAction>();
            if (advance && advance.action == AdvanceTutorialOnAction.ActionType.DragAllShapesIntoArea)
            {
                var shapeInfo = shape.GetComponent<ViewShape>();
                // A grouped shape is judged by the position of its group king.
                if (shapeInfo.dataModelShape.modelBase.groupUID != String.Empty)
                {
                    shape = ShapeManager.Instance.GetGroupKing(shapeInfo.dataModelShape.modelBase.groupUID);
                }

                if (advance.GetComponent<BoxCollider>().bounds.Contains(shape.transform.position))
                {
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
