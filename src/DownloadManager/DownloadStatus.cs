/*
 * The SUCCESS or FAILURE that DownloadFiles hands to DownloadCompleted handlers, set once by the
 * constructor.
 */
using Interfaces.Applications.Objects;

namespace DownloadManager
{
    public class DownloadStatus : IStatus
    {
        public eStatus Status
        {
            get;
            private set;
        }

        public DownloadStatus(eStatus status)
        {
            Status = status;
        }
    }
}
