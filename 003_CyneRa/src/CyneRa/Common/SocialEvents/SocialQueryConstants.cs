namespace CyneRa.Common.SocialEvents
{
    public static class SocialQueryConstants
    {
        /// <summary>
        /// Callback uid is the message id.
        /// </summary>
        public const string SocialQueryEvent_OnQueryReplied = nameof(SocialQueryEvent_OnQueryReplied);

        /// <summary>
        /// SocialQueryData - extensionRequestData - as SocialQueryGetFileData, noResponseCallback is required.
        /// </summary>
        public const string SocialQueryEvent_Request_GetMeshFile = "SocialQueryEvent_Request_GetFile";

        /// <summary>
        /// Event can be reply to the game module that receives the file from server.
        /// </summary>
        public const string SocialQueryEvent_OnGetFileReplied = nameof(SocialQueryEvent_OnGetFileReplied);

        /// <summary>
        /// SocialQueryData - extensionRequestData - as SocialQueryGetFileData, noResponseCallback is required.
        /// </summary>
        public const string SocialQueryEvent_Request_GetCoverPicture = nameof(SocialQueryEvent_Request_GetCoverPicture);

        /// <summary>
        /// SocialQueryData - extensionRequestData - as SocialQueryGetFileData, noResponseCallback is required.
        /// </summary>
        public const string SocialQueryEvent_Request_GetUserPicture = nameof(SocialQueryEvent_Request_GetUserPicture);

        public const string SocialQueryEvent_Request_LoadMeshTextureWWW = "SocialQueryEvent_Request_LoadMeshTextureWWW";
        public const string SocialQueryEvent_Request_GetComments = "SocialQueryEvent_Request_GetComments";
        public const string SocialQueryEvent_Request_AddComment = "SocialQueryEvent_Request_AddComment";
    }
}
