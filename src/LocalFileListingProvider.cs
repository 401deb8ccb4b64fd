/*
 * Lists files in a local directory through FileIOOperations.FindAllFilesInDirectory, passing false
 * as its second argument; RootPath is the directory given to the constructor.
 */
using System.Collections.Generic;
using Utilities;

namespace PluginPayload
{
    public sealed class LocalFileListingProvider : IFileListingProvider
    {
        public string RootPath
        {
            get;
            private set;
        }


        public LocalFileListingProvider(string strLocalFileRootPath)
        {
            RootPath = strLocalFileRootPath;
        }

        public System.Collections.Generic.ICollection<string> GetFileListing()
        {
            return FileIOOperations.FindAllFilesInDirectory(RootPath, false);
        }
    }
}
