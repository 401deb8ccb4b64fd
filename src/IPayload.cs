/*
 * Operations for finding, checking and downloading the newest numbered payload file.
 */
using Interfaces.Applications.Objects;

namespace PluginPayload
{
    public interface IPayload
    {
        IDownloadManager Update();
        bool IsValid();
        bool IsLatest();
        string GetLatestRemotePayloadFile();
        string GetLatestLocalPayloadFile();
    }
}
