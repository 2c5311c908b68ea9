using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Global.Config;
using Microsoft.Diagnostics.Runtime;
using Microsoft.Extensions.Logging.Abstractions;

namespace Diagnostic.Bundle
{
    /// <summary>
    /// Writes report.zip: a folder of the archive for each section the request includes. A
    /// missing source folder gives an empty section; what can't be read is listed in Errors and
    /// the rest still goes in.
    /// </summary>
    internal static class DiagnosticBundleBuilder
    {
        /// <summary>
        /// The programs' processes are the ones named after them.
        /// </summary>
        internal const string ProgramPrefix = "CyneRex";

        /// <summary>
        /// Only the newest five files directly in the recordings folder go in. Subfolders are not
        /// searched, and a folder with fewer files gives all of them.
        /// </summary>
        internal const int RecentRecordingsCount = 5;

        /// <summary>
        /// Succeeded means the archive was written and closed. Files or processes that could not be
        /// read are listed in Errors and still leave Succeeded true.
        /// </summary>
        public static BundleResult Build(BundleRequest request, Action<string> progress)
        {
            var result = new BundleResult { ZipPath = request.OutputZipPath };
            try
            {
                // FileMode.Create replaces any archive already at the path. After a failure the
                // partial file stays, since nothing here deletes it.
                using (var file = new FileStream(request.OutputZipPath, FileMode.Create))
                using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    // The process list is taken once, so the environment and stacks sections
                    // describe the same processes. A program started after this point is in
                    // neither.
                    List<Process> programs = ProgramProcesses();
                    if (request.IncludeEnvironment)
                        WriteText(zip, Section(zip, "environment", progress) + "environment.txt", EnvironmentText(request.BuildId, programs));
                    if (request.IncludeLogs)
                        AddFolder(zip, Section(zip, "logs", progress), DiagnosticPaths.LogsDirectory, result);
                    if (request.IncludeTraces)
                        AddFolder(zip, Section(zip, "traces", progress), DiagnosticPaths.TracesDirectory, result);
                    if (request.IncludeCounters)
                        WriteText(zip, Section(zip, "counters", progress) + "counter.txt", new CrossProcessCounter(NullLogger<CounterCategory>.Instance).SafeLoad().ToString(CultureInfo.InvariantCulture));
                    if (request.IncludePerfetto)
                        AddFolder(zip, Section(zip, "perfetto", progress), DiagnosticPaths.PerfettoDirectory, result);
                    if (request.IncludeMiniDumps)
                        AddFolder(zip, Section(zip, "minidumps", progress), DiagnosticPaths.DumpsDirectory, result);
                    if (request.IncludeLegacyExtras)
                        AddFolder(zip, Section(zip, "settings", progress), DiagnosticPaths.SettingsDirectory, result);
                    if (request.IncludeRecentRecordings)
                        AddFiles(zip, Section(zip, "recordings", progress), request.RecordingsDirectory, NewestFiles(request.RecordingsDirectory), result);
                    if (request.IncludeStackTraces)
                        AddStacks(zip, Section(zip, "stacks", progress), programs, result);
                }
                // This is set after the using block, so disposing the archive, which writes the
                // zip's central directory, must also have succeeded.
                result.Succeeded = true;
            }
            catch (Exception e)
            {
                // Errors recorded for files before the failure stay in the list.
                result.Errors.Add(request.OutputZipPath + ": " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Progress is reported with the section name before anything of it is written. The
        /// explicit folder entry keeps an empty section visible. The returned prefix ends in "/",
        /// the zip separator on every platform.
        /// </summary>
        private static string Section(ZipArchive zip, string name, Action<string> progress)
        {
            progress?.Invoke(name);
            zip.CreateEntry(name + "/");
            return name + "/";
        }

        private static List<Process> ProgramProcesses()
        {
            // A process that ends while the list is read has no name any more and is left out.
            return Process.GetProcesses().Where(p =>
            {
                // The match ignores case, so "cynerexhost" counts as well as "CyneRexHost".
                try { return p.ProcessName.StartsWith(ProgramPrefix, StringComparison.OrdinalIgnoreCase); }
                catch (InvalidOperationException) { return false; }
            }).ToList();
        }

        private static string EnvironmentText(string buildId, List<Process> programs)
        {
            var text = new StringBuilder();
            text.AppendLine("BuildId: " + buildId);
            text.AppendLine("OS: " + Environment.OSVersion);
            text.AppendLine("Runtime: " + RuntimeInformation.FrameworkDescription);
            text.AppendLine("Machine: " + Environment.MachineName);
            text.AppendLine("User: " + Environment.UserName);
            text.AppendLine("Culture: " + CultureInfo.CurrentCulture.Name);
            // The "o" format keeps the local time together with its UTC offset.
            text.AppendLine("Time: " + DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture));
            text.AppendLine("Processors: " + Environment.ProcessorCount);
            text.AppendLine("Processes:");
            foreach (Process process in programs)
                text.AppendLine("  " + process.ProcessName + " " + process.Id);
            return text.ToString();
        }

        private static void AddFolder(ZipArchive zip, string section, string folder, BundleResult result)
        {
            // A missing folder adds nothing, and files in every subfolder are included.
            if (Directory.Exists(folder))
                AddFiles(zip, section, folder, Directory.GetFiles(folder, "*", SearchOption.AllDirectories), result);
        }

        private static IEnumerable<string> NewestFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return new string[0];
            // Newest first by last write time in UTC, so a change of time zone does not reorder
            // the files.
            return new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).Take(RecentRecordingsCount).Select(f => f.FullName);
        }

