/*
 * Manages numbered payload files named "<prefix>_<number>.cab", kept in a local folder and
 * published in a remote listing. Both listings go through SelectLatestPayloadFile, which keeps
 * names that match and picks the highest number. Update maps the newest remote file to a path
 * under LocalPayloadRoot and starts the download manager. When a download succeeds,
 * HandlePayloadDownloaded deletes every other matching local payload. IsValid passes the newest
 * local payload to Secure.Verify, and IsLatest compares the local and remote names. Init reads
 * both static roots, so set them before constructing a Payload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Interfaces.Applications.Objects;
using DownloadManager;
using System.Text.RegularExpressions;
using System.IO;
using TorritixSecurityManager;

namespace PluginPayload
{
    public class Payload : IPayload
    {
        /// <summary>
        /// Holds the prefix with "_" appended, e.g. "Foo" becomes "Foo_". It is used both in the
        /// file-name regex and as the offset where the version digits start.
        /// </summary>
        private string m_strPayloadPrefix;
        /// <summary>
        /// Created once per instance in Init; Update subscribes to it, fills it and returns it.
        /// </summary>
        private DownloadManager.DownloadManager m_PayloadFilesDownloadManager;

        /// <summary>
        /// Path to location where payloads are downloaded locally
        /// This should be set prior to creating payload instances.
        /// </summary>
        public static string LocalPayloadRoot { get; set; }

        /// <summary>
        /// Default remote location where payloads are downloaded from.
        /// </summary>
        public static string DefaultRemotePayloadRoot { get; set; }

        private IFileListingProvider RemoteFileListing
        {
            get; set;
        }

        private IFileListingProvider LocalFileListing
        {
            get; set;
        }


        /// <summary>
        /// An empty LocalPayloadRoot gives the local listing an empty directory and makes
        /// MakeDestinationPath return a bare file name.
        /// </summary>
        static Payload()
        {
            LocalPayloadRoot = "";
            DefaultRemotePayloadRoot = "ftp.payloads.example";
        }

        /// <param name="strPayloadPrefix">Acts as the filename prefix of the payload file to download</param>
        public Payload(string strPayloadPrefix)
        {
            Init(strPayloadPrefix, null);
        }

        private object m_ContentListingDownloadLock=new object();

        /// <param name="strPayloadPrefix">Acts as the filename prefix of the payload file to download</param>
        public Payload(string strPayloadPrefix, IFileListingProvider remoteFileListing)
        {
            Init(strPayloadPrefix, remoteFileListing);
        }

        /// <summary>
        /// A null or empty prefix throws. A null provider falls back to FTP on
        /// DefaultRemotePayloadRoot as it is at this moment. The local listing also takes
        /// LocalPayloadRoot now, so later changes to it leave existing instances unchanged.
        /// </summary>
        private void Init(string strPayloadPrefix, IFileListingProvider remoteFileListing)
        {
            if (string.IsNullOrEmpty(strPayloadPrefix))
            {
                throw new System.ArgumentOutOfRangeException("strPayloadPrefix");
            }

            m_strPayloadPrefix = strPayloadPrefix + "_";
            m_PayloadFilesDownloadManager = new DownloadManager.DownloadManager(new ProtocolPolicy());
            if (remoteFileListing == null)
            {
                remoteFileListing = new FTPFileListingProvider(DefaultRemotePayloadRoot);
            }
            RemoteFileListing = remoteFileListing;

            LocalFileListing = new LocalFileListingProvider(LocalPayloadRoot);
        }



        /// <returns>returns null if the remote and local file listings could not be compared</returns>
        public IDownloadManager Update()
        {
            // This is null when the remote listing failed or held no matching payload; then
            // nothing is downloaded.
            Dictionary<IFileAsset, string> dictDownloads = CreateDownloadDictionaryForUpdate();

            if (dictDownloads != null)
            {
                // The handler is attached before DownloadFiles starts, so the cleanup runs once
                // the download finishes.
                m_PayloadFilesDownloadManager.DownloadCompleted += new DownloadCompletedDelegate(HandlePayloadDownloaded);
                // The map holds only one entry, so this count is 1.
                m_PayloadFilesDownloadManager.SetTotalDownloads(dictDownloads.Count);
                m_PayloadFilesDownloadManager.SetListOfDownloadFiles(dictDownloads);
                m_PayloadFilesDownloadManager.DownloadFiles();

                return m_PayloadFilesDownloadManager;
            }

            return null;
        }

        /// <summary>
        /// On SUCCESS, the file names of the download destinations are the ones to keep; any other
        /// status deletes nothing.
        /// </summary>
        private void HandlePayloadDownloaded(Interfaces.Applications.Objects.IStatus status)
        {
            if (status.Status == eStatus.SUCCESS)
            {
                Dictionary<IFileAsset, string> dictDownloadedFiles = m_PayloadFilesDownloadManager.GetListOfDownloadFiles();
                List<string> lstExceptions = new List<string>();
                foreach (string filePath in dictDownloadedFiles.Values)
                {
                    lstExceptions.Add(Path.GetFileName(filePath));
                }

                // delete the other payloads (exceptions)
                DeleteObsoletePayloads(lstExceptions);
            }
        }

        /// <summary>
        /// Deletes each local file whose name matches the payload pattern and is not in
        /// colExceptions; a null colExceptions deletes every match. Any failure on one file skips
        /// that file and the loop goes on.
        /// </summary>
        private void DeleteObsoletePayloads(ICollection<string> colExceptions)
        {
            ICollection<string> colFileListing = LocalFileListing.GetFileListing();
            foreach (string filePath in colFileListing)
            {
                string strFilename = Path.GetFileName(filePath);
                try
                {
                    if (IsRelevantPayloadFilename(strFilename))
                    {
                        if (colExceptions == null || !colExceptions.Contains(strFilename))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
                catch (Exception)
                {
                    // purposely ignore this exception as this will not leave the setup in a bad state
                    // If the payload has to be updated, it will check then.
                    continue;
                }
            }
        }
        /// <summary>
        /// Returns false when no local payload matches, or when Secure.Verify rejects the newest
        /// one.
        /// </summary>
        public bool IsValid()
        {
            string strPayloadPath = GetLatestLocalPayloadFile();
            if (string.IsNullOrEmpty(strPayloadPath))
            {
                return false;
            }
            Secure security = new Secure();
            if (!security.Verify(strPayloadPath))
            {
                return false;
            }

            return true;
        }

        public string GetLatestRemotePayloadFile()
        {
            return SelectLatestPayloadFile(RemoteFileListing.GetFileListing());
        }

        public string GetLatestLocalPayloadFile()
        {
            return SelectLatestPayloadFile(LocalFileListing.GetFileListing());
        }

        /// <summary>
        /// Numbers are compared as integers, so with prefix "Foo_" the list ["Foo_2.cab",
        /// "Foo_10.cab", "Bar_11.cab"] yields "Foo_10.cab". Because the test is strict, a tie keeps
        /// the first seen. Starting at -1 lets version 0 win, while a number that fails to parse
        /// also gives -1 and never wins. A null list returns null.
        /// </summary>
        private string SelectLatestPayloadFile(ICollection<string> lstFilenames)
        {
            string strLatestPayload = null;
            int nCurrentVersion = -1;

            if (lstFilenames != null)
            {
                foreach (string filePath in lstFilenames)
                {
                    string strFilename = Path.GetFileName(filePath);
                    if (IsRelevantPayloadFilename(strFilename))
                    {
                        int nVersion = ExtractPayloadVersion(strFilename);
                        if (nCurrentVersion < nVersion)
                        {
                            nCurrentVersion = nVersion;
                            strLatestPayload = filePath;
                        }
                    }
                }
            }

            return strLatestPayload;
        }

        private bool IsRelevantPayloadFilename(string strFilename)
        {
            strFilename = Path.GetFileName(strFilename);
            // The pattern is anchored at both ends and allows only digits between the prefix and
            // ".cab". The prefix part is case-sensitive; only the extension ignores case.
            Regex rex = new Regex(@"^" + m_strPayloadPrefix + "[0-9]+\\.[Cc][Aa][Bb]$");
            if (rex.IsMatch(strFilename))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// This assumes that the given txt file has been matched w/ the given prefix
        /// </summary>
        private int ExtractPayloadVersion(string strFilename)
        {
            int nPayloadVersion = -1;
            int nPostPrefixBeginning = m_strPayloadPrefix.Length;
            // For "Foo_0012.cab" with prefix "Foo_", the digits start at 4 and ".cab" is at 8, so
            // the substring is "0012" and the result is 12. Digits beyond the int range return -1.
            int nPostPrefixLength = strFilename.IndexOf(".cab", StringComparison.CurrentCultureIgnoreCase) - nPostPrefixBeginning;
            string strVersionString = strFilename.Substring(nPostPrefixBeginning, nPostPrefixLength);
            try
            {
                nPayloadVersion = int.Parse(strVersionString);
            }
            catch (ArgumentNullException)
            {
                nPayloadVersion = -1;
            }
            catch (FormatException)
            {
                nPayloadVersion = -1;
            }
            catch (OverflowException)
            {
                nPayloadVersion = -1;
            }

            return nPayloadVersion;
        }

        /// <summary>
        /// Names are compared as strings, so "Foo_01.cab" and "Foo_1.cab" count as different even
        /// though both are version 1. If the remote side can't be read, a valid local payload
        /// counts as latest.
        /// </summary>
        public bool IsLatest()
        {
            string strLocalLatestPayload = GetLatestLocalPayloadFile();
            if (!string.IsNullOrEmpty(strLocalLatestPayload))
            {
                // get just the filename
                strLocalLatestPayload = Path.GetFileName(strLocalLatestPayload);
            }

            string strRemoteLatestPayload = GetLatestRemotePayloadFile();
            if (!string.IsNullOrEmpty(strRemoteLatestPayload))
            {
                strRemoteLatestPayload = Path.GetFileName(strRemoteLatestPayload);
            }

            // if we have a valid payload locally
            // and [the remote payloads cannot be determined or
            // the current local payload matches the latest remote payload]
            // then the local payload is the latest version
            if (IsValid() && (string.IsNullOrEmpty(strRemoteLatestPayload) || strLocalLatestPayload == strRemoteLatestPayload))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a one-entry map from the remote asset to its local destination, or null when no
        /// remote payload was found.
        /// </summary>
        private Dictionary<IFileAsset, string> CreateDownloadDictionaryForUpdate()
        {
            Dictionary<IFileAsset, string> dictDownloads = null;

            IFileAsset sourceFile = MakeSourceFileAsset();
            if (sourceFile != null)
            {
                dictDownloads = new Dictionary<IFileAsset, string>();
                string destPath = MakeDestinationPath(sourceFile.FullPath);
                dictDownloads.Add(sourceFile, destPath);
            }

            return dictDownloads;
        }

        private IFileAsset MakeSourceFileAsset()
        {
            string strRemotePayloadPath = GetLatestRemotePayloadFile();

            IFileAsset source = null;
            if (!string.IsNullOrEmpty(strRemotePayloadPath))
            {
                source = new GenericFileAsset(strRemotePayloadPath);
            }

            return source;
        }

        /// <summary>
        /// With LocalPayloadRoot "C:\p" and source "host/dir/Foo_3.cab", this gives
        /// "C:\p\Foo_3.cab"; with an empty root, only "Foo_3.cab".
        /// </summary>
        private string MakeDestinationPath(string strSourceFile)
        {
            StringBuilder sbDestination = new StringBuilder(LocalPayloadRoot);
            if (!string.IsNullOrEmpty(LocalPayloadRoot))
            {
                sbDestination.Append(System.IO.Path.DirectorySeparatorChar);
            }
            sbDestination.Append(System.IO.Path.GetFileName(strSourceFile));
            return sbDestination.ToString();
        }
    }
}
