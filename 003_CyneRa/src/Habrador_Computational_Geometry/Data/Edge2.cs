namespace Habrador_Computational_Geometry
{
    /// <summary>
    /// A 2D line segment from p1 to p2.
    /// </summary>
    public class Edge2
    {
        public MyVector2 p1;
        public MyVector2 p2;

        public Edge2(MyVector2 p1, MyVector2 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }
    }
}
