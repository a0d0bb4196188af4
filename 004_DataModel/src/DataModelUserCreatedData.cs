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
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] NONE = 0, [ProtoEnum] STRING = 0,
        [ProtoEnum] BODY_DEFINITION = 1, [ProtoEnum] INT = 1,
        [ProtoEnum] FLOAT = 2, [ProtoEnum] GRAPH_BINARY = 2,
        [ProtoEnum] GRAPH_JSON = 3, [ProtoEnum] VECTOR2 = 3,
        [ProtoEnum] HEAD = 4, [ProtoEnum] VECTOR3 = 4,
        [ProtoEnum] IRIS = 5, [ProtoEnum] VECTOR4 = 5,
        [ProtoEnum] COLOR = 6, [ProtoEnum] MARKING = 6,
        [ProtoEnum] BODY_TRAITS = 7, [ProtoEnum] LABELS = 7,
        [ProtoEnum] ARRAY = 8, [ProtoEnum] HEAD_TRAITS = 8,
        [ProtoEnum] DICTIONARY = 9, [ProtoEnum] END = 9,
        // Other names the 003 code uses for the same kinds: the game kit script writes EVENT/COMMAND/CONDITION
        // atoms and the planet items EventType/CommandType/Option ones, and Script reads both as one.
        [ProtoEnum] COMMAND = 1, [ProtoEnum] CONDITION = 9, [ProtoEnum] CommandType = 1,
        [ProtoEnum] ConditionType = 9, [ProtoEnum] EVENT = 0, [ProtoEnum] EventType = 0,
        [ProtoEnum] Option = 8, [ProtoEnum] command = 1, [ProtoEnum] condition = 9,
        [ProtoEnum] integer = 2, [ProtoEnum] text = 8, [ProtoEnum] @event = 0, [ProtoEnum] @float = 3,
    }

    #endregion





    #region UE4 Engine Data Type

    [ProtoContract]
    public enum GradientOrientation
    {
        [ProtoEnum]
        Vertical,
        [ProtoEnum]
        Horizontal,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] Unknown = 0,
        // Names the 003 code uses that the serializer does not map: saving one throws.
        [ProtoEnum] UP_DOWN = 2,
    }

    [ProtoContract]
    public enum GradientType
    {
        [ProtoEnum]
        None,
        [ProtoEnum]
        Linear,
        [ProtoEnum]
        Radial,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] Unknown = 0,
        [ProtoEnum] Linear64 = 1,
        [ProtoEnum] Radial64 = 2, [ProtoEnum] Stepped = 2,
        // Names the 003 code uses that the serializer does not map: saving one throws.
        [ProtoEnum] LINEAR = 3, [ProtoEnum] RADIAL = 4, [ProtoEnum] SHADING = 5,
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
        MissionControl,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] Default = 0,
        [ProtoEnum] Dropdown = 1,
        [ProtoEnum] Number = 2,
        [ProtoEnum] LongNumber = 3,
        [ProtoEnum] Text = 4,
        [ProtoEnum] LongText = 5,
        [ProtoEnum] Lock = 6,
        [ProtoEnum] Logic = 7,
        [ProtoEnum] Builtin = 8,
        [ProtoEnum] Container = 9,
        [ProtoEnum] AIOpponent = 10,
        [ProtoEnum] Banner = 11,
        [ProtoEnum] Decal = 12,
        [ProtoEnum] DecalSpot = 13,
        [ProtoEnum] Grid = 14,
        [ProtoEnum] LogoGrid = 15,
        [ProtoEnum] Block = 16,
        [ProtoEnum] TargetGrid = 17,
        [ProtoEnum] Trigger = 19,
        [ProtoEnum] VariableTrigger = 20,
        [ProtoEnum] CircleTrigger = 21,
        [ProtoEnum] ResultTrigger = 22,
        [ProtoEnum] NumberGateImmediate = 23,
        [ProtoEnum] NumberGateEnd = 24,
        [ProtoEnum] TriggerSR = 25,
        // The game kit's and the maze's names for the items above (the game kit places its start as 0, its zombie as 4, its
        // single jump as 5; both index their item models by these numbers).
        [ProtoEnum] Start = StartPoint, [ProtoEnum] End = EndPoint, [ProtoEnum] ZombieBlock = Zombie, [ProtoEnum] SingleUseJump = SingleJump,
        [ProtoEnum] GameKitButton = Button, [ProtoEnum] GameKitBillboard = Billboard, [ProtoEnum] GameKitAvatar = Person,
        [ProtoEnum] CheckPoint = Checkpoint, [ProtoEnum] GameKitDesignDisplay = DesignDisplay, [ProtoEnum] GameKitCameraPosition = CameraPosition,
        [ProtoEnum] GameKitCameraTargetPosition = CameraTarget, [ProtoEnum] GameKitQuiz = Quiz, [ProtoEnum] GameKitTimer = Timer,
        [ProtoEnum] PortalBlock = Portal,
        // The old planet's names: its character is the person (its planet game places the person as 17 and finds its first
        // avatar by it); a design chosen for it is placed as a design display (with its uid, then its on-load event run).
        [ProtoEnum] Character = Person, [ProtoEnum] custom = DesignDisplay,
        // Names the 003 code uses that the serializer does not map: saving one throws.
        [ProtoEnum] CameraLook = 26, [ProtoEnum] CameraMovement = 27,
        [ProtoEnum] ContextSensitive = 30, [ProtoEnum] Design = 31,
        [ProtoEnum] EndMarker = 33,
        [ProtoEnum] GameKitObject = 40,
        [ProtoEnum] JumpRefill = 43,
        [ProtoEnum] LevelLink = 44, [ProtoEnum] PET_HOUSE = 45,
        [ProtoEnum] Quizzes = 47, [ProtoEnum] SW_TOWER = 48, [ProtoEnum] SW_TREE = 49,
        [ProtoEnum] SW_WALL = 50, [ProtoEnum] SpawnJump = 52,
        [ProtoEnum] StartMarker = 54,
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
        /// <summary>The advance module's drawing-surface meshes (saved with every sketch): the sketch kind's wire number, which the serializer maps.</summary>
        [ProtoEnum]
        DefaultSketchSurface = Sketch,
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
        MeshTypeMax,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] Box = 0, [ProtoEnum] NONE = 0, [ProtoEnum] Undefined = 0,
        [ProtoEnum] BuiltIn = 1, [ProtoEnum] Cylinder = 1, [ProtoEnum] FEYE_LEFT = 1,
        [ProtoEnum] Custom = 2, [ProtoEnum] FEYE_RIGHT = 2, [ProtoEnum] Sphere = 2,
        [ProtoEnum] Clone = 3, [ProtoEnum] FEAR_FRONT = 3, [ProtoEnum] Quad = 3,
        [ProtoEnum] Cone = 4, [ProtoEnum] Duplicate = 4, [ProtoEnum] FEAR_TOP = 4,
        [ProtoEnum] EighthSphere = 117, [ProtoEnum] Lamp = 117, [ProtoEnum] MARK_R1 = 117,
        // The looks, poses and sounds tabs' slots as the hero editor's code names them (a look pressed in its tab is worn, a pose struck, a sound voiced:
        // HeroEditor.PartSelection.cs:371, 385, 472, 501-505, 673-682); declared here (SoundSelect after _01_body), where the slots' names read back stay HeroPose, HeroLook and HeroSound.
        [ProtoEnum] PoseSelect = HeroPose, [ProtoEnum] LookSelect = HeroLook,
        // Names the 003 code uses: those it records are set to the mapped values they mean; the rest (only compared) are not mapped, and saving one throws. The hero slots
        // 100-116 keep the one name each the first commit gives them (HeroHair to HeroSound; the serializer's names for those numbers and the hero editor's slot names are
        // written as these; the hero editor's extended hand, the hand slot with no parts list of its own (the right hand's), is the left hand's 114, named HeroLeftHand), since the code reads a slot's name back (ToString: the gallery's design type, Substring(4) for the part's asset, "Hero" in it for a part);
        // its slot loops run from HeroHair to HeroSound, or up to background (blend7, BG: the body renderer, as the costume, past the slots); the product export's part
        // loops run from 100 to HeroAura, the last slot with a part parent (111: the pose and skin after it have none), or to HeroSound, the last slot. ThreeD and Man3DModel, the kind of 3D shape the drawer files from a category's
        // reply and the shop offers to a shaper design, are the shaper's own kind (Shaper, Imported: Polygon), as the shop's imported pack is (ShapeExplorer.cs:238).
        [ProtoEnum] ALL = 118, [ProtoEnum] AVATAR_BASE = 120,
        [ProtoEnum] BG = background, [ProtoEnum] BLOCK = Sketch, [ProtoEnum] Back = 123,
        [ProtoEnum] Background = 124, [ProtoEnum] Base = 125, [ProtoEnum] Basic = 126,
        [ProtoEnum] BasicHeroFace = 127, [ProtoEnum] BasicHeroHead = 128, [ProtoEnum] Beard = 129,
        [ProtoEnum] Blank2 = 130, [ProtoEnum] Blocks = 131,
        [ProtoEnum] Capture = 139, [ProtoEnum] Classic = 140,
        [ProtoEnum] Costume = 141, [ProtoEnum] Decal = 143,
        [ProtoEnum] DesignEffect = 145,
        [ProtoEnum] DominantHand = 146, [ProtoEnum] Drawn = 0 /* a drawn (SVG) shape is a spline: the drawer deletes it only as meshType 0 */, [ProtoEnum] Ear = 148,
        [ProtoEnum] Environment = 149, [ProtoEnum] EnvironmentStage = 150, [ProtoEnum] Eye = 151,
        [ProtoEnum] Feet = 152, [ProtoEnum] Feets = 153, [ProtoEnum] Freeform = Polygon,
        [ProtoEnum] FurnitureItems = 155, [ProtoEnum] FurniturePackArtefacts = 156,
        [ProtoEnum] Generic = 157, [ProtoEnum] Hair = 158,
        [ProtoEnum] HandAccessoryL = 161, [ProtoEnum] HandAccessoryR = 162,
        [ProtoEnum] HandLeft = 163, [ProtoEnum] HandRight = 164, [ProtoEnum] Hat = 165,
        [ProtoEnum] Head = 166, [ProtoEnum] Helmet = 168,
        [ProtoEnum] HeroBody = 169, [ProtoEnum] HeroFace = 170, [ProtoEnum] HeroHandExtended = HeroLeftHand,
        [ProtoEnum] Heroes = 172, [ProtoEnum] Hole = 173,
        [ProtoEnum] Imported = Polygon, [ProtoEnum] LeftArms = 176, [ProtoEnum] LeftHand = 177,
        [ProtoEnum] LeftHandShape = 178, [ProtoEnum] LeftHandSign = 179,
        [ProtoEnum] MakerBrick = 182, [ProtoEnum] Man3DModel = Polygon,
        [ProtoEnum] MeCharacterBodyShape = 184, [ProtoEnum] MeCharacterDetailPiece = 185,
        [ProtoEnum] MeCharacterHairPiece = 186, [ProtoEnum] MeCharacterHandPiece = 187,
        [ProtoEnum] MeCharacterMakeupPiece = 188, [ProtoEnum] Mesh = 189, [ProtoEnum] MeshType2D = Spline,
        [ProtoEnum] MeshType3D = Polygon, [ProtoEnum] Mouth = 192, [ProtoEnum] NATIVE = Polygon,
        [ProtoEnum] Nose = 194, [ProtoEnum] OnlineSchoolboyCube = 195,
        [ProtoEnum] OnlineSchoolboySpline = 196, [ProtoEnum] POLYGON = Polygon,
        [ProtoEnum] PackEffect = 198, [ProtoEnum] Plugin = 200,
        [ProtoEnum] Primitive = 203,
        [ProtoEnum] RAGE_CURVE = Spline, [ProtoEnum] Regular = Polygon, [ProtoEnum] RightArms = 206,
        [ProtoEnum] RightHand = 207, [ProtoEnum] RightHandShape = 208,
        [ProtoEnum] SHAPE2D = Polygon,
        [ProtoEnum] Shape = 217,
        [ProtoEnum] Shaper = Polygon, [ProtoEnum] Shoes = 219,
        [ProtoEnum] StructureCreator = 223,
        [ProtoEnum] Text = 224, [ProtoEnum] ThreeD = Polygon, [ProtoEnum] UNDEFINED = 226,
        [ProtoEnum] UNKNOWN = 227, [ProtoEnum] User = Polygon,
        [ProtoEnum] VOXEL = Voxel, [ProtoEnum] VoxelModel = 231, [ProtoEnum] Woman3DModel = 232,
        [ProtoEnum] _01_body = 233, [ProtoEnum] SoundSelect = HeroSound,
        [ProtoEnum] background = MeshTypeMax, [ProtoEnum] blend7 = MeshTypeMax,
        [ProtoEnum] cpet1 = 240, [ProtoEnum] eyes = 241,
        [ProtoEnum] generated = Sketch, [ProtoEnum] glasses1 = 243, [ProtoEnum] hair = 244,
        [ProtoEnum] hat2 = 245, [ProtoEnum] head = 246, [ProtoEnum] headTexture = 247,
        [ProtoEnum] leftHand = 248,
        [ProtoEnum] randomizedHairColor = 251, [ProtoEnum] rightHand = 252, [ProtoEnum] shape = Spline,
        [ProtoEnum] shapes = 254, [ProtoEnum] svg = Spline,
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
        UsingBevelV1,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] SemiSphere = 0, [ProtoEnum] Unknown = 0,
        [ProtoEnum] Cube = 1, [ProtoEnum] Normals = 1,
        [ProtoEnum] Cylinder = 2, [ProtoEnum] Inflate = 2,
        [ProtoEnum] Dash = 3, [ProtoEnum] LShape = 3,
        [ProtoEnum] BoxyHalf = 4, [ProtoEnum] Pierce = 4,
        [ProtoEnum] Fracture = 5, [ProtoEnum] Parabola = 5,
        [ProtoEnum] Erode = 6, [ProtoEnum] Ramp = 6,
        [ProtoEnum] Dilate = 7, [ProtoEnum] Hole = 7,
        [ProtoEnum] Loft = 8, [ProtoEnum] Smooth = 8,
        [ProtoEnum] Gear = 9, [ProtoEnum] Lift = 9,
        [ProtoEnum] Surface = 10,
        [ProtoEnum] Extrude = 11, [ProtoEnum] FromShape = 11,
        [ProtoEnum] Bevel = 12, [ProtoEnum] ImageShape = 12,
        [ProtoEnum] Cog = 13, [ProtoEnum] Subdivision = 13,
        // Names the 003 code uses: those it records are set to the mapped values they mean; the rest (only compared) are not mapped, and saving one throws.
        [ProtoEnum] Add = 14, [ProtoEnum] Addition = Intersect, [ProtoEnum] AllShapes = 16,
        [ProtoEnum] Boolean = Intersect, [ProtoEnum] BooleanHider = 18, [ProtoEnum] BooleanIntersect = Intersect,
        [ProtoEnum] BooleanResult = UsingMCut, [ProtoEnum] BooleanSubtract = Subtract, [ProtoEnum] CSG = UsingMCut,
        [ProtoEnum] CSGNone = None, [ProtoEnum] CSGSubtract = Subtract, [ProtoEnum] CSG_CGAL = UsingCGAL,
        [ProtoEnum] CSG_INTERSECT = Intersect, [ProtoEnum] CSG_SUBTRACT = Subtract, [ProtoEnum] CSG_UNION = 28,
        [ProtoEnum] Carve = 29, [ProtoEnum] Chamfer = 30, [ProtoEnum] Cutter = 31,
        [ProtoEnum] DIFFERENCE = Subtract, [ProtoEnum] Difference = Subtract, [ProtoEnum] Empty = None,
        [ProtoEnum] Flat = 35, [ProtoEnum] INTERSECT = Intersect, [ProtoEnum] INTERSECTION = Intersect,
        [ProtoEnum] Intersection = Intersect, [ProtoEnum] MCUT_SUBTRACT_V2 = UsingMCut,
        [ProtoEnum] MCUT_SUBTRACT_V3 = 56, [ProtoEnum] MCUT_SUBTRACT_V4 = 57, [ProtoEnum] NONE = None,
        [ProtoEnum] Null = None, [ProtoEnum] Round = 44, [ProtoEnum] SUBTRACT = Subtract,
        [ProtoEnum] SUBTRACTION = Subtract, [ProtoEnum] SubtractForMCut = Subtract,
        [ProtoEnum] SubtractHighestSolid = Subtract, [ProtoEnum] Subtraction = Subtract, [ProtoEnum] UNION = 50,
        [ProtoEnum] Union = 51, [ProtoEnum] UnionForMCut = 52, [ProtoEnum] UnionJUCE = 53,
        [ProtoEnum] Unite = 54, [ProtoEnum] Visual = 55,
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
        InputZ,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] Float0 = 0, [ProtoEnum] INT = 0,
        [ProtoEnum] Float1 = 1, [ProtoEnum] INT2 = 1,
        [ProtoEnum] Float2 = 2, [ProtoEnum] INT3 = 2,
        [ProtoEnum] Float3 = 3, [ProtoEnum] SINGLE = 3,
        [ProtoEnum] Float4 = 4, [ProtoEnum] SINGLE2 = 4,
        [ProtoEnum] Float5 = 5, [ProtoEnum] SINGLE3 = 5,
        // Names the 003 code uses: those it records are set to the mapped values they mean; the rest (only compared) are not mapped, and saving one throws.
        [ProtoEnum] Absolute = None, [ProtoEnum] Default = None, [ProtoEnum] Direction = Handle,
        [ProtoEnum] FormulaParsed = Input, [ProtoEnum] FormulaRaw = Input, [ProtoEnum] Full = None,
        [ProtoEnum] HANDLE = Handle, [ProtoEnum] Level1 = None, [ProtoEnum] MINUSCULE = None,
        [ProtoEnum] Manual = Input, [ProtoEnum] ManualFormulaResult = Input, [ProtoEnum] Mid = None,
        [ProtoEnum] Milli = None, [ProtoEnum] NUMERICAL = Input, [ProtoEnum] NoPrecisionUI = None,
        [ProtoEnum] Normal = None, [ProtoEnum] Not = None, [ProtoEnum] Object = None, [ProtoEnum] Offcut = None,
        [ProtoEnum] POSITION_X = InputX, [ProtoEnum] POSITION_Y = InputY, [ProtoEnum] POSITION_Z = InputZ,
        [ProtoEnum] PrecisionUI = Input, [ProtoEnum] YawAll = Input, [ProtoEnum] none = None,
        [ProtoEnum] precision_2 = None, [ProtoEnum] preview = None, [ProtoEnum] resetToOriginX = InputX,
        [ProtoEnum] resetToOriginY = InputY, [ProtoEnum] resetToOriginZ = InputZ,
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
        VoiceRecording = 5,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] None = 0, [ProtoEnum] Unknown = 0,
        [ProtoEnum] Link = 1, [ProtoEnum] Scene = 1,
        [ProtoEnum] Document = 2, [ProtoEnum] MovableShape = 2,
        [ProtoEnum] Image = 3, [ProtoEnum] StaticShape = 3,
        [ProtoEnum] Terrain = 4, [ProtoEnum] Video = 4,
        [ProtoEnum] Audio = 5, [ProtoEnum] GameKitAtom = 5, [ProtoEnum] Gesture = 5,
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
        RemovePointConstraint,
        // The advance module's names for the same records (its records manager dispatches on them; the records
        // the data model builds set the names above): one value each.
        [ProtoEnum] RemoveNode = RemoveNodes, [ProtoEnum] Remove = RemoveNodes,
        [ProtoEnum] CreateNode = AddNodes, [ProtoEnum] Add = AddNodes,
        [ProtoEnum] MoveNode = MoveNodes, [ProtoEnum] CloseSpline = ClosePolygon,
        [ProtoEnum] CreateConstraint = AddPointConstraint, [ProtoEnum] ModifiedConstraint = ModifyPointConstraint,
        [ProtoEnum] RemoveConstraint = RemovePointConstraint,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] NOT_SET = 0, [ProtoEnum] PATH = 0,
        [ProtoEnum] LAYER = 1, [ProtoEnum] NODE_MOVE = 1,
        [ProtoEnum] NODE = 2, [ProtoEnum] NODE_MOVE_INFO = 2,
        [ProtoEnum] POINT_CONSTRAINT = 3, [ProtoEnum] PROCEDURE = 3,
        [ProtoEnum] GRAPH_NODES = 4, [ProtoEnum] REPLACEMENT_RULE = 4,
        [ProtoEnum] NODE_SPLINE = 5, [ProtoEnum] VISIBILITY = 5,
        [ProtoEnum] BUILD_SURFACE = 6, [ProtoEnum] PARAMSET = 6,
        [ProtoEnum] HIG = 7, [ProtoEnum] INIT_NODE_MOVE = 7,
        // Names the 003 code uses that the serializer does not map: saving one throws.
        [ProtoEnum] ADD_POINT = 8,
        [ProtoEnum] ENFORCE_PARALLELISM_CONSTRAINT = 13,
        [ProtoEnum] ENFORCE_PERPENDICULARITY_CONSTRAINT = 14,
        [ProtoEnum] ENFORCE_UNILINEAR_CONSTRAINT = 15,
        [ProtoEnum] POINT_MOVE = 18, [ProtoEnum] REMOVE_POINT = 19,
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
        Bevel,
        // The advance module records and replays its 3D steps under these names: the same steps as above.
        [ProtoEnum] Modify_Move = Move, [ProtoEnum] Modify_Scale = Scale, [ProtoEnum] Modify_Rotate = Rotate,
        [ProtoEnum] ExtrudeShapeCreate = NewExtrudedShape, [ProtoEnum] ExtrudingShape = ExtrudeHeightChange,
        // Names the precompiled serializer (007) maps, with its wire numbers.
        [ProtoEnum] Invalid = 0, [ProtoEnum] STORE_ADD = 0,
        [ProtoEnum] PolyUnwrap = 1, [ProtoEnum] STORE_DELETE = 1,
        [ProtoEnum] RESET_CAMERA = 2, [ProtoEnum] Split = 2,
        [ProtoEnum] Lift = 3, [ProtoEnum] SELECT = 3,
        [ProtoEnum] LiftDrag = 4, [ProtoEnum] POSITION_CHANGE = 4,
        [ProtoEnum] LiftLoad = 5, [ProtoEnum] ROTATE_CHANGE = 5,
        [ProtoEnum] CutShape = 6, [ProtoEnum] SCALE_CHANGE = 6,
        [ProtoEnum] PrimitiveCircle = 7, [ProtoEnum] SHEAR_CHANGE = 7,
        [ProtoEnum] DEPTH_MODIFIER_CHANGE = 8, [ProtoEnum] ResetUVCoords = 8,
        [ProtoEnum] GRADIENT_RAMP_CHANGE = 9, [ProtoEnum] PolyPaint = 9,
        [ProtoEnum] Split_Resplit = 10, [ProtoEnum] TEX_GRADIENT_RAMP_CHANGE = 10,
        [ProtoEnum] OUTLINE_WIDTH_CHANGE = 11, [ProtoEnum] Split_Collapse = 11,
        [ProtoEnum] Collapse_Cut = 12, [ProtoEnum] SNAP_ROTATION_X_CHANGE = 12,
        [ProtoEnum] Collapse_Deletion = 13, [ProtoEnum] SNAP_ROTATION_Y_CHANGE = 13,
        [ProtoEnum] CutShape_Duplicate = 14, [ProtoEnum] SNAP_ROTATION_Z_CHANGE = 14,
        [ProtoEnum] CutShape_Collapse = 15, [ProtoEnum] SNAP_OFFSET_Z_CHANGE = 15,
        [ProtoEnum] CutShape_Keep = 16, [ProtoEnum] MOVE_FOREGROUND = 16,
        [ProtoEnum] CutShape_Cut = 17, [ProtoEnum] MOVE_BACKGROUND = 17,
        [ProtoEnum] CutShape_Trim = 18, [ProtoEnum] MOVE_UP = 18,
        [ProtoEnum] CutShape_DeleteHoles = 19, [ProtoEnum] MOVE_DOWN = 19,
        [ProtoEnum] CutShape_DSlash = 20, [ProtoEnum] STORE_SHIFT = 20,
        [ProtoEnum] ARRANGE = 21, [ProtoEnum] Cut_CutMinus = 21,
        [ProtoEnum] EdgeSplit = 22, [ProtoEnum] METALLIC_CHANGE = 22,
        [ProtoEnum] CutShape_QSlash = 23, [ProtoEnum] SMOOTHNESS_CHANGE = 23,
        [ProtoEnum] NORMAL_STRENGTH_CHANGE = 24, [ProtoEnum] PrimitiveCorners = 24,
        [ProtoEnum] MATCAP_CHANGE = 25, [ProtoEnum] RemoveSurface = 25,
        [ProtoEnum] ModifyImageShape = 26, [ProtoEnum] VERTICES_CHANGE = 26,
        [ProtoEnum] DoSplitDeletion = 27, [ProtoEnum] ORIGIN_CHANGE = 27,
        [ProtoEnum] DoSplitDeletion_Separate = 28, [ProtoEnum] UVS_CHANGE = 28,
        [ProtoEnum] COPY = 29, [ProtoEnum] PaintSplit = 29,
        [ProtoEnum] LiftToWallThickness = 30, [ProtoEnum] PASTE = 30,
        [ProtoEnum] CutRim = 31, [ProtoEnum] TOGGLE_ASPECT_LOCK = 31,
        [ProtoEnum] EdgeBlend = 32, [ProtoEnum] NOTATION_CHANGE = 32,
        [ProtoEnum] BEZIER_CHANGE = 33, [ProtoEnum] Pinch = 33,
        [ProtoEnum] HSV = 34, [ProtoEnum] Lift_Trim = 34,
        [ProtoEnum] COLOR_PICKER_CHANGE = 35, [ProtoEnum] UV_Seams = 35,
        [ProtoEnum] COLOR_VAR_CHANGE = 36, [ProtoEnum] CombineAndSplit = 36,
        // Names the 003 code uses: those it records are set to the mapped values they mean; the rest (only compared) are not mapped, and saving one throws.
        [ProtoEnum] ADD = NewType, [ProtoEnum] ADD_COMMENT = 38, [ProtoEnum] Action = NewType,
        [ProtoEnum] ActionTypeFlip_25 = Flip, [ProtoEnum] ActionTypeGrouping_13 = Group,
        [ProtoEnum] Add = NewType, [ProtoEnum] AddDataModel = Rotate, [ProtoEnum] AddItem = NewItem,
        [ProtoEnum] AddObject = NewType, [ProtoEnum] AddShape = NewType, [ProtoEnum] AddShapesToGroup = 47,
        [ProtoEnum] AddText = NewType, [ProtoEnum] Adjust = Move, [ProtoEnum] ApplyModifier = Bevel,
        [ProtoEnum] ArrayShape = Copy, [ProtoEnum] AttachShape = Move, [ProtoEnum] BOOLEAN = BooleanChange,
        [ProtoEnum] BevelsChange = Bevel, [ProtoEnum] Bool = BooleanChange, [ProtoEnum] Boolean = BooleanChange,
        [ProtoEnum] BooleanGroup = 57, [ProtoEnum] BooleanShape = BooleanChange, [ProtoEnum] BooleanSplit = 59,
        [ProtoEnum] COLOUR = ColorChange, [ProtoEnum] Change = Move, [ProtoEnum] ChangedHeroColors = CompleteHeroChange,
        [ProtoEnum] ChangedMesh = ChangeHeroPart, [ProtoEnum] ChangedMeshColours = ChangeHeroPresetColour, [ProtoEnum] CheckObject = 65,
        [ProtoEnum] Color = ColorChange, [ProtoEnum] Colour = ColorChange, [ProtoEnum] ColourChange = ColorChange,
        [ProtoEnum] ColourChanged = ColorChange, [ProtoEnum] Comment = ReplayComment, [ProtoEnum] Create = NewType,
        [ProtoEnum] CreateNew = NewType, [ProtoEnum] DELETE = DeleteType, [ProtoEnum] DRAW = NewDrawnShape,
        [ProtoEnum] DUPLICATE = Copy, [ProtoEnum] Delete = DeleteType, [ProtoEnum] DeleteAnnotation = DeleteType,
        [ProtoEnum] DeleteShape = DeleteType, [ProtoEnum] Drag = Scale, [ProtoEnum] Draw = NewDrawnShape,
        [ProtoEnum] DrawnShape = NewDrawnShape, [ProtoEnum] DuplicateDrawerMesh = NewType,
        [ProtoEnum] EditorActionUndo = 83, [ProtoEnum] Extrude = 84,
        [ProtoEnum] FLIP = Flip,
        [ProtoEnum] GROUP = Group, [ProtoEnum] GroupModifier = Group, [ProtoEnum] HeroColour = 90,
        [ProtoEnum] HeroEyeSelectChange = 91, [ProtoEnum] HeroFloatSlider = 92,
        [ProtoEnum] InkClone = Copy, [ProtoEnum] InkColorChange = ColorChange, [ProtoEnum] InkGroupShape = Group,
        [ProtoEnum] Instruction = 96, [ProtoEnum] MAGNETSHAPE = Move, [ProtoEnum] MOVE = Move,
        [ProtoEnum] Merge = 99, [ProtoEnum] ModifySnap = Snap,
        [ProtoEnum] Move3D = Move,
        [ProtoEnum] Move_Object = Move, [ProtoEnum] MovedShapeTowardsPoint = Move,
        [ProtoEnum] MovementUndo = Move, [ProtoEnum] MultipleCopy = Copy, [ProtoEnum] None = 109,
        [ProtoEnum] PATTERNSELSHAPE = Copy, [ProtoEnum] Prefab = 111, [ProtoEnum] RESIZE = Scale,
        [ProtoEnum] ROTATE = Rotate, [ProtoEnum] Remove = 114, [ProtoEnum] ReplaceMesh = ShapeChange,
        [ProtoEnum] Resize = Scale, [ProtoEnum] Resize3D = Scale, [ProtoEnum] ResizeUndo = Scale,
        [ProtoEnum] RotateShape = Rotate, [ProtoEnum] RotatingMesh = Rotate, [ProtoEnum] Rotation = Rotate,
        [ProtoEnum] RotationLock = 122, [ProtoEnum] RotationUndo = Rotate, [ProtoEnum] SNAP = Snap,
        [ProtoEnum] ScaingMesh = Scale, [ProtoEnum] SetShapeColour = ColorChange, [ProtoEnum] ShapeAdd = NewType,
        [ProtoEnum] ShapeColour = ColorChange, [ProtoEnum] SingleColourHole = ChangeHeroHairColour,
        [ProtoEnum] SingleColourShape = ChangeHeroSkinColour, [ProtoEnum] Spin3D = Rotate, [ProtoEnum] Spline = 132,
        [ProtoEnum] SplitStart = ReplaySplit, [ProtoEnum] TEXTCHANGE = TextChange, [ProtoEnum] Text = 135,
        [ProtoEnum] TextSend = 136, [ProtoEnum] TextUpdate = TextChange, [ProtoEnum] TransformingMesh = Move,
        [ProtoEnum] UNGROUP = Ungroup, [ProtoEnum] UngroupModifier = Ungroup, [ProtoEnum] active = 141,
        [ProtoEnum] addShape = NewType, [ProtoEnum] addText = NewType, [ProtoEnum] booleanUnion = BooleanChange,
        [ProtoEnum] boolean_change = BooleanChange, [ProtoEnum] changeColour = ColorChange,
        [ProtoEnum] changeShapeColour = ColorChange, [ProtoEnum] chooseColour = ColorChange,
        [ProtoEnum] convoFinished = 149, [ProtoEnum] delete = DeleteType, [ProtoEnum] deleteShape = DeleteType,
        [ProtoEnum] duplicate = Copy, [ProtoEnum] editText = TextChange, [ProtoEnum] editTransform = 154,
        [ProtoEnum] learnType = 155, [ProtoEnum] none = 156, [ProtoEnum] normal = 157,
        [ProtoEnum] note_text = TextChange, [ProtoEnum] replaceShape = ShapeChange, [ProtoEnum] rewind = 160,
        [ProtoEnum] rotate = Rotate, [ProtoEnum] scale = Scale, [ProtoEnum] select = DeselectShapes,
        [ProtoEnum] shapeAdd = NewType, [ProtoEnum] shapeUpdated = 165, [ProtoEnum] storeComment = 166,
        [ProtoEnum] translate = Move, [ProtoEnum] undo_add = 168, [ProtoEnum] undo_comments = 169,
        [ProtoEnum] undo_delete = 170, [ProtoEnum] undo_view_point = 171,
    }

    #endregion

}
