using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ProBuilder;

namespace Sketch.MeshEditor
{
    /// <summary>
    /// Used to flag a mesh as "selected".
    /// </summary>
    static class Selection
    {
        /// <summary>
        /// A set, so each mesh is held at most once and order is not kept.
        /// </summary>
        static HashSet<ProBuilderMesh> s_Selection = new HashSet<ProBuilderMesh>();

        /// <summary>
        /// Add a <see cref="ProBuilderMesh"/> to the list of objects considered part of the sketch input set.
        /// </summary>
        /// <returns>True when mesh is added to selection, false if mesh is already in selection.</returns>
        public static bool Add(ProBuilderMesh mesh)
        {
            // Null is refused here because a null entry would be handed out by meshes.
            if (mesh == null)
                throw new ArgumentNullException("mesh");

            return s_Selection.Add(mesh);
        }

        /// <summary>
        /// Remove a <see cref="ProBuilderMesh"/> from the list of objects considered part of the input set.
        /// </summary>
        public static void Remove(ProBuilderMesh mesh)
        {
            if (mesh == null)
                throw new ArgumentNullException("mesh");

            // Removing a mesh that is not selected is a no-op, not an error.
            if (s_Selection.Contains(mesh))
                s_Selection.Remove(mesh);
        }

        public static bool Contains(ProBuilderMesh mesh)
        {
            return s_Selection.Contains(mesh);
        }

        public static void Clear()
        {
            s_Selection.Clear();
        }

        /// <summary>
        /// This is the live set, not a copy: adding or removing while enumerating it throws.
        /// </summary>
        public static IEnumerable<ProBuilderMesh> meshes
        {
            get { return s_Selection; }
        }
    }
}
