/*
 * Shows a pointer on one target at a time and can lead a hand marker to a visible point on a 3D
 * shape. Highlightable components register themselves by name. Highlight looks one up and shows
 * its own override object, the shared 3D highlight reparented under it, or a UI highlight
 * instantiated on first use and then moved between parents. HighlightShape points at a shape in
 * the asset grid, and HighlightShape3D uses GetScreenPosOfShapeToSelect's raycasts from the editor
 * shapes camera to steer highlightShape3d. _currentHighlight, _currentShapeHighlight and
 * _highlightOverride record what is showing, so repeat calls are skipped and Reset can hide the
 * override.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class HighlightManager : MonoBehaviour
    {
        /// <summary>
        /// Filled by Highlightable.OnEnable and reduced in OnDestroy; when two share a name, the
        /// first registered wins.
        /// </summary>
        private List<Highlightable> _highlightables = new List<Highlightable>();
        public float gridRadius = 20;
        public int gridPoints = 25; 
        /// <summary>
        /// Set in Awake, and the last instance to wake replaces any earlier one.
        /// </summary>
        public static HighlightManager Instance;
        public GameObject highlightUi;
        /// <summary>
        /// Instantiated when highlightUi is null; HideHighlight destroys that instance, so it is
        /// rebuilt after each full hide.
        /// </summary>
        public GameObject highlightUiPrefab;
        public GameObject highlight3d;
        public GameObject highlight3dTapLabel;
        public GameObject highlight3dTapLabelFlipped;
        public GameObject highlight3dDragLabel;
        public GameObject highlight3dDragLabelFlipped;
        public Transform[] highlight3dHands;
        public GameObject highlightShape3d;
        public Transform bottomLeftAnchoredParent;
        /// <summary>
        /// Each HighlightShape3D call moves the hand handTweenSpeed times deltaTime of the
        /// remaining gap.
        /// </summary>
        public float handTweenSpeed = 12f;
        /// <summary>
        /// Fewest raycast samples that must land on the target before GetScreenPosOfShapeToSelect
        /// returns a point.
        /// </summary>
        public int minimumHitPointsForTap = 3;
        private Highlightable _currentHighlight;
        private string _currentShapeHighlight; //this is done seperately as we're highlighting shapes onto existing highlights
        /// <summary>
        /// Holds only the override object of the current highlight so Reset can deactivate it.
        /// </summary>
        private GameObject _highlightOverride;
        /// <summary>
        /// Set only when Hide3DHighlightTemporarily actually hides an active highlight, so
        /// ShowTemporarilyHidden3DHighlight cannot reveal one that was off.
        /// </summary>
        private bool _highlight3dHiddenTemporarily;
        /// <summary>
        /// Tap mode and rotation are kept alongside the name, so a call that changes either redraws
        /// the same target.
        /// </summary>
        private bool _currentlyTapping;
        private float _currentRotation;

        private void Awake()
        {
            Instance = this;
        }

        public void Register(Highlightable h)
        {
            _highlightables.Add(h);
        }

        public void Unregister(Highlightable h)
        {
            _highlightables.Remove(h);
        }

        /// <summary>
        /// Clears any previous override, then shows one visual for the target and hides the other
        /// two. A call for the current name with the same tap and rotation returns early, even if
        /// only flipX, flipText or moveText differ. The exception is the name Scale, which is
        /// always redrawn.
        /// </summary>
        public void Highlight(string name, bool tap = false, bool flipX = false, bool flipText = false, bool moveText = false, float rotation = 0f)
        {
            if (_currentHighlight != null && _currentHighlight.name == name && name != "Scale" && _currentlyTapping == tap && _currentRotation == rotation)
            {
                return; //already highlighted
            }
            
            Reset();

            GameObject highlight = null;
            
            highlightShape3d.SetActive(false);
            _currentlyTapping = tap;
            _currentRotation = rotation;

            // Matches Highlightable's own name field; the first match in registration order wins.
            Highlightable h = _highlightables.Where(x => x.name == name).FirstOrDefault();

            if (h == null)
            {
                // On a miss the 3D and UI highlight objects are left as they were; only the
                // tracking is cleared.
                Debug.LogError("Tried to highlight " + name + " but it's not registered");
                _currentShapeHighlight = "";
                _currentHighlight = null;
                return;
            }

            if (h.highlightOverride != null)
            {
                h.highlightOverride.SetActive(true);
                _highlightOverride = h.highlightOverride;
                highlight = h.highlightOverride;
            }
            else if (h.in3d)
            {
                // Stops any running tween on the shared 3D object before it is moved.
                highlight3d.transform.DOKill();
                highlight3d.transform.parent = h.highlightTrans;
                Vector3 scale = h.scale * h.size;
                // localScale combines the target's scale vector and size, and negating x mirrors
                // it.
                scale.x = flipX ? -scale.x : scale.x;
                highlight3d.transform.localScale = scale;
                highlight3d.transform.localRotation = Quaternion.Euler(0, 0, rotation + h.rotation);
                highlight3d.transform.localPosition = Vector3.zero;
                // flipText inverts which label pair matches the mirror. With flipX true and
                // flipText false the flipped labels show; with both true the normal ones show.
                highlight3dTapLabel.SetActive(flipText ? flipX : !flipX);
                highlight3dTapLabelFlipped.SetActive(flipText ? !flipX : flipX);
                highlight3dDragLabel.SetActive(flipText ? flipX : !flipX);
                highlight3dDragLabelFlipped.SetActive(flipText ? !flipX : flipX);
                highlight3dDragLabel.transform.localPosition = new Vector3(highlight3dDragLabel.transform.localPosition.x, moveText ? -800 : 269,
                    highlight3dDragLabel.transform.localPosition.z);
                highlight3dDragLabelFlipped.transform.localPosition = new Vector3(highlight3dDragLabelFlipped.transform.localPosition.x, moveText ? -800 : 269,
                    highlight3dDragLabelFlipped.transform.localPosition.z);
                highlight = highlight3d;
            }
            else
            {
                if (highlightUi == null)
                {
                    // First use creates the UI highlight under the target; later calls move the
                    // same instance.
                    highlightUi = Instantiate(highlightUiPrefab, h.highlightTrans);
                }
                else
                {
                    // Stops the endless pulse that HighlightShape may have started on this object.
                    highlightUi.transform.DOKill();
                    highlightUi.transform.parent = h.highlightTrans;
                }

                highlightUi.transform.localRotation = Quaternion.identity;
                highlightUi.transform.localPosition = Vector3.zero;
              
                highlight = highlightUi;
            }

            if (highlightUi)
            {
                // The UI highlight stays visible only for a plain 2D target without an override.
                highlightUi.SetActive(!h.in3d && h.highlightOverride == null);
            }

            highlight3d.gameObject.SetActive(h.in3d);

            if (highlight != null)
            {
                highlight.transform.DOKill();
                GameObject obTap = highlight.GetChildByName("tap");
                GameObject obDrag = highlight.GetChildByName("drag");

                // The tap and drag children are toggled only if the chosen visual has both.
                if (obTap && obDrag)
                {
                    obTap.SetActive(tap);
                    obDrag.SetActive(!tap);
                }
            }

            // Clearing the shape id lets a later HighlightShape for the same mesh run again.
            _currentShapeHighlight = "";
            _currentHighlight = h;
        }

        private void Reset()
        {
            if (_highlightOverride != null)
            {
                _highlightOverride.SetActive(false);
                _highlightOverride = null;
            }
        }

        /// <summary>
        /// Points the UI highlight at a shape in the asset grid and pulses its scale toward 0.9
        /// over one second and back, repeating without end. Hides the override, 3D and hand
        /// visuals, and clears _currentHighlight so the next Highlight call is not skipped. If the
        /// grid has no such shape, the UI highlight is hidden and the previous shape id is kept.
        /// </summary>
        public void HighlightShape(string meshId)
        {
            if (_currentShapeHighlight == meshId)
            {
                return; //already highlighted
            }

            Reset();

            OnDragShape s = PopulateAssets.Instance.GetShapeFromGrid(meshId);
            if (s != null)
            {
                if (highlightUi == null)
                {
                    highlightUi = Instantiate(highlightUiPrefab, s.transform.parent);
                }

                highlightUi.transform.DOKill();
                highlightUi.transform.parent = s.transform.parent;
                highlightUi.transform.localRotation = Quaternion.identity;
                highlightUi.transform.localPosition = Vector3.zero;
                highlightUi.transform.DOScale(0.9f, 1f).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Yoyo);

                _currentShapeHighlight = meshId;
            }

            if (_highlightOverride != null)
            {
                _highlightOverride.SetActive(false);
                _highlightOverride = null;
            }

            highlightShape3d.SetActive(false);

            if (highlightUi != null)
            {
                highlightUi.SetActive(s != null);
            }
            highlight3d.gameObject.SetActive(false);
            _currentHighlight = null;
        }


        /// <summary>
        /// Hides the other highlight visuals, then places the hand marker on the shape's visible
        /// point. It snaps there if the marker was hidden before this call, or moves part of the
        /// way if it was already showing. Returns false and hides the marker when too few points
        /// are visible. The step uses Time.deltaTime, so each call advances by one frame's time.
        /// </summary>
        public bool HighlightShape3D(GameObject shape)
        {
            highlight3d.SetActive(false);
            
            if (highlightUi)
            {
                highlightUi.SetActive(false);
            }

            if (_highlightOverride)
            {
                _highlightOverride.SetActive(false);
            }

            _currentHighlight = null;

            // Captured before the marker is activated below, so it still tells whether this is the
            // first call after a hide.
            bool wasShapeHighlightActive = highlightShape3d.activeSelf;

            if (highlightShape3d.activeSelf == false)
            {
                highlightShape3d.SetActive(true);
            }

            Vector3? targetHandPos = GetScreenPosOfShapeToSelect(shape);

            if (targetHandPos != null)
            {
                // if it was off screen before, just snap to it
                if (wasShapeHighlightActive == false)
                {
                    highlightShape3d.transform.localPosition = (Vector3) targetHandPos;
                    highlightShape3d.SetActive(true);
                
                }
                else
                {
                    // The step grows with distance: 12 times 1/60 times 100 units is 20 units at
                    // 60 frames per second, so the gap shrinks by the same fraction each call.
                    float speed = Time.deltaTime * handTweenSpeed * Vector3.Distance(highlightShape3d.transform.localPosition, (Vector3)targetHandPos);
                    highlightShape3d.transform.localPosition = Vector3.MoveTowards(highlightShape3d.transform.localPosition,
                        targetHandPos.GetValueOrDefault(), speed);
                }
            }
            else
            {
                if (highlightShape3d.activeSelf == true)
                {
                    highlightShape3d.SetActive(false);
                }
            }

            return targetHandPos != null;
        }

        /// <summary>
        /// Samples the middle of the shape plus a 5 by 5 grid over its camera-space box and
        /// raycasts to each from the editor shapes camera. It keeps samples whose first hit is the
        /// target, a shape with the same shapeID, or one in the same non-empty group. Kept points
        /// are scaled to a 768-unit screen height. With at least minimumHitPointsForTap hits it
        /// returns the kept sample nearest their average; otherwise null.
        /// </summary>
        public Vector3? GetScreenPosOfShapeToSelect(GameObject targetShape) //returns a screen position point on the shape that's visible with no other shapes in front of it
        {
            ViewShape vs = targetShape.GetComponent<ViewShape>();
            Bounds bounds = vs.meshForDisplay.bounds;
            Vector3 center = targetShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center);
            // Only objects on the Shapes layer can block or satisfy the rays, the layer
            // HeroPart.UpdateTexture moves editor hero parts onto.
            int layerMask = 1 << LayerMask.NameToLayer("Shapes");
            
            Vector3? result = null; 
            
            Bounds shapeBounds = vs.meshForDisplay.bounds;
            // Maps shape-local points straight into camera-local space, so the box built below is
            // aligned with the camera's axes.
            Matrix4x4 shapeToCam =
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.worldToLocalMatrix *
                vs.transform.localToWorldMatrix;
            // Encapsulating all eight corners of the local bounds gives a camera-space box that
            // contains the shape's bounds however it is rotated.
            Bounds worldBounds = new Bounds(shapeToCam.MultiplyPoint(shapeBounds.center), Vector3.zero);
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + shapeBounds.extents));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center - shapeBounds.extents));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + new Vector3(-shapeBounds.extents.x, shapeBounds.extents.y, shapeBounds.extents.z)));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + new Vector3(-shapeBounds.extents.x, shapeBounds.extents.y, -shapeBounds.extents.z)));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + new Vector3(-shapeBounds.extents.x, -shapeBounds.extents.y, shapeBounds.extents.z)));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + new Vector3(shapeBounds.extents.x, -shapeBounds.extents.y, shapeBounds.extents.z)));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + new Vector3(shapeBounds.extents.x, -shapeBounds.extents.y, -shapeBounds.extents.z)));
            worldBounds.Encapsulate(shapeToCam.MultiplyPoint(shapeBounds.center + new Vector3(shapeBounds.extents.x, shapeBounds.extents.y, -shapeBounds.extents.z)));
            
            List<Vector3> screenPositions = new List<Vector3>();
            
            int nunPoints = 5;
            // gridHeightWrldSp holds the box's x size and gridWidthWrldSp its y size.
            float gridHeightWrldSp = worldBounds.size.x;
            float gridWidthWrldSp = worldBounds.size.y;
            // center is the world-space middle of the mesh bounds and is tested along with the
            // grid, giving 26 samples in all.
            screenPositions.Add(center);
            // With 5 points the spacing is a quarter of the size: a box 2 wide gives x offsets -1,
            // -0.5, 0, 0.5 and 1 from its centre, and rows run from top to bottom.
            float lerpX = gridHeightWrldSp / (nunPoints - 1);
            float lerpY = gridWidthWrldSp / (nunPoints - 1);
            for (int y = 0; y < nunPoints; y++)
            {
                for (int x = 0; x < nunPoints; x++)
                {
                    // Points lie on the plane at the box centre's depth and are converted back to
                    // world space for the rays.
                    var local = new Vector3(worldBounds.center.x + (lerpX * x) - (0.5f * gridHeightWrldSp),
                        worldBounds.center.y + (-lerpY * y) + (0.5f * gridWidthWrldSp), worldBounds.center.z);
                    var worldPoint = ReferenceManagerSplash.Instance.editorShapesCamera.transform.localToWorldMatrix.MultiplyPoint(local);
                    screenPositions.Add(worldPoint);
                }
            }

            List<Vector3> outScreenPos = new List<Vector3>();
            
            for (int i = 0; i < screenPositions.Count; i++)
            {
                RaycastHit hit;
                var direction = screenPositions[i] - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                // Rays reach at most 1000 units; a sample whose first hit is some other shape is
                // hidden behind it and is dropped.
                if (Physics.Raycast(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position, direction, out hit, 1000, layerMask))
                {
                    bool targetAndHitSameGroup = !string.IsNullOrEmpty(vs.dataModelShape.modelBase.groupUID) && vs.dataModelShape.modelBase.groupUID == hit.transform.gameObject.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;
                    bool hitIsTarget = hit.transform.gameObject == targetShape;
                    ViewShape hitViewShape = targetShape.GetComponent<ViewShape>();
                    ViewShape targetViewShape = hit.transform.gameObject.GetComponent<ViewShape>();

                    bool targetAndHitAreSameShape = (hitViewShape && targetViewShape ? hitViewShape.dataModelShape.modelBase.shapeID == targetViewShape.dataModelShape.modelBase.shapeID : false); //sometimes we're tapping a duplicated shape, it'll be a seperate gameobject but we still want to consider it as target shape, we use the shape ID to work out if it's the same shape, but different gameobject

                    if (hitIsTarget || targetAndHitAreSameShape || targetAndHitSameGroup)
                    {
                        Vector3 screenPos = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(screenPositions[i]);
                        // Scales pixels to a 768-high reference: on a 1536-pixel screen a point at
                        // y 1000 becomes 500.
                        float scaleFactorHeight = 768f / Screen.height;
                        screenPos *= scaleFactorHeight;
                        outScreenPos.Add(screenPos);
                    }
                }
            }

            // sanity check for ridiculous shapes where few points are visible, which causes wild jumping between taps, 
            // instead we just wont highlight that shape as we can see it isn't visible enough for an accurate tap result
            if (outScreenPos.Count >= minimumHitPointsForTap) //if 5x5 = 25 points, 3 is 12%
            {
                Vector3 averageScreenPos = new Vector3(outScreenPos.Average(x => x.x), outScreenPos.Average(x => x.y), outScreenPos.Average(x => x.z));

                float closestValue = float.MaxValue;
                int closestIndex = -1;
                //get the point that's actually closest to the average
                for (int i = 0; i < outScreenPos.Count; i++)
                {
                    float distance = Vector3.Distance(outScreenPos[i], averageScreenPos);
                    if (distance < closestValue)
                    {
                        closestValue = distance;
                        closestIndex = i;
                    }
                }

                // Returns an actual hit sample rather than the mean, which for a hollow or bent
                // shape can fall off the shape.
                result = outScreenPos[closestIndex];
            }

            return result;
        }

        /// <summary>
        /// Hides and flags only when the 3D highlight is currently active, so a second call changes
        /// nothing.
        /// </summary>
        public void Hide3DHighlightTemporarily()
        {
            if (highlight3d != null && highlight3d.gameObject.activeSelf)
            {
                _highlight3dHiddenTemporarily = true;
                highlight3d.SetActive(false);
            }
        }

        /// <summary>
        /// Restores only what Hide3DHighlightTemporarily hid, then clears the flag.
        /// </summary>
        public void ShowTemporarilyHidden3DHighlight()
        {
            if (_highlight3dHiddenTemporarily)
            {
                _highlight3dHiddenTemporarily = false;
                if (highlight3d != null)
                {
                    highlight3d.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Destroys the UI instance so the next Highlight or HighlightShape creates a new one, and
        /// hides the 3D and hand visuals. It also clears all tracking so no later call is skipped
        /// as already highlighted.
        /// </summary>
        public void HideHighlight()
        {
            Reset();

            if (highlightUi)
            {
                Destroy(highlightUi);
                highlightUi = null;
            }
        
            highlight3d.gameObject.SetActive(false);
            highlightShape3d.SetActive(false);
            _currentHighlight = null;
            _currentShapeHighlight = "";
            _highlight3dHiddenTemporarily = false;
        }
    }
}
