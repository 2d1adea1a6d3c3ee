using System;
using System.IO;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Folders where the software keeps its data files.
    /// </summary>
    public static class ApplicationDataPath
    {
        /// <summary>
        /// Data root: the folder named by the environment setting IXVOTOR_ROOT, else "Ixvotor" under
        /// the user's local application data folder.
        /// </summary>
        public static string RootPath { get; } = Environment.GetEnvironmentVariable("IXVOTOR_ROOT") is string root && root.Length > 0
            ? root : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixvotor");

        /// <summary>
        /// Settings files, under the data root.
        /// </summary>
        public static string Settings { get; } = Path.Combine(RootPath, "Settings");
    }
}
