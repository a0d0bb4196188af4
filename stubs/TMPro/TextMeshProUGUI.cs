// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro): a UI text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
