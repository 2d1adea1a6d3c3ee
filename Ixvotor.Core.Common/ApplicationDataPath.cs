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
        /// Data root: "Ixvotor" under the user's local application data folder.
        /// </summary>
        public static string RootPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixvotor");

        /// <summary>
        /// Settings files, under the data root.
        /// </summary>
        public static string Settings { get; } = Path.Combine(RootPath, "Settings");
    }
}
