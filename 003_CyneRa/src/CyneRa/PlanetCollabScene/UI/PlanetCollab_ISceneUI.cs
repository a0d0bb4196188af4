using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    /// <summary>
    /// A UI element shown in the scene over a tracked object (name plate, dialog bubble, busy
    /// indicator): the handlers spawn it under its target, give it its data and hide it.
    /// </summary>
    public interface PlanetCollab_ISceneUI
    {
        bool IsValid { get; }
        bool IsSingleton { get; }
        string GetUIType { get; }
        GameObject TrackingParent { get; }
        bool SetData(object data);
        void HideUI(bool instant);
    }
}
