/*
 * Handler type for DownloadCompleted, raised once each DownloadFiles call with its overall status.
 */
using Interfaces.Applications.Objects;

namespace DownloadManager
{
    public delegate void DownloadCompletedDelegate(IStatus status);
}
