namespace Habrador_Computational_Geometry.Marching_Squares
{
    /// <summary>
    /// A point of the marching-squares grid; vertexIndex is -1 until a mesh vertex is made for it.
    /// </summary>
    public class Node
    {
        public MyVector2 pos;
        public int vertexIndex = -1;

        public Node(MyVector2 pos)
        {
            this.pos = pos;
        }
    }
}
