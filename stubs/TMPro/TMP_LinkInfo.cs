// Stand-in for TMPro.TMP_LinkInfo (TextMesh Pro): one <link> of a laid-out text: its id and its text.
namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public string linkId;
        public string linkText;

        public string GetLinkID() { return linkId ?? string.Empty; }
        public string GetLinkText() { return linkText ?? string.Empty; }
    }
}
