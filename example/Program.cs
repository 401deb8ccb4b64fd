/*
 * Points the payload library's static remote and local roots at the command-line folders, then
 * builds a Payload for the given prefix and prints the newest remote file. If the local payload is
 * already the latest it stops; otherwise it calls Update and prints the local state again.
 */
using System;
using Interfaces.Applications.Objects;
using PluginPayload;

namespace PluginPayloadExample
{
    /// <summary>
    /// Updates a local payload folder from an FTP server, as a caller of the library does:
    /// Example REMOTE LOCAL PREFIX.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- REMOTE LOCAL PREFIX");
                // Exit code 2 marks a usage error.
                return 2;
            }

            // These roots are static, so they apply to every Payload.
            Payload.DefaultRemotePayloadRoot = args[0];
            Payload.LocalPayloadRoot = args[1];
            Payload payload = new Payload(args[2]);

            Console.WriteLine("latest remote payload: " + payload.GetLatestRemotePayloadFile());
            if (PrintLocalPayload(payload))
            {
                return 0;
            }

            IDownloadManager downloadManager = payload.Update();
            Console.WriteLine(downloadManager != null ? "Update returned a download manager" : "Update returned null");
            PrintLocalPayload(payload);
            // Returns 0 even when Update returned null.
            return 0;
        }

        /// <returns>whether the local payload is the latest</returns>
        private static bool PrintLocalPayload(Payload payload)
        {
            bool bIsLatest = payload.IsLatest();
            Console.WriteLine("latest local payload: " + payload.GetLatestLocalPayloadFile());
            Console.WriteLine("valid: " + payload.IsValid());
            Console.WriteLine("latest: " + bIsLatest);
            return bIsLatest;
        }
    }
}
