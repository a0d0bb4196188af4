namespace CyneRa.Legacy
{
    /// <summary>
    /// Why a login of the sync-user popup failed, as PopupSyncUser.LoginUserResponse reads failReason: while creating an
    /// account, 0 asks for a username (the profile is to be completed) with the server's suggestion.
    /// </summary>
    public enum LoginError
    {
        CompleteProfile = 0
    }
}
