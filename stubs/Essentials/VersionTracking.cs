// Stand-in for Xamarin.Essentials' VersionTracking: whether any earlier start has been recorded.
using System;
using System.Globalization;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Starts are recorded in a small file in the app data folder, so they are kept across runs.
    /// </summary>
    public static class VersionTracking
    {
        private static string TrackFile => Path.Combine(FileSystem.AppDataDirectory, "versiontracking");

        /// <summary>
        /// True until a start has called Track.
        /// </summary>
        public static bool IsFirstLaunchEver => !File.Exists(TrackFile);

        /// <summary>
        /// Records this start, one line with its time.
        /// </summary>
        public static void Track()
        {
            File.AppendAllText(TrackFile, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) + Environment.NewLine);
        }
    }
}
