/*
 * Enables a LineRenderer only while a camera sits at height zero looking horizontally, and colours
 * it by the camera's dominant horizontal axis, rechecking every physics step.
 */
using UnityEngine;

namespace Custom.Tool
{
public class SketchPlaneLine : MonoBehaviour
{
    [SerializeField] private Camera _sketchStereoViewCamera;
    [SerializeField] private Camera _visualCamera;

    [SerializeField, Min(0)] private float _showLineThreshold = 0.001f;

    [SerializeField] private LineRenderer _lineRenderer;
    [SerializeField] private Color _xAxisColor = Color.red;
    [SerializeField] private Color _zAxisColor = Color.blue;

    private void Awake()
    {
    }

    void Start()
    {
        HideLine();
    }

    private void OnEnable()
    {
        HideLine();
    }
    private void OnDisable()
    {
        HideLine();
    }

    private void FixedUpdate()
    {
        var a = _sketchStereoViewCamera.transform.forward;
        // Both conditions must hold: with the default threshold, forward.y must be within 0.001 of
        // zero and the camera's y within floating-point tolerance of zero.
        if (Mathf.Abs(a.y) <= _showLineThreshold && Mathf.Approximately(_sketchStereoViewCamera.transform.position.y, 0.0f))
        {
            DisplayLine();
        }
        else
        {
            HideLine();
        }

        // Looking mostly along x, for example forward (1, 0, 0), gives the z-axis colour; ties and
        // z-dominant views give the x-axis colour. The colour is set even while the line is
        // hidden.
        if (Mathf.Abs(a.x) > Mathf.Abs(a.z))
        {
            SetLineColour(this._zAxisColor);
        }
        else
        {
            SetLineColour(this._xAxisColor);
        }

    }

    private void SetLineColour(Color color)
    {
        this._lineRenderer.startColor = color;
        this._lineRenderer.endColor = color;
    }

    private void DisplayLine()
    {
        this._lineRenderer.enabled = true;
    }
    private void HideLine()
    {
        this._lineRenderer.enabled = false;
    }
}
}
