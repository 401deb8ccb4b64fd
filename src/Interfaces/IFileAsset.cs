namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// A file to download, known by its source path.
    /// </summary>
    public interface IFileAsset
    {
        string FullPath { get; }
    }
}
