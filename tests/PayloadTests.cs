/*
 * Runs Payload end to end against temporary folders and, in some tests, a local FTP server. It
 * checks picking the newest cabinet for a prefix, validating the local cabinet, comparing local
 * and remote versions, and updating by downloading the newest file and removing older ones. Before
 * it builds a Payload, each test sets the static LocalPayloadRoot, and also
 * DefaultRemotePayloadRoot when no listing provider is passed.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PluginPayload.Tests
{
    public class PayloadTests
    {
        [Fact]
        public void LatestPayloadHasTheHighestVersionOfThePrefix()
        {
            using (TestFiles files = new TestFiles())
            {
                string strServed = files.Folder("ftp");
                // For p_10 to be expected over p_9, versions must compare as numbers, not text;
                // pp_11, p_x and other_12 must be passed over despite higher or missing numbers.
                foreach (string strName in new[] { "p_9.cab", "p_10.cab", "pp_11.cab", "p_x.cab", "other_12.cab" })
                {
                    TestFiles.WriteCabinet(strServed, strName, 40);
                }
                string strLocal = files.Folder("local");
                foreach (string strName in new[] { "pp_1.cab", "p_x.cab", "other_5.cab" })
                {
                    TestFiles.WriteCabinet(strLocal, strName, 40);
                }
                Payload.DefaultRemotePayloadRoot = files.ServeFtp(strServed);
                Payload.LocalPayloadRoot = strLocal;

                Payload payload = new Payload("p");

                Assert.Equal(Payload.DefaultRemotePayloadRoot + "/p_10.cab", payload.GetLatestRemotePayloadFile());
                // The local folder holds pp_1, p_x and other_5, none a numbered p file, so no
                // local latest is expected.
                Assert.Null(payload.GetLatestLocalPayloadFile());
            }
        }

        [Fact]
        public void IsValidNeedsAWholeCabinet()
        {
            using (TestFiles files = new TestFiles())
            {
                // The local root does not exist yet, and IsValid is expected to return false
                // rather than throw.
                Payload.LocalPayloadRoot = Path.Combine(files.Root, "not yet");
                Payload payload = new Payload("p", new LocalFileListingProvider(files.Folder("remote")));
                Assert.False(payload.IsValid());

                string strLocal = files.Folder("not yet");
                TestFiles.WriteCabinet(strLocal, "p_1.cab", 40);
                // One whole 40-byte cabinet p_1 makes the payload valid.
                Assert.True(payload.IsValid());

                string strTruncated = TestFiles.WriteCabinet(strLocal, "p_2.cab", 40);
                // Keeps the first 39 bytes, so the size 40 in the header no longer matches the
                // length; the expected false means the newest file p_2 is judged, not p_1.
                File.WriteAllBytes(strTruncated, File.ReadAllBytes(strTruncated)[..39]);
                Assert.False(payload.IsValid());
            }
        }

        [Fact]
        public void IsLatestComparesTheNewestNames()
        {
            using (TestFiles files = new TestFiles())
            {
                Payload.LocalPayloadRoot = files.Folder("local");
                TestFiles.WriteCabinet(Payload.LocalPayloadRoot, "p_2.cab", 40);
                string strRemote = files.Folder("remote");
                // The remote p_2 is 50 bytes against the local 40, yet IsLatest is expected true,
                // so sizes play no part.
                TestFiles.WriteCabinet(strRemote, "p_2.cab", 50);
                Payload payload = new Payload("p", new LocalFileListingProvider(strRemote));
                Assert.True(payload.IsLatest());

                TestFiles.WriteCabinet(strRemote, "p_3.cab", 50);
                Assert.False(payload.IsLatest());

                // With a listing that cannot be fetched, the payload is expected to count as
                // latest.
                Payload unlisted = new Payload("p", new FTPFileListingProvider("127.0.0.1:" + TestFiles.FreePort()));
                Assert.True(unlisted.IsLatest());
            }
        }

        [Fact]
        public void UpdateDownloadsTheNewestAndDeletesOlderPayloads()
        {
            using (TestFiles files = new TestFiles())
            {
                string strServed = files.Folder("ftp");
                TestFiles.WriteCabinet(strServed, "p_3.cab", 40);
                // Written with 50 bytes, so its contents differ from every 40-byte file and the
                // byte check below can tell them apart.
                string strNewest = TestFiles.WriteCabinet(strServed, "p_4.cab", 50);
                Payload.LocalPayloadRoot = files.Folder("local");
                TestFiles.WriteCabinet(Payload.LocalPayloadRoot, "p_2.cab", 40);
                TestFiles.WriteCabinet(Payload.LocalPayloadRoot, "other_1.cab", 40);
                Payload.DefaultRemotePayloadRoot = files.ServeFtp(strServed);

                // Update is expected to hand back a download manager when a newer p file exists.
                Assert.NotNull(new Payload("p").Update());

                // p_2 is removed, other_1 is kept because its prefix differs, and p_3 is never
                // fetched.
                Assert.Equal(new[] { "other_1.cab", "p_4.cab" }, LocalNames());
                Assert.Equal(File.ReadAllBytes(strNewest), File.ReadAllBytes(Path.Combine(Payload.LocalPayloadRoot, "p_4.cab")));
                // No served file has prefix q, so Update is expected to return null.
                Assert.Null(new Payload("q").Update());
            }
        }

        [Fact]
        public void FailedDownloadKeepsTheOlderPayloads()
        {
            using (TestFiles files = new TestFiles())
            {
                string strServed = files.Folder("ftp");
                // A folder named like the newest cabinet, so its download fails; p_2 is still
                // expected afterwards, so older payloads stay when the new one does not arrive.
                files.Folder("ftp/p_5.cab");
                Payload.LocalPayloadRoot = files.Folder("local");
                TestFiles.WriteCabinet(Payload.LocalPayloadRoot, "p_2.cab", 40);
                Payload.DefaultRemotePayloadRoot = files.ServeFtp(strServed);

                Assert.NotNull(new Payload("p").Update());

                Assert.Equal(new[] { "p_2.cab" }, LocalNames());
            }
        }

        [Fact]
        public void UpdateCopiesFromALocalListingIntoAMissingFolder()
        {
            using (TestFiles files = new TestFiles())
            {
                string strSource = TestFiles.WriteCabinet(files.Folder("remote"), "p_4.cab", 50);
                // The local root is missing, so the download must create it.
                Payload.LocalPayloadRoot = Path.Combine(files.Root, "not yet");

                // A local listing gives disk paths, the case that ProtocolPolicy reads from disk
                // instead of over FTP.
                new Payload("p", new LocalFileListingProvider(files.Folder("remote"))).Update();

                Assert.Equal(File.ReadAllBytes(strSource), File.ReadAllBytes(Path.Combine(Payload.LocalPayloadRoot, "p_4.cab")));
            }
        }

        private static string[] LocalNames()
        {
            // Ordinal sorting keeps the expected arrays independent of directory order;
            // "other_1.cab" sorts before "p_4.cab".
            return Directory.GetFiles(Payload.LocalPayloadRoot).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();
        }
    }
}
