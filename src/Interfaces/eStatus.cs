/*
 * Outcome of DownloadFiles: SUCCESS when the completed count equals SetTotalDownloads.
 */
namespace Interfaces.Applications.Objects
{
    public enum eStatus
    {
        SUCCESS,
        FAILURE
    }
}
