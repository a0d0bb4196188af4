namespace Habrador_Computational_Geometry
{
    /// <summary>
    /// A 2D triangle given by its three corners.
    /// </summary>
    public struct Triangle2
    {
        public MyVector2 p1;
        public MyVector2 p2;
        public MyVector2 p3;

        public Triangle2(MyVector2 p1, MyVector2 p2, MyVector2 p3)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }
    }
}
