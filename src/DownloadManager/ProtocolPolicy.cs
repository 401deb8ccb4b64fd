using System;
using System.IO;

namespace DownloadManager
{
    /// <summary>
    /// Chooses how a download source is fetched: an existing local file is read from disk, any
    /// other source is an FTP address whose "ftp://" the remote listing stripped.
    /// </summary>
    public class ProtocolPolicy
    {
        public Uri GetSourceUri(string strSourcePath)
        {
            if (File.Exists(strSourcePath))
            {
                return new Uri(Path.GetFullPath(strSourcePath));
            }
            return new Uri("ftp://" + strSourcePath);
        }
    }
}
