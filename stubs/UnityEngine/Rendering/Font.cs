// Stand-in for UnityEngine.Font (Unity engine): a named font; glyphs are not drawn.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
