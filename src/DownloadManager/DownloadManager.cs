using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Interfaces.Applications.Objects;

namespace DownloadManager
{
    /// <summary>
    /// Downloads each source file asset to its destination path, one after the other, and then
    /// reports the outcome once through DownloadCompleted.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        private ProtocolPolicy m_ProtocolPolicy;
        private Dictionary<IFileAsset, string> m_dictDownloadFiles = new Dictionary<IFileAsset, string>();
        private int m_nTotalDownloads;

        public event DownloadCompletedDelegate DownloadCompleted;

        public DownloadManager(ProtocolPolicy protocolPolicy)
        {
            m_ProtocolPolicy = protocolPolicy;
        }

        public void SetTotalDownloads(int nTotalDownloads)
        {
            m_nTotalDownloads = nTotalDownloads;
        }

        /// <param name="dictDownloadFiles">Maps each source file asset to its destination path</param>
        public void SetListOfDownloadFiles(Dictionary<IFileAsset, string> dictDownloadFiles)
        {
            m_dictDownloadFiles = dictDownloadFiles;
        }

        public Dictionary<IFileAsset, string> GetListOfDownloadFiles()
        {
            return m_dictDownloadFiles;
        }

        /// <summary>
        /// Runs synchronously; the status is SUCCESS only when as many downloads completed as
        /// SetTotalDownloads set.
        /// </summary>
        public void DownloadFiles()
        {
            int nCompletedDownloads = 0;
            foreach (KeyValuePair<IFileAsset, string> download in m_dictDownloadFiles)
            {
                try
                {
                    DownloadFile(download.Key.FullPath, download.Value);
                    nCompletedDownloads++;
                }
                catch (Exception)
                {
                    // a failed download is counted as not completed; the others still run
                    continue;
                }
            }

            eStatus status = nCompletedDownloads == m_nTotalDownloads ? eStatus.SUCCESS : eStatus.FAILURE;
            if (DownloadCompleted != null)
            {
                DownloadCompleted(new DownloadStatus(status));
            }
        }

        private void DownloadFile(string strSourcePath, string strDestinationPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(strDestinationPath)));
            WebRequest request = WebRequest.Create(m_ProtocolPolicy.GetSourceUri(strSourcePath));
            request.Proxy = Proxy.WebProxy;
            using (WebResponse response = request.GetResponse())
            using (Stream sourceStream = response.GetResponseStream())
            using (FileStream destinationStream = File.Create(strDestinationPath))
            {
                sourceStream.CopyTo(destinationStream);
            }
        }
    }
}
