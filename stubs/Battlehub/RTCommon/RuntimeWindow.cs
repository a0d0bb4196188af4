// Stand-in for Battlehub.RTCommon.RuntimeWindow (Battlehub Runtime Editor): an editor window (the scene view) with its camera and services.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RuntimeWindow : MonoBehaviour
    {
        [SerializeField] Camera m_camera;

        public Camera Camera
        {
            get => m_camera != null ? m_camera : Camera.main;
            set => m_camera = value;
        }

        public IOCContainer IOCContainer { get; } = new IOCContainer();
    }
}
