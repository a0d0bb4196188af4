namespace CyneRa.Legacy
{
    /// <summary>
    /// Interface to open url in android native browser.
    /// </summary>
    public interface IAndroidDeepLinking
    {
        void OpenURL(string url);
    }
}
