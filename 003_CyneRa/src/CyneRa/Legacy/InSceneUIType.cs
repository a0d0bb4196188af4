namespace CyneRa.Legacy
{
    //Used to determine InSceneUI spawned by PrecisionUI's 'Edit Value' precision handler
    public enum InSceneUIType {
        None=0,
        Width=1,
        Height=2,
        Rotate=3,
        Align=4,
        Move=5,
        DisplacementX=6,
        DisplacementY=7,
        ScaleArrow=8,
        // The size labels' names in the precise sizing code: typing a height or a width.
        GetTallerThan=Height,
        GetWiderThan=Width
    }
}
