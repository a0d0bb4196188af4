using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// What Unity packs from the project's Resources folders: each file under Player/Resources is loadable as a TextAsset
    /// under its path without the extension (Resources/DefaultAssets/Meshes/ID.bytes is "DefaultAssets/Meshes/ID").
    /// Shipped: the basic shapes of the shape drawer, the metadata and base data of a mesh in the code's own mesh format;
    /// and Smart Localization's languages: the list of cultures and, per language, the texts of the keys the code looks up.
    /// The files under Player/StreamingAssets go, as in an installed build, to the streaming assets folder
    /// (Application.streamingAssetsPath), beside what an install puts there itself (config.txt): the generator's warning
    /// products (PreMadeDesigns: blank placeholders of a GLB, an OBJ folder, an STL and the PNGs of the snapshot).
    /// </summary>
    public static class ShippedResources
    {
        public static void Register()
        {
            var streaming = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");
            if (Directory.Exists(streaming))
                foreach (var file in Directory.GetFiles(streaming, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(Application.streamingAssetsPath, Path.GetRelativePath(streaming, file));
                    if (File.Exists(target)) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            var root = Path.Combine(System.AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(root)) return;
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                var path = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
                Resources.Register(path, new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) });
            }
        }
    }
}
