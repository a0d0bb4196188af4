namespace Habrador_Computational_Geometry.Marching_Squares
{
    /// <summary>
    /// A corner of the grid: active when its sample reaches the threshold. It owns the edge
    /// midpoints half a square above it and half a square to its right.
    /// </summary>
    public class ControlNode : Node
    {
        public bool isActive;
        public float value;
        public Node above;
        public Node right;

        public ControlNode(MyVector2 pos, bool isActive, float squareSize, float value) : base(pos)
        {
            this.isActive = isActive;
            this.value = value;
            above = new Node(pos + new MyVector2(0f, squareSize * 0.5f));
            right = new Node(pos + new MyVector2(squareSize * 0.5f, 0f));
        }
    }
}
