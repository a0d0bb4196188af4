// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro): a named font asset.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject { }
}
