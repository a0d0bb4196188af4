namespace CyneRa.OAuth2
{
    /// <summary>The OAuth services by the numbers the server sends (each service class's serviceEnum).</summary>
    public enum oAuthEnum
    {
        apple = 0,
        clever = 1,
        google = 2,
        microsoft = 3,
        schoology = 4,
        uaemoe = 5,
        uaeese = 6,
        check_sso_service = 7
    }
}