        /// <summary>
        /// Files still being written are read as they are; one that can't be read is an error.
        /// </summary>
        private static void AddFiles(ZipArchive zip, string section, string folder, IEnumerable<string> files, BundleResult result)
        {
            foreach (string path in files)
            {
                // The entry name is the path relative to folder, with '/' separators. Example:
                // folder C:\D\Logs, path C:\D\Logs\a\b.log and section "logs/" give
                // "logs/a/b.log". Every path must begin with folder exactly as given.
                string name = section + path.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                try
                {
                    // These share flags let the file be opened while another process still writes
                    // or deletes it.
                    using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (Stream target = zip.CreateEntry(name).Open())
                    {
                        // If the copy fails part way, the entry already exists and stays in the
                        // archive, partly filled or empty.
                        source.CopyTo(target);
                    }
                }
                catch (Exception e)
                {
                    result.Errors.Add(name + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// Each process is suspended while the stacks of its managed threads are read.
        /// </summary>
        private static void AddStacks(ZipArchive zip, string section, List<Process> programs, BundleResult result)
        {
            // Each process is handled on its own. A failure to attach or read is recorded, and the
            // next process still goes.
            foreach (Process process in programs)
            {
                string name = process.ProcessName + "-" + process.Id;
                try
                {
                    var text = new StringBuilder();
                    // The second argument suspends the process. It resumes when the target is
                    // disposed, so the using block bounds the pause.
                    using (DataTarget target = DataTarget.AttachToProcess(process.Id, true))
                    {
                        // A process without a loaded runtime gets an error line instead of an
                        // empty file.
                        if (target.ClrVersions.Length == 0)
                            throw new InvalidOperationException("no .NET runtime is loaded in it");
                        // With several runtimes in one process, their threads follow one another
                        // in the same file.
                        foreach (ClrInfo clr in target.ClrVersions)
                        using (ClrRuntime runtime = clr.CreateRuntime())
                        {
                            foreach (ClrThread thread in runtime.Threads)
                            {
                                text.AppendLine("Thread " + thread.ManagedThreadId + " (OS thread " + thread.OSThreadId + ")");
                                foreach (ClrStackFrame frame in thread.EnumerateStackTrace())
                                    text.AppendLine("  " + frame);
                            }
                        }
                    }
                    // The file is written only after the target is disposed, so the process is no
                    // longer suspended while the archive grows. A failure part way gives no file,
                    // only an error.
                    WriteText(zip, section + name + ".txt", text.ToString());
                }
                catch (Exception e)
                {
                    result.Errors.Add("Stacks of " + name + ": " + e.Message);
                }
            }
        }

        private static void WriteText(ZipArchive zip, string name, string text)
        {
            // In create mode only one entry may be open at a time, so the writer is disposed,
            // which closes the entry, before the next entry is made.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }
    }
}
