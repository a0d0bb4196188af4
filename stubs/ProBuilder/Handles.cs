// Stand-in for the runtime Handles of ProBuilder's runtime-editing sample (outside): draws face and line overlays; inert.
using UnityEngine.Rendering;

namespace UnityEngine.ProBuilder
{
    public static class Handles
    {
        public static void Draw(ProBuilderMesh mesh, Face face, Color color) { }

        public static void DrawLine(ProBuilderMesh mesh, Vector3 a, Vector3 b, Color color, CompareFunction compareFunction) { }
    }
}
