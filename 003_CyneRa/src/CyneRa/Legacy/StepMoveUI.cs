/*
 * Drives four arrow buttons that nudge the current selection by a fixed step. A click records an
 * undo entry, then picks a world or object axis for the pressed arrow from how the selection
 * controls are oriented. It then asks ShapeManager to move the shape by the step scaled to the
 * canvas. The component also lays the arrows out around the move, rotate, scale and menu icons,
 * turns them to match the controls, colours them by axis and shows the step in millimetres or
 * inches. Most state is read from the ShapeManager and DimensionsManager singletons; only the step
 * length and arrow spacing are held here.
 */
using UnityEngine;

namespace CyneRa.Legacy {
  public class StepMoveUI : SceneUIBase {
    [SerializeField] private UIButtonSelectable _topArrowButton = null;
    [SerializeField] private UIButtonSelectable _botArrowButton = null;
    [SerializeField] private UIButtonSelectable _leftArrowButton = null;
    [SerializeField] private UIButtonSelectable _rightArrowButton = null;

    /// <summary>
    /// Distance of each arrow beyond the midpoint of its two icons, multiplied by
    /// currentControlScaler; with 2 and a scaler of 0.5 the arrow sits 1 world unit out.
    /// </summary>
    public float gapValue = 2f;
    /// <summary>
    /// Recoloured by UpdateArrowColor: top and bottom sprites take the vertical colour, left and
    /// right sprites the horizontal one.
    /// </summary>
    public UISprite[] topArrowSprites;
    public UISprite[] botArrowSprites;
    public UISprite[] leftArrowSprites;
    public UISprite[] rightArrowSprites;
    /// <summary>
    /// Step length per click; UpdateLabelDisplay treats it as millimetres, and PerformMove scales
    /// it by the canvas before moving.
    /// </summary>
    float _moveUnit = 1f;
    public float CurrentStepLength {
      get => _moveUnit;
      set => _moveUnit = value;
    }

    /// <summary>
    /// Wires each button to its direction in code; EventDelegate.Set replaces any click handlers
    /// already on the button, so inspector-assigned handlers do not also run.
    /// </summary>
    void Awake() {
      EventDelegate.Set(_leftArrowButton.onClick, () => {
        OnClickArrowButton(MoveDirectionType.Left);
      });
      EventDelegate.Set(_rightArrowButton.onClick, () => {
        OnClickArrowButton(MoveDirectionType.Right);
      });
      EventDelegate.Set(_topArrowButton.onClick, () => {
        OnClickArrowButton(MoveDirectionType.Up);
      });
      EventDelegate.Set(_botArrowButton.onClick, () => {
        OnClickArrowButton(MoveDirectionType.Down);
      });
    }

    void OnClickArrowButton(MoveDirectionType moveDirectionType) {
      // The undo entry is registered before the move, so it is taken while the selection still has
      // its old position.
      ShapeManager.Instance.AddSelectedAndChildrenToUndo(DataModel.UndoRedoType.Change);
      MoveAlongGivenAxis(moveDirectionType);
    }

