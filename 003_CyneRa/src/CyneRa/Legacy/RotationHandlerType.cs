namespace CyneRa.Legacy { 
    //Used to determine the axis of a 'snap' RotateHandler
    public enum RotationHandlerType
    {
        None,X,Y,Z,Free
    }
}
