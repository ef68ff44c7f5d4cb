/*
 * Holds one download progress snapshot and derives a whole-number completion percentage from the
 * overall byte counts.
 */
using System;

namespace Brarovo.Deployment.Update
{
    public sealed class DownloadProgressInfo
    {
        public DownloadProgressInfo(long bytesToDownload, long bytesDownloaded,
                                    long totalBytesDownloaded, TimeSpan timeElapsed)
        {
            TotalBytesToDownload = bytesToDownload;
            BytesDownloaded = bytesDownloaded;
            TotalBytesDownloaded = totalBytesDownloaded;
            TimeElapsed = timeElapsed;

            // Integer division truncates, so 50 of 200 bytes gives 25 and 199 of 200 gives 99. A
            // zero on either side gives 0 instead of dividing by zero.
            PercentageCompleted = TotalBytesDownloaded != 0 && TotalBytesToDownload != 0 ? (int)(TotalBytesDownloaded * 100 / TotalBytesToDownload) : 0;
        }

        public long TotalBytesToDownload { get; }

        public long TotalBytesDownloaded { get; }

        public long BytesDownloaded { get; }

        public TimeSpan TimeElapsed { get; }

        public int PercentageCompleted { get; }
    }
}
