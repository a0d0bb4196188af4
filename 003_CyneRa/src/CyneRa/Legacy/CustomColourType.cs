namespace CyneRa.Legacy
{
    //When including a new custom colour type, please also add a billboard icon for it to CustomColourHandler
    public enum CustomColourType
    {
        Background = 0,
        /// <summary>
        /// Value 1 is kept so that stored numbers for the later members do not shift.
        /// </summary>
        Lighting=1, //Deprecated; Lighting is replaced with individual light color custom types
        Shape=2, //AddNewCustomColour as illuminated
        AvatarSkin=3,
        AvatarHair=4,
        AvatarPaint=5,
        AvatarPreset=6,
        Blocks=7,
        // Values the callers use that were missing:
        PartTint
    }
}
