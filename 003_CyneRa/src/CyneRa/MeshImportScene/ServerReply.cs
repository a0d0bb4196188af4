namespace CyneRa.MeshImportScene
{
    /// <summary>
    /// The "result" value of a server reply.
    /// </summary>
    public enum ServerReply
    {
        Failed = 0,
        Success = 1
    }
}
