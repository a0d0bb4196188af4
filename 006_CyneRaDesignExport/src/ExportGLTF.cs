/*
 * Writes a set of Unity objects to a binary glTF file from a coroutine, after adjusting their
 * meshes and materials. The export routine first rewrites texture-coordinate channels to two
 * components on meshes that have any non-2D channel, recalculates normals and bounds, and converts
 * shared material colours to linear while recording the old ones. It then disables enabled skinned
 * mesh renderers while the exporter gathers the scene and re-enables them. It waits for the
 * asynchronous save and restores the recorded colours before reporting any failure.
 */
using System.Collections.Generic;
using System.Linq;
using GLTFast;
using GLTFast.Export;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.DesignExport
{
    public static class ExportGLTF
    {
        /// <summary>
        /// Relies on TexCoord0 through TexCoord7 having consecutive enum values, so a single range
        /// check covers all eight UV channels.
        /// </summary>
        static bool IsTexCoordAttribute(VertexAttribute vertexAttribute)
        {
            return vertexAttribute >= VertexAttribute.TexCoord0 && vertexAttribute <= VertexAttribute.TexCoord7;
        }

        /// <summary>
        /// Turns a channel into the index GetUVs and SetUVs expect. TexCoord3 is three steps after
        /// TexCoord0, so it gives 3.
        /// </summary>
        static int TexCoordAttributeToIndex(VertexAttribute vertexAttribute)
        {
            var vertexAttributeInt = (int)vertexAttribute;
            return vertexAttributeInt - (int)VertexAttribute.TexCoord0;
        }

        /// <summary>
        /// Must be driven as a coroutine, because it yields until the save task ends. The
        /// transforms sequence is enumerated several times, so it has to give the same objects each
        /// time.
        /// </summary>
        public static IEnumerator ExportTransformsGenerator(IEnumerable<Transform> transforms, string filepath)
        {
            // Runs before the scene is added so the exporter sees the repaired meshes. The changes
            // act on shared meshes, so they persist after export and reach every object that
            // shares them; the shared materials' colours are set back once the file is written.
            var materialColors = new Dictionary<Material, Color>();
            FixMeshes(transforms, materialColors);

            // Only the renderers switched off here are returned. Renderers that were already
            // disabled stay disabled afterwards.
            var skinnedMeshRenderers = DisableSkinnedMeshRenderers(transforms);
            
            // Writes a single binary glTF, replaces any existing file at filepath and includes
            // only mesh components.
            var export = new GameObjectExport(
                new ExportSettings()
                {
                    Format = GltfFormat.Binary,
                    FileConflictResolution = FileConflictResolution.Overwrite,
                    ComponentMask = ComponentType.Mesh,
                }
            );

            // The Select is lazy. ToArray materialises it so AddScene gets a fixed array.
            var gameObjects = transforms.Select(transformToExport => transformToExport.gameObject);
            
            export.AddScene(gameObjects.ToArray());
            
            // The renderers stay off only while the scene is added. They are enabled again before
            // the save starts.
            EnableSkinnedMeshRenderers(skinnedMeshRenderers);
            
            var task = export.SaveToFileAndDispose(filepath);
            
            // WaitUntil re-checks the task once per frame, so the frame loop keeps running during
            // the file write.
            yield return new WaitUntil(() => task.IsCompleted);
            // Colours are restored whether the save succeeded, failed or was cancelled.
            foreach (var materialColor in materialColors)
            {
                materialColor.Key.color = materialColor.Value;
            }
            if (task.IsFaulted)
            {
                Debug.LogException(task.Exception);
            }
            else if (task.IsCanceled || !task.Result)
            {
                Debug.LogError("glTF export failed: " + filepath);
            }
        }

        /// <summary>
        /// Searches each transform and all of its descendants, including inactive children.
        /// </summary>
        static IEnumerable<SkinnedMeshRenderer> DisableSkinnedMeshRenderers(IEnumerable<Transform> parentTransforms)
        {
            var enabledSkinnedMeshRenderers = new List<SkinnedMeshRenderer>();
            foreach (var transform in parentTransforms)
            {
                var skinnedMeshRenderers = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
                foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    if (skinnedMeshRenderer.enabled)
                    {
                        enabledSkinnedMeshRenderers.Add(skinnedMeshRenderer);
                        skinnedMeshRenderer.enabled = false;
                    }
                }
            }

            return enabledSkinnedMeshRenderers;
        }

        static void EnableSkinnedMeshRenderers(IEnumerable<SkinnedMeshRenderer> skinnedMeshRenderers)
        {
            foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
            {
                skinnedMeshRenderer.enabled = true;
            }
        }

        /// <summary>
        /// Collects every MeshFilter under each transform. Nested transforms can yield the same
        /// filter twice, and no duplicates are removed.
        /// </summary>
        static List<MeshFilter> GetUniqueMeshFiltersInChildren(IEnumerable<Transform> parentTransforms)
        {
            var meshFilters = new List<MeshFilter>();
            foreach (var transform in parentTransforms)
            {
                var meshFiltersInChild = transform.GetComponentsInChildren<MeshFilter>();

                foreach (var meshFilter in meshFiltersInChild)
                {
                    meshFilters.Add(meshFilter);
                }
            }
            
            return meshFilters;
        }


        static void ValidateMeshesDebug(IEnumerable<Transform> parentTransforms)
        {
            var meshFilters = GetUniqueMeshFiltersInChildren(parentTransforms);
            foreach (var meshFilter in meshFilters)
            {
                ValidateMeshDebug(meshFilter.sharedMesh);
            }
        }

        static void ValidateMeshDebug(Mesh mesh)
        {
            var vertexAttributes = mesh.GetVertexAttributes();

            foreach (var vertexAttribute in vertexAttributes)
            {
            }
            
            var normals = mesh.normals;
            
            foreach (var normalVector in normals)
            {
                var normalMagnitude = normalVector.magnitude;
            }
        }


        
        /// <summary>
        /// Corrects mesh layout to be consistent with the GLTF spec and proper for most other programs editing the output mesh.
        /// </summary>
        static void FixMeshes(IEnumerable<Transform> transforms, Dictionary<Material, Color> materialColors)
        {
            var meshFilters = GetUniqueMeshFiltersInChildren(transforms);
            foreach (var meshFilter in meshFilters)
            {
                FixMesh(meshFilter, materialColors);
            }
        }

        /// <summary>
        /// Filters that have no shared mesh are skipped. Colours are converted only for materials
        /// on a MeshRenderer attached to the same GameObject.
        /// </summary>
        static void FixMesh(MeshFilter meshFilter, Dictionary<Material, Color> materialColors)
        {
            var mesh = meshFilter.sharedMesh;

            if (mesh == null)
            {
                return;
            }
            
            // The UV rewrite runs only when at least one texture-coordinate channel is not
            // two-dimensional. When it does run, every channel is rewritten.
            var meshAttributesGood = MeshTextureAttributesGood(mesh);
            if (!meshAttributesGood)
            {
                FixMeshUVs(mesh);    
            }
            
            // Any normals already stored in the mesh are replaced with ones computed from its
            // triangles.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            
            var meshRenderer = meshFilter.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Each shared material colour is converted to linear once, its own colour kept in
                // materialColors to be set back after the export.
                foreach (var material in meshRenderer.sharedMaterials)
                {
                    if (!materialColors.TryAdd(material, material.color))
                    {
                        continue;
                    }
                    // Converts the colour from gamma to linear space. For example, a sRGB
                    // component of 0.5 becomes about 0.214.
                    var linearColor = material.color.linear;
                    material.color = linearColor;
                }
            }
        }
        
        /// <summary>
        /// Returns false as soon as any UV channel has one, three or four components. A mesh with
        /// no UV channels passes.
        /// </summary>
        static bool MeshTextureAttributesGood(Mesh mesh)
        {
            var vertexAttributes = mesh.GetVertexAttributes();

            foreach (var vertexAttribute in vertexAttributes)
            {
                var isTexCoordAttribute = IsTexCoordAttribute(vertexAttribute.attribute);
                if (isTexCoordAttribute && vertexAttribute.dimension != 2)
                {
                    return false;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// The attribute array is read once before any change, so rewriting channels does not
        /// affect the loop.
        /// </summary>
        static void FixMeshUVs(Mesh mesh)
        {
            var vertexAttributes = mesh.GetVertexAttributes();

            foreach (var vertexAttribute in vertexAttributes)
            {
                var isTexCoordAttribute = IsTexCoordAttribute(vertexAttribute.attribute);
                if (isTexCoordAttribute)
                {
                    var texCoordIndex = TexCoordAttributeToIndex(vertexAttribute.attribute);
                    var uvList = new List<UnityEngine.Vector2>();
                    // Reading into a Vector2 list keeps only the first two components, and writing
                    // it back stores a 2D channel. A (u, v, w) channel becomes (u, v).
                    mesh.GetUVs(texCoordIndex, uvList);
                    mesh.SetUVs(texCoordIndex, uvList);
                }
            }
        }
    }
}
