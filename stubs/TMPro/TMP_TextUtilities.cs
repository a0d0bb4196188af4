// Stand-in for TMPro.TMP_TextUtilities (TextMesh Pro): no text layout exists here, so a point never lands on a link (-1, as TMP answers for a miss).
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
    }
}
