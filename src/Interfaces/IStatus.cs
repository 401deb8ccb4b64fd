namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// The outcome that a download manager reports when its downloads are done.
    /// </summary>
    public interface IStatus
    {
        eStatus Status { get; }
    }
}