    /// <summary>
    /// Picks the axis each of the four arrows moves along. The base axes are the world axes in
    /// global mode or the group king's own axes otherwise; the matching branch then hands signed
    /// axes to PerformMove in the order left, right, up, down.
    /// </summary>
    public void MoveAlongGivenAxis(MoveDirectionType moveDirectionType) {
      GameObject toMove = ShapeManager.Instance.GetGroupKing();
      Vector3 right = ShapeManager.Instance.IsGlobalPosition ? Vector3.right : toMove.transform.right;
      Vector3 forward = ShapeManager.Instance.IsGlobalPosition ? Vector3.forward : toMove.transform.forward;
      Vector3 up = ShapeManager.Instance.IsGlobalPosition ? Vector3.up : toMove.transform.up;

      // The 24 branches cover each forward direction along a world axis paired with each of its
      // four perpendicular ups. Vector3.Equals compares components exactly, so a direction off by
      // rounding matches no branch. Example: forward (0,1,0), up (0,0,-1), right (1,0,0) makes
      // Left move along -right and Up along -forward.
      if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(1, 0, 0))) {
        PerformMove(moveDirectionType, -right, right, -forward, forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, 1))) {
        PerformMove(moveDirectionType, -forward, forward, right, -right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, -1))) {
        PerformMove(moveDirectionType, forward, -forward, -right, right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(-1, 0, 0))) {
        PerformMove(moveDirectionType, right, -right, forward, -forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, 1))) {
        PerformMove(moveDirectionType, -forward, forward, -right, right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(-1, 0, 0))) {
        PerformMove(moveDirectionType, right, -right, -forward, forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, -1))) {
        PerformMove(moveDirectionType, forward, -forward, right, -right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(1, 0, 0))) {
        PerformMove(moveDirectionType, -right, right, forward, -forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 1, 0))) {
        PerformMove(moveDirectionType, -up, up, forward, -forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, -1, 0))) {
        PerformMove(moveDirectionType, up, -up, -forward, forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, 1))) {
        PerformMove(moveDirectionType, -forward, forward, -up, up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, -1))) {
        PerformMove(moveDirectionType, forward, -forward, up, -up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 1, 0))) {
        PerformMove(moveDirectionType, -up, up, -forward, forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, -1))) {
        PerformMove(moveDirectionType, forward, -forward, -up, up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 0, 1))) {
        PerformMove(moveDirectionType, -forward, forward, up, -up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, -1, 0))) {
        PerformMove(moveDirectionType, up, -up, forward, -forward);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 1, 0))) {
        PerformMove(moveDirectionType, -up, up, -right, right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(-1, 0, 0))) {
        PerformMove(moveDirectionType, right, -right, -up, up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(1, 0, 0))) {
        PerformMove(moveDirectionType, -right, right, up, -up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, 1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, -1, 0))) {
        PerformMove(moveDirectionType, up, -up, right, -right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, 1, 0))) {
        PerformMove(moveDirectionType, -up, up, right, -right);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, 1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(-1, 0, 0))) {
        PerformMove(moveDirectionType, right, -right, up, -up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(0, -1, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(1, 0, 0))) {
        PerformMove(moveDirectionType, -right, right, -up, up);
      } else if (Equals(ShapeManager.Instance.selectionControlsForwardNormalised, new Vector3(0, 0, -1)) &&
          Equals(ShapeManager.Instance.selectionControlsUpNormalised, new Vector3(-1, 0, 0)) &&
          Equals(ShapeManager.Instance.selectionControlsRightNormalised, new Vector3(0, -1, 0))) {
        PerformMove(moveDirectionType, up, -up, -right, right);
      } else {
        // Fallback for an orientation outside the table: the error is logged and the move still
        // happens, with left/right on the right axis and up/down on the up axis.
        Debug.LogError($"UnKnown Pattern: ");
        PerformMove(moveDirectionType, -right, right, up, -up);
      }
    }

    public void UpdateLabelDisplay() {
      // Converts millimetres to inches when the imperial system is on, so 25.4 becomes 1.0; the
      // stored step itself stays in millimetres.
      float moveLength = _moveUnit;
      if (DimensionsManager.Instance.UsingImperialSystem) {
        moveLength *= 0.03937008f;
      }
      // Encoding must be on for the [sup] tag in the metric text to be parsed as markup rather
      // than printed.
      uiLabel.supportEncoding = true;
      // Invariant culture keeps a dot as the decimal separator whatever the device locale; the
      // number format strings come from DimensionsManager.
      uiInput.value = DimensionsManager.Instance.UsingImperialSystem
          ? moveLength.ToString(DimensionsManager.Instance.ISDecimalType, System.Globalization.CultureInfo.InvariantCulture) + " \""
          : moveLength.ToString(DimensionsManager.Instance.MetricDecimalType, System.Globalization.CultureInfo.InvariantCulture) + " [sup]mm";
    }
    /// <summary>
    /// Each arrow goes at the midpoint of the two icons on its side, pushed outward by gapValue
    /// times currentControlScaler. Top sits between menu and scale, bottom between move and rotate,
    /// left between menu and move, and right between scale and rotate.
    /// </summary>
    public void UpdateArrowPosition() {
      Vector3 moveIconPos = ShapeManager.Instance.cachedShapeUIs [ShapeUIType.MoveIcon].transform.position;
      Vector3 rotateIconPos = ShapeManager.Instance.cachedShapeUIs [ShapeUIType.RotateIcon].transform.position;
      Vector3 scaleIconPos = ShapeManager.Instance.cachedShapeUIs [ShapeUIType.ScaleIcon].transform.position;
      Vector3 menuIconPos = ShapeManager.Instance.cachedShapeUIs [ShapeUIType.MenuIcon].transform.position;
      // Rotation is set first because the local branch below offsets along each arrow's own right
      // vector, which depends on it.
      UpdateArrowRotation();

      if (ShapeManager.Instance.IsGlobalPosition) {
        _topArrowButton.transform.position = (menuIconPos + scaleIconPos) / 2 + (ShapeManager.Instance.selectionControlsUpNormalised * gapValue * ShapeManager.Instance.currentControlScaler);
        _botArrowButton.transform.position = (moveIconPos + rotateIconPos) / 2 - (ShapeManager.Instance.selectionControlsUpNormalised * gapValue * ShapeManager.Instance.currentControlScaler);
        _leftArrowButton.transform.position = (menuIconPos + moveIconPos) / 2 - (ShapeManager.Instance.selectionControlsRightNormalised * gapValue * ShapeManager.Instance.currentControlScaler);
        _rightArrowButton.transform.position = (scaleIconPos + rotateIconPos) / 2 + (ShapeManager.Instance.selectionControlsRightNormalised * gapValue * ShapeManager.Instance.currentControlScaler);
      } else {
        // With the local angles from UpdateArrowRotation, 270° about z turns the top arrow's right
        // to point down, so subtracting it pushes upward. Likewise the bottom arrow (90°) moves
        // down, left moves left and right moves right, all in the parent's frame.
        _topArrowButton.transform.position = (menuIconPos + scaleIconPos) / 2 - (_topArrowButton.transform.right * gapValue * ShapeManager.Instance.currentControlScaler);
        _botArrowButton.transform.position = (moveIconPos + rotateIconPos) / 2 - (_botArrowButton.transform.right * gapValue * ShapeManager.Instance.currentControlScaler);
        _leftArrowButton.transform.position = (menuIconPos + moveIconPos) / 2 - (_leftArrowButton.transform.right * gapValue * ShapeManager.Instance.currentControlScaler);
        _rightArrowButton.transform.position = (scaleIconPos + rotateIconPos) / 2 + (_rightArrowButton.transform.right * gapValue * ShapeManager.Instance.currentControlScaler);
      }
    }

    /// <summary>
    /// In global mode each arrow looks along the controls' forward with its own up hint, composed
    /// with the selection's world rotation; in local mode fixed z angles relative to the parent are
    /// used.
    /// </summary>
    void UpdateArrowRotation() {
      if (ShapeManager.Instance.IsGlobalPosition) {
        _topArrowButton.transform.rotation = ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsRightNormalised);
        _botArrowButton.transform.rotation = ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, -ShapeManager.Instance.selectionControlsRightNormalised);
        _leftArrowButton.transform.rotation = ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised);
        _rightArrowButton.transform.rotation = ShapeManager.Instance.currentSelectionWorldRotation * Quaternion.LookRotation(ShapeManager.Instance.selectionControlsForwardNormalised, ShapeManager.Instance.selectionControlsUpNormalised); ;
      } else {
        _topArrowButton.transform.localEulerAngles = new Vector3(0, 0, 270);
        _botArrowButton.transform.localEulerAngles = new Vector3(0, 0, 90);
        _leftArrowButton.transform.localEulerAngles = new Vector3(0, 0, 0);
        _rightArrowButton.transform.localEulerAngles = new Vector3(0, 0, 0);
      }
    }
    /// <summary>
    /// Colours are read from DimensionsManager each call, so calling again picks up changed cached
    /// colours.
    /// </summary>
    public void UpdateArrowColor() {
      foreach(var _ in topArrowSprites) {
        _.color = DimensionsManager.Instance.CachedVerticalColor;
      }
      foreach(var _ in botArrowSprites) {
        _.color = DimensionsManager.Instance.CachedVerticalColor;
      }
      foreach(var _ in leftArrowSprites) {
        _.color = DimensionsManager.Instance.CachedHorizontalColor;
      }
      foreach(var _ in rightArrowSprites) {
        _.color = DimensionsManager.Instance.CachedHorizontalColor;
      }
    }
    /// <summary>
    /// Leaves only the arrow for moveTo active; the others stay hidden until ResetArrows turns all
    /// four back on.
    /// </summary>
    public void HideOtherArrows(MoveDirectionType moveTo) {
      switch(moveTo) {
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
    public void ResetArrows() {
      _topArrowButton.gameObject.SetActive(true);
      _botArrowButton.gameObject.SetActive(true);
      _leftArrowButton.gameObject.SetActive(true);
      _rightArrowButton.gameObject.SetActive(true);
    }
    /// <summary>
    /// Parameters are the axes for left, right, up and down, in that order. The move type is set to
    /// OnAxis before moving. Distance is the step times the canvas's world x scale: a 5 mm step on
    /// a canvas scaled 0.01 moves 0.05 world units.
    /// </summary>
    void PerformMove(MoveDirectionType actionType, Vector3 left, Vector3 right, Vector3 up, Vector3 down) {
      DimensionsManager.Instance.CurrentMoveType = DragMoveType.OnAxis;
      switch (actionType) {
        case MoveDirectionType.Left:
            ShapeManager.Instance.MoveShapeOnAxis(_moveUnit * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x, left); break;
        case MoveDirectionType.Right:
          ShapeManager.Instance.MoveShapeOnAxis(_moveUnit * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x, right); break;
        case MoveDirectionType.Up:
          ShapeManager.Instance.MoveShapeOnAxis(_moveUnit * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x, up); break;
        case MoveDirectionType.Down:
          ShapeManager.Instance.MoveShapeOnAxis(_moveUnit * ShapeManager.Instance.shapeCanvas.canvas.transform.lossyScale.x, down); break;
      }
    }
  }
}
