/*
 * Checks both listing providers against real files: an FTP listing from a local pyftpdlib server
 * and a local folder listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PluginPayload.Tests
{
    public class ListingTests
    {
        [Fact]
        public void FtpListingNamesEachFileUnderTheServerAddress()
        {
            using (TestFiles files = new TestFiles())
            {
                string strServed = files.Folder("ftp");
                TestFiles.WriteCabinet(files.Folder("ftp/payloads"), "p_1.cab", 40);
                files.Folder("ftp/empty");
                string strAddress = files.ServeFtp(strServed);

                // Only p_1.cab is expected, named by server address and folder rather than by its
                // path on disk.
                Assert.Equal(new[] { strAddress + "/payloads/p_1.cab" }, new FTPFileListingProvider(strAddress + "/payloads").GetFileListing());
                // An empty folder and a port with nothing listening are both expected to give
                // null, not an empty collection.
                Assert.Null(new FTPFileListingProvider(strAddress + "/empty").GetFileListing());
                Assert.Null(new FTPFileListingProvider("127.0.0.1:" + TestFiles.FreePort()).GetFileListing());
                // An empty address is expected to be refused by the constructor itself.
                Assert.Throws<ArgumentOutOfRangeException>(() => new FTPFileListingProvider(""));
            }
        }

        [Fact]
        public void LocalListingHoldsTheFolderFilesAndNotThoseOfSubfolders()
        {
            using (TestFiles files = new TestFiles())
            {
                string strFolder = files.Folder("local");
                string strFile = TestFiles.WriteCabinet(strFolder, "p_1.cab", 40);
                // p_2.cab sits in a subfolder, so the listing must leave it out.
                TestFiles.WriteCabinet(files.Folder("local/sub"), "p_2.cab", 40);

                ICollection<string> colListing = new LocalFileListingProvider(strFolder).GetFileListing();

                Assert.Equal(new[] { strFile }, colListing);
            }
        }
    }
}
