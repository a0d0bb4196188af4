/*
 * Keeps the renderers and custom prepasses to outline, each in its own list without duplicates or
 * nulls. Every add or remove with a non-null array ends in RecreateCommandBuffer. That call drops
 * destroyed renderers and bumps CommandBufferVersion, so the version counts rebuilds.
 */
using System.Collections.Generic;
using Battlehub.RTCommon;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.RuntimeEditor
{
    /// <summary>
    /// The outline effect the outline manager puts on its camera: keeps the renderers and custom
    /// prepasses to outline. Drawing the outline is rendering, which does nothing here; rebuilding
    /// the command buffer counts the rebuilds.
    /// </summary>
    public class PlanetRTEOutlineEffect : MonoBehaviour
    {
        private readonly List<Renderer> _renderers = new List<Renderer>();
        private readonly List<ICustomOutlinePrepass> _customRenderers = new List<ICustomOutlinePrepass>();

        public IReadOnlyList<Renderer> Renderers => _renderers;
        public IReadOnlyList<ICustomOutlinePrepass> CustomRenderers => _customRenderers;
        /// <summary>
        /// Starts at 0 and rises by one per RecreateCommandBuffer call. Adding an empty array still
        /// counts as a rebuild.
        /// </summary>
        public int CommandBufferVersion { get; private set; }

        public bool ContainsRenderer(Renderer renderer)
        {
            return _renderers.Contains(renderer);
        }

        public void AddRenderers(Renderer[] renderers)
        {
            // A null array returns before the rebuild, so the version stays unchanged.
            if (renderers == null) return;
            foreach (Renderer renderer in renderers)
            {
                if (renderer != null && !_renderers.Contains(renderer)) _renderers.Add(renderer);
            }
            RecreateCommandBuffer();
        }

        public void RemoveRenderers(Renderer[] renderers)
        {
            if (renderers == null) return;
            // Removing a renderer that is not in the list does nothing, but the rebuild still
            // runs.
            foreach (Renderer renderer in renderers) _renderers.Remove(renderer);
            RecreateCommandBuffer();
        }

        public void AddRenderers(ICustomOutlinePrepass[] renderers)
        {
            if (renderers == null) return;
            foreach (ICustomOutlinePrepass renderer in renderers)
            {
                if (renderer != null && !_customRenderers.Contains(renderer)) _customRenderers.Add(renderer);
            }
            RecreateCommandBuffer();
        }

        public void RemoveRenderers(ICustomOutlinePrepass[] renderers)
        {
            if (renderers == null) return;
            foreach (ICustomOutlinePrepass renderer in renderers) _customRenderers.Remove(renderer);
            RecreateCommandBuffer();
        }

        public void RecreateCommandBuffer()
        {
            // Unity's overloaded == also treats destroyed renderers as null, so they are purged
            // here. The custom prepass list gets no such purge.
            _renderers.RemoveAll(r => r == null);
            CommandBufferVersion++;
        }
    }
}
