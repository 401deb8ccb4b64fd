using System.Collections.Generic;
using System.IO;

namespace Utilities
{
    public static class FileIOOperations
    {
        /// <summary>
        /// Paths of the files in the folder, and in its subfolders when bRecursive is set. An empty
        /// path is the working directory; a folder that does not exist holds no files.
        /// </summary>
        public static ICollection<string> FindAllFilesInDirectory(string strDirectory, bool bRecursive)
        {
            if (string.IsNullOrEmpty(strDirectory))
            {
                strDirectory = Directory.GetCurrentDirectory();
            }
            if (!Directory.Exists(strDirectory))
            {
                return new List<string>();
            }
            SearchOption searchOption = bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return new List<string>(Directory.GetFiles(strDirectory, "*", searchOption));
        }
    }
}
