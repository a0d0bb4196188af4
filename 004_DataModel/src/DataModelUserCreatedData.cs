using System;
using ProtoBuf;



namespace DataModel
{
    #region DataModelGameKit

    /// <summary>
    /// The numbers are fixed explicitly because they go into serialized data; a new kind should
    /// take the next free number and leave existing ones alone.
    /// </summary>
    [ProtoContract]
    public enum DataModelGameKitDataType
    {
        [ProtoEnum]
        Event = 0,

        [ProtoEnum]
        Command = 1,

        [ProtoEnum]
        Int = 2,

        [ProtoEnum]
        Float = 3,

        [ProtoEnum]
        BlockerColour = 4,

        [ProtoEnum]
        OneVector = 5,

        [ProtoEnum]
        TwoVectors = 6,

        [ProtoEnum]
        ThreeVectors = 7,

        [ProtoEnum]
        String = 8,
        [ProtoEnum]
        Condition = 9,
    }

    #endregion





    #region UE4 Engine Data Type

    [ProtoContract]
    public enum GradientOrientation
    {
        [ProtoEnum]
        Vertical,
        [ProtoEnum]
        Horizontal
    }

    [ProtoContract]
    public enum GradientType
    {
        [ProtoEnum]
        None,
        [ProtoEnum]
        Linear,
        [ProtoEnum]
        Radial
    }

    /// <summary>
    /// Values follow declaration order from zero, so inserting or reordering a member shifts the
    /// stored number of every member after it; add new items only at the end.
    /// </summary>
    [ProtoContract]
    public enum ItemType
    {
        [ProtoEnum]
        StartPoint,
        [ProtoEnum]
        EndPoint,

        [ProtoEnum]
        IceBlock,
        [ProtoEnum]
        LavaBlock,
        [ProtoEnum]
        Zombie,          
        [ProtoEnum]
        SingleJump,      
        [ProtoEnum]
        InfiniteJump,  
        [ProtoEnum]
        SpringBoard,     
        [ProtoEnum]
        SpeedBoots,
        [ProtoEnum]
        GrassBlock,      
        [ProtoEnum]
        BrickBlock,      
        [ProtoEnum]
        StoneBlock,      
        [ProtoEnum]
        WoodBlock,   
        [ProtoEnum]
        Monster,
        [ProtoEnum]
        FastMonster,


        [ProtoEnum]
        Button,          
        [ProtoEnum] 
        Billboard,       
        [ProtoEnum]
        Person,
        [ProtoEnum]
        Checkpoint,
        [ProtoEnum]
        DesignDisplay,
        [ProtoEnum]
        CameraPosition,
        [ProtoEnum]
        CameraTarget,
        [ProtoEnum]
        Quiz,       
        [ProtoEnum]
        Timer,      
        [ProtoEnum]
        Portal,      
        [ProtoEnum]
        MissionControl
    }


    [ProtoContract]
    public enum MeshType
    {
        [ProtoEnum]
        Spline,
        [ProtoEnum]
        Polygon,
        [ProtoEnum]
        Gear,
        [ProtoEnum]
        Voxel,
        [ProtoEnum]
        Sketch,
        /// <summary>
        /// Hero parts start at 100, apart from the basic mesh kinds; the members after it count up
        /// from 101.
        /// </summary>
        [ProtoEnum]
        HeroHair = 100,
        [ProtoEnum]
        HeroEye,
        [ProtoEnum]
        HeroNose,
        [ProtoEnum]
        HeroMouth,
        [ProtoEnum]
        HeroEar,
        [ProtoEnum]
        HeroBeard,
        [ProtoEnum]
        HeroHead,
        [ProtoEnum]
        HeroCostume,
        [ProtoEnum]
        HeroBack,
        [ProtoEnum]
        HeroRightHand,
        [ProtoEnum]
        HeroBase,
        [ProtoEnum]
        HeroAura,
        [ProtoEnum]
        HeroPose,
        [ProtoEnum]
        HeroSkin,
        [ProtoEnum]
        HeroLeftHand,
        [ProtoEnum]
        HeroLook,
        [ProtoEnum]
        HeroSound,
        /// <summary>
        /// Acts as an end marker and equals one more than HeroSound; keep it last so it stays past
        /// every real part.
        /// </summary>
        [ProtoEnum]
        MeshTypeMax
    }
    /// <summary>
    /// Values are implicit and positional, so new modifiers must be added at the end to keep saved
    /// data readable.
    /// </summary>
    [ProtoContract]
    public enum ModifierType
    {
        [ProtoEnum]
        None,
        [ProtoEnum]
        Intersect,
        [ProtoEnum]
        Subtract,
        [ProtoEnum]
        Bend,
        [ProtoEnum]
        Stretch,
        [ProtoEnum]
        Twist,
        [ProtoEnum]
        Spherify,
        [ProtoEnum]
        Melt,

