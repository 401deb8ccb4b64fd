using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DownloadManager;

namespace PluginPayload
{
    public sealed class FTPFileListingProvider : IFileListingProvider
    {
        private Uri FtpUri
        {
            get; set;
        }

        public string RootPath
        {
            get
            {
                return FtpUri.AbsolutePath;
            }
        }


        public FTPFileListingProvider(string strFtpUri)
        {
            if (string.IsNullOrEmpty(strFtpUri))
            {
                throw new ArgumentOutOfRangeException("strFtpUri");
            }

            const string strFtpPrefix = "ftp://";
            if (!strFtpUri.StartsWith(strFtpPrefix))
            {
                strFtpUri = strFtpPrefix + strFtpUri;
            }
            if (!strFtpUri.EndsWith("/"))
            {
                strFtpUri = strFtpUri + "/";
            }

            FtpUri = new Uri(strFtpUri);
        }

        public ICollection<string> GetFileListing()
        {
            List<string> lstFileListings = null;
            StringBuilder sbFilenames = new StringBuilder();
            try
            {
                FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(FtpUri);
                ftpRequest.UseBinary = true;
                ftpRequest.Proxy = DownloadManager.Proxy.WebProxy;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                using WebResponse response = ftpRequest.GetResponse();
                // Some responses come back as an HTML page instead of a plain listing, so those
                // are scraped for links.
                if (response.Headers.AllKeys.Contains("Content-Type") && response.Headers["Content-Type"].ToLower().StartsWith("text/html"))
                {
                    return ParseAsHTML(response);
                }

                StreamReader streamReader = new StreamReader(response.GetResponseStream());

                string strUriPath = FtpUri.AbsoluteUri;
                const string strFtpPrefix = "ftp://";
                strUriPath = strUriPath.Remove(0, strFtpPrefix.Length);
                string strFilename = streamReader.ReadLine();
                while (strFilename != null)
                {
                    sbFilenames.Append(strUriPath);
                    sbFilenames.Append(strFilename);
                    sbFilenames.Append("\n");
                    strFilename = streamReader.ReadLine();
                }
                // Drops the final newline so Split yields no empty last entry; with no lines read,
                // LastIndexOf gives -1, Remove throws, and the catch returns null.
                sbFilenames.Remove(sbFilenames.ToString().LastIndexOf('\n'), 1);
                streamReader.Close();
                response.Close();

                string[] strFilenames = sbFilenames.ToString().Split('\n');
                lstFileListings = new List<string>(strFilenames);
            }
            catch (Exception)
            {
                lstFileListings = null;
            }

            return lstFileListings;
        }

        private ICollection<string> ParseAsHTML(WebResponse response)
        {
            StreamReader streamReader = new StreamReader(response.GetResponseStream());

            List<string> lstFilenames = new List<string>();

            string strResponseLine = streamReader.ReadLine();
            // Captures the link text before "</A>", such as "Foo_003.cab" from ">Foo_003.cab</A>":
            // word characters, an underscore, optional leading zeros, then a number starting with
            // 1-9.
            Regex pathRegex = new Regex(@">(?<path>[\w]+_0*[1-9][0-9]*\.[Cc][Aa][Bb])+</A>", RegexOptions.IgnoreCase);
            string strUriPath = FtpUri.AbsoluteUri;
            const string strFtpPrefix = "ftp://";
            strUriPath = strUriPath.Remove(0, strFtpPrefix.Length);
            while (strResponseLine != null)
            {
                if (strResponseLine.ToLower().Contains("href"))
                {
                    Match match = pathRegex.Match(strResponseLine);
                    if (match.Success && match.Groups["path"] != null)
                    {
                        strResponseLine = match.Groups["path"].Value;
                        if (!string.IsNullOrEmpty(strResponseLine))
                        {
                            lstFilenames.Add(strUriPath + strResponseLine);
                        }
                    }
                }
                strResponseLine = streamReader.ReadLine();
            }
            streamReader.Close();
            response.Close();
            return lstFilenames;
        }
    }
}
