/*
 * Holds every setting for one bevel operation as a plain value struct, plus two presets that
 * differ only in Segments (1 against 4) and Profile (0.25 against 0.5). Each preset is an
 * expression-bodied property, so every read builds a new instance. The arrays and dictionaries a
 * BevelParams holds are references, so copies of one value share them.
 */
using UnityEngine;
using GardaZo.Bevel;

namespace GardaZo.API
{
    /// <summary>
    /// Parameters controlling a bevel operation.
    /// Pure value struct: no IO, no globals, fully deterministic.
    /// </summary>
    public struct BevelParams
    {
        public BevelMode Mode;
        /// <summary>
        /// BevelProcessor rejects zero or negative values before any mesh work.
        /// </summary>
        public float Amount;
        public BevelOffsetType OffsetType;
        /// <summary>
        /// BevelProcessor requires at least 1; the chamfer preset uses 1 and the fillet preset uses
        /// 4.
        /// </summary>
        public int Segments;
        public float Profile;
        public ProfileType ProfileType;
        /// <summary>
        /// Both presets leave this null.
        /// </summary>
        public UnityEngine.Vector2[] CustomProfilePoints;
        /// <summary>
        /// Neither preset sets this, so it stays null in both.
        /// </summary>
        public GardaZo.Bevel.Profile.CurveProfilePoint[] CurveProfilePoints;
        public MiterType InnerMiterType;
        public MiterType OuterMiterType;
        public float MiterSpread;
        public bool RecalculateNormals;
        public bool HardenNormals;
        public bool LoopSlide;
        public float ClampOverlap;
        /// <summary>
        /// Both presets set -1.
        /// </summary>
        public int BevelMaterialIndex;
        /// <summary>
        /// Keyed by int; both presets leave it null.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, float> EdgeWeightOverrides;
        public VMeshMethod VMeshMethod;
        public FaceStrengthMode FaceStrengthMode;
        public bool MarkSeam;
        public bool MarkSharp;
        public bool UseWeights;
        public System.Collections.Generic.Dictionary<int, float> VertexWeightOverrides;
        /// <summary>
        /// When true, BevelProcessor runs quad reconstruction on its half-edge mesh before mapping
        /// the selection, and drops selected edges that were removed as diagonals; both presets
        /// enable it.
        /// </summary>
        public bool ReconstructQuads;

        /// <summary>
        /// Default chamfer settings (sharp edge, single segment).
        /// </summary>
        public static BevelParams DefaultChamfer => new BevelParams
        {
            Mode = BevelMode.Edges,
            Amount = 0.1f,
            OffsetType = BevelOffsetType.Offset,
            Segments = 1,
            Profile = 0.25f,
            ProfileType = ProfileType.Superellipse,
            CustomProfilePoints = null,
            InnerMiterType = MiterType.Sharp,
            OuterMiterType = MiterType.Sharp,
            MiterSpread = 0.1f,
            RecalculateNormals = true,
            HardenNormals = false,
            LoopSlide = true,
            ClampOverlap = 1f,
            BevelMaterialIndex = -1,
            EdgeWeightOverrides = null,
            VMeshMethod = VMeshMethod.ADJ,
            FaceStrengthMode = FaceStrengthMode.None,
            MarkSeam = false,
            MarkSharp = false,
            UseWeights = false,
            VertexWeightOverrides = null,
            ReconstructQuads = true
        };

        /// <summary>
        /// Default fillet settings (rounded edge, 4 segments).
        /// </summary>
        public static BevelParams DefaultFillet => new BevelParams
        {
            Mode = BevelMode.Edges,
            Amount = 0.1f,
            OffsetType = BevelOffsetType.Offset,
            Segments = 4,
            Profile = 0.5f,
            ProfileType = ProfileType.Superellipse,
            CustomProfilePoints = null,
            InnerMiterType = MiterType.Sharp,
            OuterMiterType = MiterType.Sharp,
            MiterSpread = 0.1f,
            RecalculateNormals = true,
            HardenNormals = false,
            LoopSlide = true,
            ClampOverlap = 1f,
            BevelMaterialIndex = -1,
            EdgeWeightOverrides = null,
            VMeshMethod = VMeshMethod.ADJ,
            FaceStrengthMode = FaceStrengthMode.None,
            MarkSeam = false,
            MarkSharp = false,
            UseWeights = false,
            VertexWeightOverrides = null,
            ReconstructQuads = true
        };
    }
}