        [ProtoEnum]
        SubtractOthers,

        [ProtoEnum]
        UsingCGAL,
        [ProtoEnum]
        UsingMCut,
        [ProtoEnum]
        UsingMCutOrderedResults,
        [ProtoEnum]
        UsingMCutImprovedV1,
        [ProtoEnum]
        UsingBevelV1
    }
    [ProtoContract]
    public enum PrecisionType
    {
        [ProtoEnum]
        None,
        [ProtoEnum]
        Input,
        [ProtoEnum]
        Handle,
        [ProtoEnum]
        InputX,
        [ProtoEnum]
        InputY,
        [ProtoEnum]
        InputZ
    }
    [ProtoContract]
    public enum PresentationItemType
    {
        [ProtoEnum]
        Note,
        [ProtoEnum]
        Animation,
        [ProtoEnum]
        Camera,
        [ProtoEnum]
        AvatarComment,
        [ProtoEnum]
        AvatarAnimation,
        [ProtoEnum]
        Replay,
        /// <summary>
        /// The explicit 5 matches the implicit value of Replay, so both names share one number and
        /// a stored 5 cannot tell them apart.
        /// </summary>
        [ProtoEnum]
        VoiceRecording = 5
    }

    /// <summary>
    /// These numbers are written into the RecordType of sketch actions; renumbering them changes
    /// the meaning of records already stored.
    /// </summary>
    [ProtoContract]
    public enum SketchRecordType
    {
        [ProtoEnum]
        None,
        [ProtoEnum]
        RemoveNodes,
        [ProtoEnum]
        AddNodes,
        [ProtoEnum]
        MoveNodes,
        [ProtoEnum]
        ClosePolygon,
        [ProtoEnum]
        AddPointConstraint,
        [ProtoEnum]
        ModifyPointConstraint,
        [ProtoEnum]
        RemovePointConstraint
    }

    /// <summary>
    /// Positional values; add new undo steps only after Bevel so stored steps keep their meaning.
    /// </summary>
    [ProtoContract]
    public enum UndoRedoType
    {
        [ProtoEnum]
        NoneType,
        [ProtoEnum]
        NewType,
        [ProtoEnum]
        DeleteType,
        [ProtoEnum]
        Move,
        [ProtoEnum]
        Scale,
        [ProtoEnum]
        Rotate,
        [ProtoEnum]
        ZChange,
        [ProtoEnum]
        ColorChange,
        [ProtoEnum]
        TextureChange,
        [ProtoEnum]
        TextChange,
        [ProtoEnum]
        ShapeChange,
        [ProtoEnum]
        OutlineThickness,
        [ProtoEnum]
        VideoChange,
        [ProtoEnum]
        Group,
        [ProtoEnum]
        Ungroup,
        [ProtoEnum]
        NewDrawnShape,
        [ProtoEnum]
        BooleanChange,
        [ProtoEnum]
        ChangeHeroPart,
        [ProtoEnum]
        ChangeHeroPresetColour,
        [ProtoEnum]
        ChangeHeroSkinColour,
        [ProtoEnum]
        ChangeHeroHairColour,
        [ProtoEnum]
        CompleteHeroChange,
        [ProtoEnum]
        NewItem,
        [ProtoEnum]
        MoveItem,
        [ProtoEnum]
        DeleteItem,
        [ProtoEnum]
        Flip,
        [ProtoEnum]
        Copy,
        [ProtoEnum]
        Snap,
        [ProtoEnum]
        ReplayComment,
        [ProtoEnum]
        ReplaySplit,
        [ProtoEnum]
        CloseShapeMenu,
        [ProtoEnum]
        DeselectShapes,
        [ProtoEnum]
        NewExtrudedShape,
        [ProtoEnum]
        ExtrudeHeightChange,
        [ProtoEnum]
        PB_FaceExtrude,
        [ProtoEnum]
        PB_EdgeExtrude,
        [ProtoEnum]
        Bevel
    }

    #endregion

}
