using DataModel;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Hero editor tabs whose colour comes from the colour picker rather than a part tint: hair,
    /// facial hair and skin. HeroEditor.GetSelectedTab answers with these slot types.
    /// </summary>
    public static class HeroPartsConstants
    {
        public const MeshType HAIR = MeshType.HeroHair;
        public const MeshType FACIALHAIR = MeshType.HeroBeard;
        public const MeshType SKIN = MeshType.HeroSkin;
    }
}
