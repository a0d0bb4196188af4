// Stand-in for UnityEngine.UI.RawImage (Unity UI): keeps its texture and UV rectangle.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Texture mainTexture { get { return m_Texture; } }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }
}
