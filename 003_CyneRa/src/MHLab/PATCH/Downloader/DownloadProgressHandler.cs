/*
 * Event handler signature for download progress, taking a sender and DownloadEventArgs.
 */
namespace MHLab.PATCH.Downloader
{
    public delegate void DownloadProgressHandler(object sender, DownloadEventArgs e);
}
