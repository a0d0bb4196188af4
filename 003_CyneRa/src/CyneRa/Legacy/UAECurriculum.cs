namespace CyneRa.Legacy
{
    /// <summary>
    /// The curricula a UAE account may have; LoginManager keeps a UAE user's curriculum within Elemantry..Secondary.
    /// The UAE region's default curriculum is 4 (SocialManager's config), the last of the range.
    /// </summary>
    public enum UAECurriculum
    {
        Elemantry = 2,
        Secondary = 4
    }
}
