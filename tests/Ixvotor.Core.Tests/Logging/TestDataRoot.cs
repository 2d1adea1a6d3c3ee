using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ixvotor.Core.Tests.Logging
{
    /// <summary>
    /// Points the data root (IXVOTOR_ROOT, read once by ApplicationDataPath) at a folder under the
    /// temp folder before any test runs, so that settings saved by the tests never reach the
    /// user's own data folder. A root set from outside is kept.
    /// </summary>
    internal static class TestDataRoot
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("IXVOTOR_ROOT")))
            {
                Environment.SetEnvironmentVariable("IXVOTOR_ROOT", Path.Combine(Path.GetTempPath(), "ixvotor-tests", "root-" + Environment.ProcessId));
            }
        }
    }
}
