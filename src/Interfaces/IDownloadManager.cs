namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// A download in progress or done, as Payload.Update hands it to its caller.
    /// </summary>
    public interface IDownloadManager
    {
    }
}
