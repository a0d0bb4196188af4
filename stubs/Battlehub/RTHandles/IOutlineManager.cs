// Stand-in for Battlehub.RTHandles.IOutlineManager (Battlehub Runtime Handles): outlines the selected renderers.
using UnityEngine;

namespace Battlehub.RTHandles
{
    public interface IOutlineManager
    {
        bool ContainsRenderer(Renderer renderer);
        void AddRenderers(Renderer[] renderers);
        void RemoveRenderers(Renderer[] renderers);
        void RecreateCommandBuffer();
    }
}
