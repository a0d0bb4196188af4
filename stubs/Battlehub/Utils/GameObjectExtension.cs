// Stand-in for Battlehub.Utils.GameObjectExtension (Battlehub Runtime Editor): IsPrefab, true for an object in no scene (a prefab asset).
using UnityEngine;

namespace Battlehub.Utils
{
    public static class GameObjectExtension
    {
        public static bool IsPrefab(this GameObject go) => go != null && !go.scene.IsValid();
    }
}
