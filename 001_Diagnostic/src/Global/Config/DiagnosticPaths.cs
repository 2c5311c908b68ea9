using System;
using System.IO;

namespace Global.Config
{
    /// <summary>
    /// The programs' data folder, the one their shared counter uses, and the folders beneath it.
    /// </summary>
    internal static class DiagnosticPaths
    {
        public static string DataDirectory
        {
            // Each read recomputes the path under the current user's application data folder, so
            // two users on one machine get separate folders.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalteVel", "Syrivo"); }
        }

        public static string RecordingsDirectory { get { return Path.Combine(DataDirectory, "Recordings"); } }

        public static string LogsDirectory { get { return Path.Combine(DataDirectory, "Logs"); } }

        public static string TracesDirectory { get { return Path.Combine(DataDirectory, "Traces"); } }

        public static string PerfettoDirectory { get { return Path.Combine(DataDirectory, "Perfetto"); } }

        public static string DumpsDirectory { get { return Path.Combine(DataDirectory, "Dumps"); } }

        public static string SettingsDirectory { get { return Path.Combine(DataDirectory, "Settings"); } }
    }
}
