using System.IO;

namespace Ixvotor.Core.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// The path of <paramref name="path"/> relative to the folder <paramref name="relativeTo"/>;
        /// a path on another drive comes back unchanged.
        /// </summary>
        public static string GetRelativePath(string relativeTo, string path)
        {
            return Path.GetRelativePath(relativeTo, path);
        }
    }
}
