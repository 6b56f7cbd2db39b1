using System;

namespace Backups
{
    /// <summary>
    /// Tells what system the program runs on.
    /// </summary>
    internal static class ComputerInfo
    {
        /// <summary>
        /// True when not on Windows.
        /// </summary>
        public static bool IsUnix()
        {
            PlatformID platform = Environment.OSVersion.Platform;
            return platform == PlatformID.Unix || platform == PlatformID.MacOSX;
        }

        public static string GetOperatingSystemSummary()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
