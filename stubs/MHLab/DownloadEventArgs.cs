// Stand-in for MHLab.PATCH.Downloader.DownloadEventArgs (MHLab PATCH): the progress of a download.
using System;

namespace MHLab.PATCH.Downloader
{
    public class DownloadEventArgs : EventArgs
    {
        public long BytesReceived { get; set; }
        public long TotalBytes { get; set; }
        public int Percentage => TotalBytes > 0 ? (int)(BytesReceived * 100 / TotalBytes) : 0;
    }
}
