/*
 * Sets up each test's files: a fresh temporary root, subfolders under it, cabinets with the header
 * Secure.Verify checks, and an FTP server child process on a free loopback port. Dispose stops the
 * server before deleting the root.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Payload's roots are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PluginPayload.Tests
{
    /// <summary>
    /// A temporary folder for one test, and Debian's pyftpdlib serving it on a free port.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        /// <summary>
        /// Set by ServeFtp; Dispose kills it only when present.
        /// </summary>
        private Process m_FtpServer;

        public string Root { get; private set; }

        public int Port { get; private set; }

        public TestFiles()
        {
            // A new uniquely named folder for each instance, so tests cannot see each other's
            // files.
            Root = Directory.CreateTempSubdirectory("payload").FullName;
        }

        public string Folder(string strName)
        {
            // Creates any missing intermediate folders, such as "ftp" for "ftp/payloads", does
            // nothing if it exists, and returns the full path.
            return Directory.CreateDirectory(Path.Combine(Root, strName)).FullName;
        }

        /// <summary>
        /// Writes a whole cabinet of nLength bytes: "MSCF", then the length at offset 8.
        /// </summary>
        public static string WriteCabinet(string strFolder, string strName, int nLength)
        {
            byte[] arrData = new byte[nLength];
            // Seeding with the length makes cabinets of equal length identical and different
            // lengths differ.
            new Random(nLength).NextBytes(arrData);
            "MSCF"u8.CopyTo(arrData);
            // Writes bytes 8 to 11, so nLength must be at least 12.
            BinaryPrimitives.WriteInt32LittleEndian(arrData.AsSpan(8), nLength);
            string strPath = Path.Combine(strFolder, strName);
            File.WriteAllBytes(strPath, arrData);
            return strPath;
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose an unused port, which is read back and released for
            // the caller to bind or leave idle.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        /// <returns>"127.0.0.1:PORT", the address of the server that serves strFolder</returns>
        public string ServeFtp(string strFolder)
        {
            Port = FreePort();
            m_FtpServer = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -d " + strFolder)
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            // Draining both redirected streams keeps the child from stalling on a full pipe.
            m_FtpServer.BeginErrorReadLine();
            m_FtpServer.BeginOutputReadLine();
            // Polls up to 100 times at 100 ms, about ten seconds, until a TCP connection succeeds.
            for (int nTry = 0; nTry < 100; nTry++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return "127.0.0.1:" + Port;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("pyftpdlib did not start");
        }

        public void Dispose()
        {
            if (m_FtpServer != null)
            {
                m_FtpServer.Kill();
                m_FtpServer.WaitForExit();
            }
            // Runs after the server has exited, so the folder is no longer being served when it is
            // removed.
            Directory.Delete(Root, true);
        }
    }
}
