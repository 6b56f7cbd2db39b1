using System;

namespace Backups
{
    internal static class VersionChecker
    {
        /// <summary>
        /// True only when both texts are versions and latest is the greater.
        /// </summary>
        public static bool VersionCompare(string current, string latest)
        {
            Version currentVersion;
            Version latestVersion;
            return Version.TryParse(current, out currentVersion)
                && Version.TryParse(latest, out latestVersion)
                && latestVersion > currentVersion;
        }
    }
}
