/*
 * Loads a design by uid onto this GameObject's ShapeCanvas and reports progress through a State
 * value. DisplayDesign looks the design up in DesignManager, then in the MakerAssets cache, or
 * else starts a preview request, and sets the state to Loading. Update polls once per frame until
 * the design has shapes, then starts the LoadDesign coroutine and moves to Filling; HeroCostume
 * designs go to Filling without LoadDesign. LoadDesign fills the canvas, waits for meshes,
 * measures vertex bounds, optionally rescales, and sets Ready. The static loadingIds list is
 * shared by all displays, and a serialized snapshot taken before filling lets
 * ResetDesignDataWithCachedCopy restore the design.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
  public class DesignDisplay : MonoBehaviour
  {
    public delegate void DesignLoadCallback(GameObject gobj);

    public enum State
    {
      Unassigned,
      Loading,
      Filling,
      Ready,
      Failed,
      Activated,
      Deactivated,
      ItemToBuild,
      // A display with no design yet (the rocket polls for it): Unassigned.
      Idle = Unassigned
    }

    /// <summary>
    /// Frame counter: while the design is missing or has no shapes, Update asks DesignManager again
    /// only once every 60 frames.
    /// </summary>
    private int scanTimeout = 60;

    /// <summary>
    /// Counts scans rather than frames, and only scans that send no data request count down, so at
    /// 60 frames per scan the display fails after about 1200 frames of waiting.
    /// </summary>
    private int loadTimeout = 20;

    internal DesignInfo displayedDesign;

    internal string displayUid = "";

    private int layer = -1;

    internal DesignInfo editCanvasSaveInfo;

    public bool collisionEnabled = true;

    public bool autoScale;

    public bool correctForRotation;

    public DataModelMesh relatedMesh;

    public ShapeCanvas canv;

    public bool planetDesign;

    /// <summary>
    /// Shared by every display: DisplayDesign adds the uid, and SetState or the end of LoadDesign
    /// removes it.
    /// </summary>
    public static List<string> loadingIds = new List<string>();

    private float _addShapeTimeout;

    private Bounds _bounds;

    /// <summary>
    /// Holds displayedDesign.Serialize() from just before LoadDesign starts; null means there is
    /// nothing to restore.
    /// </summary>
    private byte[] _savedSerializedDesignData;

    public State state;

    private bool sentDataReq;

    private DesignLoadCallback loadCompleteCallback;

    public Bounds GetBounds()
    {
      return _bounds;
    }

    /// <summary>
    /// Restores the design object to the data it held when filling began before this display drops
    /// its reference and clears the canvas history and shapes.
    /// </summary>
    public void CleanUpAndReset()
    {
      ResetDesignDataWithCachedCopy();
      state = State.Unassigned;
      sentDataReq = false;
      displayedDesign = null;
      displayUid = "";
      if (canv != null)
      {
        canv.undoStates.Clear();
        canv.redoStates.Clear();
        canv.ClearCanvasShapes();
      }
      else
      {
        Debug.LogWarning("Display on " + gameObject.name + " didn't have a canvas?");
      }
    }

    public void SyncSerializedDesigndataWithLatest()
    {
      if (displayedDesign != null)
      {
        _savedSerializedDesignData = displayedDesign.Serialize();
      }
      else
      {
        _savedSerializedDesignData = null;
      }
    }

    /// <summary>
    /// Returns false and changes nothing when there is no design or no snapshot.
    /// </summary>
    public bool ResetDesignDataWithCachedCopy()
    {
      if (displayedDesign == null)
      {
        return false;
      }
      if (_savedSerializedDesignData == null)
      {
        return false;
      }
      displayedDesign.Deserialize(_savedSerializedDesignData);
      return true;
    }

    public bool DisplayDesign(string uid, System.DateTime updatedAt, int layer = -1, bool userPopup = false, DesignLoadCallback loadCompleteCallback = null, bool waitForOwnedDesigns = true, bool enableCollision = true)
    {
      collisionEnabled = enableCollision;
      loadTimeout = 20;
      // A load still in progress has its uid removed before the new uid is added. A HeroCostume in
      // Filling is skipped because Update already removed its globalUID when it set Filling.
      if (state == State.Loading || (state == State.Filling && displayedDesign != null && displayedDesign.designType != EnuDesignType.HeroCostume))
      {
        loadingIds.Remove(displayUid);
      }
      loadingIds.Add(uid);
      canv = gameObject.GetComponent<ShapeCanvas>();
      if (canv == null)
      {
        canv = gameObject.AddComponent<ShapeCanvas>();
      }
      canv.designDisplay = this;
      // Shapes from a previously shown design are destroyed; Unity defers Object.Destroy to the
      // end of the frame.
      if (state != State.Unassigned || displayedDesign != null)
      {
        foreach (Transform item in gameObject.transform)
        {
          Transform child = item;
          Object.Destroy(child.gameObject);
        }
      }
      displayUid = uid;
      _savedSerializedDesignData = null;
      displayedDesign = DesignManager.Instance.GetDesign(uid);
      if (displayedDesign == null)
      {
        displayedDesign = MakerAssets.Instance.GetCachedDesign(uid, updatedAt);
      }
      if (loadCompleteCallback != null)
      {
        this.loadCompleteCallback = loadCompleteCallback;
      }
      // The preview is requested only when the design wasn't found and either owned designs aren't
      // pending or the caller chose not to wait; otherwise Update keeps polling DesignManager.
      if (displayedDesign == null && (!HandleSocialEvents.Instance.isWaitingForOwnedDesigns || !waitForOwnedDesigns))
      {
        if (userPopup)
        {
          PopupManager.Instance.loadingPartsForUserPopup.Add(displayUid);
        }
        // Run on DesignManager, so the request keeps going even if this display's object is
        // destroyed.
        DesignManager.Instance.StartCoroutine(SocialManager.Instance.PreviewDesign(displayUid, updatedAt, HandleSocialEvents.Instance.gameObject));
      }
      if (displayedDesign != null)
      {
        canv.SetDesign(displayedDesign);
      }
      // Set to Loading even when the design was found, so Update starts the fill on a later frame.
      state = State.Loading;
      sentDataReq = false;
      this.layer = layer;
      return true;
    }

    private void Update()
    {
      if (state != State.Loading)
      {
        return;
      }
      // A design counts as unavailable when it is null or, unless it is a HeroCostume, has no
      // shapes.
      if (displayedDesign == null || (displayedDesign.designType != EnuDesignType.HeroCostume && displayedDesign.shapeList.Count == 0))
      {
        scanTimeout--;
        if (scanTimeout > 0)
        {
          return;
        }
        displayedDesign = DesignManager.Instance.GetDesign(displayUid);
        scanTimeout = 60;
        // When the design header exists but has no shapes, shape data is requested only once per
        // DisplayDesign call through sentDataReq, and that scan does not use up loadTimeout.
        if (displayedDesign != null && !sentDataReq && !HandleSocialEvents.Instance.isWaitingForOwnedDesigns && displayedDesign.designType != EnuDesignType.HeroCostume && displayedDesign.shapeList.Count == 0)
        {
          sentDataReq = true;
          SocialManager.Instance.GetDesignData(displayUid);
          return;
        }
        loadTimeout--;
        if (loadTimeout <= 0)
        {
          if (SocialManager.Instance.isImageMaker)
          {
            Debug.LogError("Design Display " + displayUid + " design load failed");
          }
          else
          {
            Debug.LogError("Design Display " + displayUid + " design load failed");
          }
          SetState(State.Failed);
        }
      }
      else if (displayedDesign.designType != EnuDesignType.HeroCostume)
      {
        // autoScale displays start from unit scale here, and LoadDesign later sets the final scale
        // from the measured bounds.
        if (autoScale)
        {
          transform.localScale = new Vector3(1f, 1f, 1f);
        }
        if (canv.editCanvasSaveInfo == null)
        {
          canv.SetDesign(displayedDesign);
        }
        // The snapshot is taken now, before LoadDesign builds the canvas, and
        // ResetDesignDataWithCachedCopy restores it later.
        SyncSerializedDesigndataWithLatest();
        // Passing true makes LoadDesign clone the data model shapes after the first fill.
        StartCoroutine(LoadDesign(true));
        state = State.Filling;
      }
      else
      {
        // HeroCostume designs skip LoadDesign: they are only set on the canvas and left in
        // Filling, and this class never sets them to Ready itself.
        if (canv.editCanvasSaveInfo == null)
        {
          canv.SetDesign(displayedDesign);
          if (loadingIds.Contains(displayedDesign.globalUID))
          {
            loadingIds.Remove(displayedDesign.globalUID);
          }
        }
        state = State.Filling;
      }
    }

    private void OnDestroy()
    {
      // Destroying the object during a load still fires the callback with Failed and removes the
      // entry from loadingIds.
      if (state == State.Loading || state == State.Filling)
      {
        SetState(State.Failed);
      }
    }

    public void SetState(State newState)
    {
      state = newState;
      // The callback runs only for Ready or Failed, while removal from loadingIds happens for
      // every state.
      if (loadCompleteCallback != null && (state == State.Ready || state == State.Failed))
      {
        loadCompleteCallback(gameObject);
      }
      if (loadingIds.Contains(displayUid))
      {
        loadingIds.Remove(displayUid);
      }
    }

    private IEnumerator LoadDesign(bool separateDMS = false)
    {
      while (displayedDesign == null)
      {
        yield return null;
      }
      // rocket_flight is paused while the shapes are built and re-enabled before Ready or when the
      // design has gone.
      rocket_flight rocketFlight = GetComponent<rocket_flight>();
      if (rocketFlight != null)
      {
        rocketFlight.enabled = false;
      }
      if (correctForRotation)
      {
        gameObject.transform.localRotation = Quaternion.identity;
      }
      canv.PrepareToLoadDesign(displayedDesign);
      yield return StartCoroutine(canv.FillCanvasAndGoToEditor(gameObject, gameObject, false, editCanvasSaveInfo, collisionEnabled));
      // Each pass waits 0.1 s and decrements the counter, so 200 passes give about 20 seconds.
      // LoadFailed sets it to 0, which fails at the next check because the comparison uses the
      // value before the decrement.
      _addShapeTimeout = 200f;
      while (canv.isWaitingForMissingMeshes)
      {
        yield return new WaitForSeconds(0.1f);
        if (_addShapeTimeout-- <= 0f)
        {
          Debug.LogError("Design display " + displayUid + " timed out waiting for meshes");
          SetState(State.Failed);
          yield break;
        }
      }
      if (displayedDesign == null)
      {
        if (rocketFlight != null)
        {
          rocketFlight.enabled = true;
        }
        yield break;
      }
      canv.SetDesign(displayedDesign);
      if (separateDMS)
      {
        canv.CloneDataModelShapes();
      }
      Vector3 oldPos = gameObject.transform.localPosition;
      Quaternion oldRot = gameObject.transform.localRotation;
      Vector3 oldScale = gameObject.transform.localScale;
      Transform oldParent = gameObject.transform.parent;
      // The object is detached and reset to an identity transform so FillCanvas builds the shapes
      // in unparented unit space; the saved transform is restored afterwards.
      gameObject.transform.SetParent((Transform)null, false);
      gameObject.transform.localRotation = Quaternion.identity;
      gameObject.transform.localPosition = Vector3.zero;
      gameObject.transform.localScale = Vector3.one;
      yield return StartCoroutine(canv.FillCanvas(gameObject, collisionEnabled, editCanvasSaveInfo));
      // An unparented design whose type number is 100 or more counts as failed, and the object is
      // destroyed without restoring its transform.
      if (oldParent == null && displayedDesign != null && (int)displayedDesign.designType >= 100)
      {
        SetState(State.Failed);
        Object.Destroy(gameObject);
        yield break;
      }
      gameObject.transform.localRotation = oldRot;
      gameObject.transform.localPosition = oldPos;
      gameObject.transform.localScale = oldScale;
      gameObject.transform.SetParent(oldParent, false);
      if (displayedDesign == null)
      {
        if (rocketFlight != null)
        {
          rocketFlight.enabled = true;
        }
        yield break;
      }
      if (correctForRotation)
      {
        gameObject.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
      }
      // The extremes start inverted so the first vertex sets both. If no vertex is seen, max.x
      // stays below min.x, and the autoScale check skips rescaling.
      Vector3 minSize = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
      Vector3 maxSize = new Vector3(float.MinValue, float.MinValue, float.MinValue);
      foreach (Transform item in gameObject.transform)
      {
        Transform child = item;
        if (!(child.gameObject.GetComponent<ParticleSystem>() != null))
        {
          GameObject childObject = child.gameObject;
          // A layer above 0 wins; otherwise each shape takes the layer of this display's parent,
          // since the shape's parent is this object.
          if (layer > 0)
          {
            childObject.layer = layer;
          }
          else if (childObject != null && childObject.transform.parent != null && childObject.transform.parent.parent != null)
          {
            childObject.layer = childObject.transform.parent.parent.gameObject.layer;
          }
          ViewShape viewShape = childObject.GetComponent<ViewShape>();
          if (viewShape != null && viewShape.dataModelMesh != null && viewShape.dataModelMesh.vertices != null)
          {
            // Maps shape-local points into this display's local space, so the bounds do not depend
            // on the display's own placement.
            Matrix4x4 shapeToLocal = transform.worldToLocalMatrix * childObject.transform.localToWorldMatrix;
            Vector3[] vertices = viewShape.dataModelMesh.vertices;
            foreach (Vector3 vertex in vertices)
            {
              Vector3 localVertex = shapeToLocal.MultiplyPoint(Vector3.Scale(vertex, viewShape.currentScale));
              for (int j = 0; j < 3; j++)
              {
                if (localVertex[j] > maxSize[j])
                {
                  maxSize[j] = localVertex[j];
                }
                if (localVertex[j] < minSize[j])
                {
                  minSize[j] = localVertex[j];
                }
              }
            }
          }
          if (planetDesign)
          {
            child.tag = "PlanetItem";
          }
        }
      }
      if (autoScale && maxSize.x >= minSize.x)
      {
        Vector3 size = maxSize - minSize;
        // Depth counts as 1/1.2 of its size. For example, size (2, 1, 3) gives max(2, 1, 2.5) =
        // 2.5, so the scale becomes 1.5 / 2.5 = 0.6 on every axis.
        float largestExtent = Mathf.Max(new float[3]
        {
          size.x,
          size.y,
          size.z / 1.2f
        });
        float targetSize = 1.5f;
        transform.localScale = new Vector3(targetSize / largestExtent, targetSize / largestExtent, targetSize / largestExtent);
      }
      if (rocketFlight != null)
      {
        rocketFlight.enabled = true;
      }
      _bounds = new Bounds(0.5f * (maxSize + minSize), maxSize - minSize);
      if (loadCompleteCallback != null)
      {
        // Ready is assigned directly rather than through SetState, so the callback runs only once,
        // here.
        loadCompleteCallback(gameObject);
      }
      if (displayedDesign != null && loadingIds.Contains(displayedDesign.globalUID))
      {
        loadingIds.Remove(displayedDesign.globalUID);
      }
      state = State.Ready;
    }

    public void LoadFailed()
    {
      // Makes the mesh wait loop in LoadDesign end with Failed at its next check.
      _addShapeTimeout = 0f;
    }

    public void RunMatchReplay()
    {
      // The load reason and replay are set before the editor starts, and displayedDesign must not
      // be null here.
      DesignManager.Instance.designLoadReason = DesignManager.DesignLoadReason.matchReplay;
      ReplayManager.Instance.SetupReplay(displayedDesign.globalUID);
      DesignManager.Instance.StartGoToEditor("Create", null, false, displayedDesign.designType);
    }
  }
}
