/*
 * A source of file paths and the root they come from.
 */
using System.Collections.Generic;

namespace PluginPayload
{
    public interface IFileListingProvider
    {
        ICollection<string> GetFileListing();
        string RootPath { get; }
    }
}
