namespace CyneRa.Legacy
{
    //Options always need to be added to the very end 
    public enum EnuDesignType
    {
        /// <summary>
        /// -1 means no design metadata is saved; new members go at the end, with values not used
        /// before.
        /// </summary>
        NoModule = -1,//do not save any design meta data
        Normal = 0,
        Shaper = 1,
        /// <summary>
        /// The gaps in the numbering, such as 2, 3 and 5, are left unused; those numbers are not to
        /// be reused.
        /// </summary>
        Voxel = 4,
        Curator = 7,
        Competition = 10,
        Hero = 11,
        Planet = 12,
        Sketch = 13,
        HeroHair = 100,     //*these () were Hero Customisation Add-on
        HeroEye = 101,      //*these () were Hero Customisation Add-on
        HeroNose = 102,     //*these () were Hero Customisation Add-on
        HeroMouth = 103,    //*these () were Hero Customisation Add-on
        HeroEar = 104,      //*these () were Hero Customisation Add-on
        HeroBeard = 105,    //*these () were Hero Customisation Add-on
        HeroHead = 106,     //*these () were Hero Customisation Add-on
        HeroCostume = 107,  //*these () were Hero Customisation Add-on
        HeroBack = 108,     //*these () were Hero Customisation Add-on
        HeroRightHand = 109,//*these () were Hero Customisation Add-on
        HeroBase = 110,     //*these () were Hero Customisation Add-on
        HeroAura = 111,     //*these () were Hero Customisation Add-on
        HeroPose = 112,     //*these () were Hero Customisation Add-on
        HeroSkin = 113,     //*these () were Hero Customisation Add-on
        HeroLeftHand = 114,
        HeroLook = 115,     //*used by ScenePlayerCustomisation to encode hero look requested via webpage url
        LoadedHero = 99,    // the first of the hero parts' numbers: types from here on are parts of a hero (DesignManager)
        // Names the code uses that were not declared, with numbers not used before.
        Advance = 14,
        Shapes = 15,
        Brain = 16,
        Hand = 17,
        Snow = 18,
        TestTube = 19,
        NotSet = -2,
        Unknown = -3
    }
}
