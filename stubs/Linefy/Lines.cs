// Stand-in for Linefy.Lines (Linefy asset): keeps its segments; drawing is inert.
namespace Linefy
{
    public class Lines : Drawable
    {
        Line[] m_Lines;

        public Lines(int count) { m_Lines = new Line[count]; }

        public int count => m_Lines.Length;

        public Line this[int index]
        {
            get => m_Lines[index];
            set => m_Lines[index] = value;
        }

        public void SetTextureOffset(int index, float offsetA, float offsetB)
        {
            m_Lines[index].textureOffsetA = offsetA;
            m_Lines[index].textureOffsetB = offsetB;
        }
    }
}
