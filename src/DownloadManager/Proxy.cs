using System.Net;

namespace DownloadManager
{
    public static class Proxy
    {
        /// <summary>
        /// The proxy that FTP requests go through; left null, they connect directly.
        /// </summary>
        public static IWebProxy WebProxy { get; set; }
    }
}
