// Stand-in for TMPro.TMP_SelectionCaret (TextMesh Pro): the caret graphic of an input field; drawn by nothing here.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SelectionCaret : MaskableGraphic
    {
    }
}
