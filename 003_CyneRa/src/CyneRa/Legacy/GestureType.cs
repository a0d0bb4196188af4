namespace CyneRa.Legacy
{
    //NOTE: This is now only used by IOS/Android targets.
    public enum GestureType
    {
        //These custom gestures affect which UI modifiers may be available to a Tech when they touch the fingerprint area. 
        SelectShape, SelectMenu, SelectDelete, SelectResize, DragFixedResize, DragFreeResize, PinchZoom,
        DragShapeToTarget, DragBlocksToTarget, DragBlockerBox, DoubleTapShape, DoubleTapPlatform, PanCamera, ClearGestures,
        OrbitCamera
    }
}
