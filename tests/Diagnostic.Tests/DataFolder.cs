using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// The programs' data folder of these tests: ApplicationData, which Mono takes from
/// XDG_CONFIG_HOME, points at a folder of their own, filled as the programs fill theirs.
/// </summary>
internal static class DataFolder
{
    public static readonly string Root = Fill();

    private static string Fill()
    {
        string home = Path.Combine(Path.GetTempPath(), "diagnostic-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        string data = Path.Combine(home, "GalteVel", "Syrivo");
        Write(Path.Combine(data, "Logs", "app.log"), "log");
        Write(Path.Combine(data, "Logs", "old", "app.1.log"), "older log");
        Write(Path.Combine(data, "Traces", "run.trace"), "trace");
        Write(Path.Combine(data, "Dumps", "crash.dmp"), "MDMP");
        Write(Path.Combine(data, "Settings", "user.config"), "<settings />");
        for (int day = 1; day <= 7; day++)
        {
            string path = Path.Combine(data, "Recordings", "rec" + day + ".rec");
            Write(path, "recording " + day);
            File.SetLastWriteTimeUtc(path, new DateTime(2026, 12, 8 - day));
        }
        return data;
    }

    private static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    public static List<string> Entries(string zipPath)
    {
        using (ZipArchive zip = new ZipArchive(File.OpenRead(zipPath)))
            return zip.Entries.Select(e => e.FullName).ToList();
    }

    public static string Text(string zipPath, string entry)
    {
        using (ZipArchive zip = new ZipArchive(File.OpenRead(zipPath)))
        using (var reader = new StreamReader(zip.GetEntry(entry).Open()))
            return reader.ReadToEnd();
    }
}
