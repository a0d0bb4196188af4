/*
 * Serializable data describing scripted tutorials: each PopupTutorial holds its root panel,
 * start/next/complete callbacks, flags for which editor and camera controls to lock, and an
 * ordered list of Steps, each naming a panel, the buttons to highlight and where the skip button
 * sits.
 */
namespace CyneRa.Legacy
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Serializable lets Unity show and save these fields in the inspector as part of the owning
    /// component.
    /// </summary>
    [System.Serializable]
    public class Step
    {
        public GameObject panel;
        public GameObject[] buttonsToHighlight;
        public Transform skipButtonRoot;
    }

    [System.Serializable]
    public class PopupTutorial
    {
        public GameObject rootPanel;
        public string name;
        public EventDelegate onStart;
        public EventDelegate onNext;
        public EventDelegate onComplete;
        public bool requiresOverlay = false;
        public bool hideShapeControls = false;
        public bool lockMovement = false;
        public bool lockCameraOrbit = false;
        public bool lockCameraZoom = false;
        public bool lockCameraRotate = false;
        public bool lockCameraPan = false;
        public bool lockResetCamera = false;
        public bool lockZoomToShape = false;
        public bool unlocked = false;
        public Challenge challenge;
        public List<Step> steps = new List<Step>();
        public List<string> showControls = new List<string>();
        public List<int> lockShapeIds = new List<int>();
    }

}
