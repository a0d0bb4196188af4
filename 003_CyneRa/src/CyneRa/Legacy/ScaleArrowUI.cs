/*
 * Draws four arrow buttons around the current shape selection, each of which grows the selection
 * by one step along one axis. Awake binds every button's click to OnClickArrowButton. That method
 * records an undo entry, reads the selection's bounds size on the world axis its direction maps
 * to, and asks ShapeManager to scale that edge to the size plus the step. UpdateArrowPosition
 * first calls UpdateArrowRotation, then places the buttons from the four corner icons,
 * ShapeManager's control axes and its control scaler. UpdateArrowColor, HideOtherArrows and
 * ResetArrows set tint and visibility, and all shared selection state is read from the
 * ShapeManager singleton.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ScaleArrowUI : SceneUIBase
    {
        /// <summary>
        /// UpdateArrowColor tints these arrays: top and bot take the vertical colour, left and
        /// right take the horizontal colour.
        /// </summary>
        public UISprite[] topArrowSprites;
        public UISprite[] botArrowSprites;
        public UISprite[] leftArrowSprites;
        public UISprite[] rightArrowSprites;
        /// <summary>
        /// This is how far each arrow sits out from its edge midpoint, multiplied by
        /// ShapeManager.currentControlScaler; for example, a gap of 1 and a scaler of 0.5 puts it
        /// 0.5 units out.
        /// </summary>
        public float gapValue = 1;
        /// <summary>
        /// This is the amount added to the selection's size on each click, stored in _moveUnit.
        /// </summary>
        public float CurrentStepLength
        {
            get
            {
                return _moveUnit;
            }
            set
            {
                _moveUnit = value;
            }
        }

        float _moveUnit = 1;
        /// <summary>
        /// These buttons are assigned in the inspector, and Awake and the layout methods
        /// dereference them without checks.
        /// </summary>
        [SerializeField] UIButtonSelectable _topArrowButton;
        [SerializeField] UIButtonSelectable _botArrowButton;
        [SerializeField] UIButtonSelectable _leftArrowButton;
        [SerializeField] UIButtonSelectable _rightArrowButton;

        private void Awake()
        {
            // EventDelegate.Set replaces the click list rather than adding to it, so each button
            // calls exactly one handler.
            EventDelegate.Set(_leftArrowButton.onClick, () => OnClickArrowButton(MoveDirectionType.Left));
            EventDelegate.Set(_rightArrowButton.onClick, () => OnClickArrowButton(MoveDirectionType.Right));
            EventDelegate.Set(_topArrowButton.onClick, () => OnClickArrowButton(MoveDirectionType.Up));
            EventDelegate.Set(_botArrowButton.onClick, () => OnClickArrowButton(MoveDirectionType.Down));
        }

        void OnClickArrowButton(MoveDirectionType moveDirectionType)
        {
            // The undo snapshot is taken before the scale changes, so undo returns the shape to
            // its size before the click.
            ShapeManager.Instance.AddSelectedAndChildrenToUndo(DataModel.UndoRedoType.Scale, DataModel.PrecisionType.Milli);
            switch (moveDirectionType)
            {
                case MoveDirectionType.Up:
                case MoveDirectionType.Down:
                    // This picks the bounds axis the up control vector lies along, testing y, then
                    // x, then falling back to z; for example, up = (0,0,1) makes the cached value
                    // currentSelectionBounds.size.z.
                    if (ShapeManager.Instance.selectionControlsUpNormalised.y != 0)
                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.y;
                    else if (ShapeManager.Instance.selectionControlsUpNormalised.x != 0)
                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.x;
                    else ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.z;
                    break;
                case MoveDirectionType.Left:
                case MoveDirectionType.Right:
                    // The right control vector is mapped the same way, but x is tested first, then
                    // y, then z.
                    if (ShapeManager.Instance.selectionControlsRightNormalised.x != 0)
                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.x;
                    else if (ShapeManager.Instance.selectionControlsRightNormalised.y != 0)
                        ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.y;
                    else ShapeManager.Instance.CachedOriginScaleValue = ShapeManager.Instance.currentSelectionBounds.size.z;
                    break;
            }
            // The target is an absolute size, not a delta; for example, a cached size of 2.0 and a
            // step of 1 passes 3.0 together with the clicked direction.
            ShapeManager.Instance.ScaleShapeByEdge(_moveUnit + ShapeManager.Instance.CachedOriginScaleValue, moveDirectionType);
        }

        public void UpdateArrowPosition()
        {
            // The move, rotate, scale and menu icons serve as the selection's corners; each arrow
            // sits at the midpoint of two of them.
            var topLeftPosition = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MoveIcon].transform.position;
            var topRightPosition = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].transform.position;
            var botRightPosition = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.ScaleIcon].transform.position;
            var botLeftPosition = ShapeManager.Instance.cachedShapeUIs[ShapeUIType.MenuIcon].transform.position;
            // Rotation is set before position because the local branch below offsets along each
            // button's transform.up.
            UpdateArrowRotation();
            if (ShapeManager.Instance.IsGlobalPosition)
            {
                // For example, with bottom-left at (0,0,0), bottom-right at (2,0,0), up (0,1,0), a
                // gap of 1 and a scaler of 0.5, the top arrow lands at (1,0.5,0).
                _topArrowButton.transform.position =
                (botLeftPosition + botRightPosition) / 2 +
                ShapeManager.Instance.selectionControlsUpNormalised * gapValue * ShapeManager.Instance.currentControlScaler;
                _botArrowButton.transform.position =
                (topLeftPosition + topRightPosition) / 2 -
                ShapeManager.Instance.selectionControlsUpNormalised * gapValue * ShapeManager.Instance.currentControlScaler;
                _leftArrowButton.transform.position =
                (botLeftPosition + topLeftPosition) / 2 -
                ShapeManager.Instance.selectionControlsRightNormalised * gapValue * ShapeManager.Instance.currentControlScaler;
                _rightArrowButton.transform.position =
                (botRightPosition + topRightPosition) / 2 +
                ShapeManager.Instance.selectionControlsRightNormalised * gapValue * ShapeManager.Instance.currentControlScaler;
            }
            else
            {
                // In this branch each offset runs along the button's own up axis, as fixed by the
                // local angles in UpdateArrowRotation.
                _topArrowButton.transform.position =
                (botLeftPosition + botRightPosition) / 2 +
                _topArrowButton.transform.up * gapValue * ShapeManager.Instance.currentControlScaler;
                _botArrowButton.transform.position =
                (topLeftPosition + topRightPosition) / 2 -
                _botArrowButton.transform.up * gapValue * ShapeManager.Instance.currentControlScaler;
                _leftArrowButton.transform.position =
                (botLeftPosition + topLeftPosition) / 2 +
                _leftArrowButton.transform.up * gapValue * ShapeManager.Instance.currentControlScaler;
                _rightArrowButton.transform.position =
                (botRightPosition + topRightPosition) / 2 -
                _rightArrowButton.transform.up * gapValue * ShapeManager.Instance.currentControlScaler;
            }
        }

        void UpdateArrowRotation()
        {
            if (ShapeManager.Instance.IsGlobalPosition)
            {
                // Each arrow faces the forward control axis, with the right or up axis as its roll
                // hint, composed with the selection's world rotation; bot uses the negated right
                // axis.
                _topArrowButton.transform.rotation =
ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsRightNormalised);
                _botArrowButton.transform.rotation =
ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, -ShapeManager.Instance.selectionControlsRightNormalised);
                _leftArrowButton.transform.rotation =
ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised);
                _rightArrowButton.transform.rotation =
ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised);
            }
            else
            {
                // Local angles are fixed here: the vertical pair stays unrotated and the
                // horizontal pair turns 90 degrees about z.
                _topArrowButton.transform.localEulerAngles = new Vector3(0, 0, 0);
                _botArrowButton.transform.localEulerAngles = new Vector3(0, 0, 0);
                _leftArrowButton.transform.localEulerAngles = new Vector3(0, 0, 90);
                _rightArrowButton.transform.localEulerAngles = new Vector3(0, 0, 90);
            }
        }
        /// <summary>
        /// The colours come from DimensionsManager's cache each call, so call this again after
        /// those colours change; an empty array is simply skipped.
        /// </summary>
        public void UpdateArrowColor()
        {
            foreach (var item in topArrowSprites)
            {
                item.color = DimensionsManager.Instance.CachedVerticalColor;
            }

            foreach (var item in botArrowSprites)
            {
                item.color = DimensionsManager.Instance.CachedVerticalColor;
            }

            foreach (var item in leftArrowSprites)
            {
                item.color = DimensionsManager.Instance.CachedHorizontalColor;
            }

            foreach (var item in rightArrowSprites)
            {
                item.color = DimensionsManager.Instance.CachedHorizontalColor;
            }
        }

        /// <summary>
        /// Only the three arrows other than moveTo are deactivated, and the chosen arrow keeps its
        /// current state; ResetArrows brings all four back.
        /// </summary>
        public void HideOtherArrows(MoveDirectionType moveTo)
        {
            switch (moveTo)
            {
                case MoveDirectionType.Up:
                    _botArrowButton.gameObject.SetActive(false);
                    _leftArrowButton.gameObject.SetActive(false);
                    _rightArrowButton.gameObject.SetActive(false);
                    break;
                case MoveDirectionType.Down:
                    _topArrowButton.gameObject.SetActive(false);
                    _leftArrowButton.gameObject.SetActive(false);
                    _rightArrowButton.gameObject.SetActive(false);
                    break;
                case MoveDirectionType.Left:
                    _topArrowButton.gameObject.SetActive(false);
                    _botArrowButton.gameObject.SetActive(false);
                    _rightArrowButton.gameObject.SetActive(false);
                    break;
                case MoveDirectionType.Right:
                    _topArrowButton.gameObject.SetActive(false);
                    _botArrowButton.gameObject.SetActive(false);
                    _leftArrowButton.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// All four arrows are reactivated regardless of which ones HideOtherArrows turned off.
        /// </summary>
        public void ResetArrows()
        {
            _topArrowButton.gameObject.SetActive(true);
            _botArrowButton.gameObject.SetActive(true);
            _leftArrowButton.gameObject.SetActive(true);
            _rightArrowButton.gameObject.SetActive(true);
        }
    }
}
