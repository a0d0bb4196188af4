// Stand-in for TMPro.TMP_TextInfo (TextMesh Pro): what the layout found in a text; no layout is done here, so there are no links.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public int linkCount;
    }
}
