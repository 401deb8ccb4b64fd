using Interfaces.Applications.Objects;

namespace DownloadManager
{
    /// <summary>
    /// A file asset for the path it is given, as a file listing returned it.
    /// </summary>
    public class GenericFileAsset : IFileAsset
    {
        public string FullPath
        {
            get;
            private set;
        }

        public GenericFileAsset(string strFullPath)
        {
            FullPath = strFullPath;
        }
    }
}
