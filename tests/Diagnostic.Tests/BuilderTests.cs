using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Diagnostic.Bundle;
using Global.Config;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

public class BuilderTests
{
    private static BundleResult Build(Action<BundleRequest> include)
    {
        var request = new BundleRequest
        {
            OutputZipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip"),
            BuildId = "build-7",
            RecordingsDirectory = Path.Combine(DataFolder.Root, "Recordings"),
        };
        include(request);
        return DiagnosticBundleBuilder.Build(request, null);
    }

    private static string[] Sections(BundleResult result)
        => DataFolder.Entries(result.ZipPath).Select(e => e.Split('/')[0]).Distinct().ToArray();

    [Fact]
    public void EachIncludeFlagAddsOnlyItsSection()
    {
        Assert.Equal(new[] { "logs", "minidumps" }, Sections(Build(r => { r.IncludeLogs = true; r.IncludeMiniDumps = true; })));
        Assert.Equal(new[] { "traces", "perfetto", "settings" }, Sections(Build(r => { r.IncludeTraces = true; r.IncludePerfetto = true; r.IncludeLegacyExtras = true; })));
        Assert.Empty(Sections(Build(r => { })));
    }

    [Fact]
    public void MissingFolderGivesAnEmptySection()
    {
        // The data folder has no Perfetto folder.
        BundleResult result = Build(r => r.IncludePerfetto = true);
        Assert.True(result.Succeeded);
        Assert.Empty(result.Errors);
        Assert.Equal(new[] { "perfetto/" }, DataFolder.Entries(result.ZipPath));
    }

    [Fact]
    public void RecentRecordingsAreTheNewestFiles()
    {
        BundleResult result = Build(r => r.IncludeRecentRecordings = true);
        Assert.Equal(new[] { "recordings/", "recordings/rec1.rec", "recordings/rec2.rec", "recordings/rec3.rec", "recordings/rec4.rec", "recordings/rec5.rec" },
            DataFolder.Entries(result.ZipPath).OrderBy(e => e));
    }

    [Fact]
    public void EnvironmentAndCounterAreWritten()
    {
        new CrossProcessCounter(NullLogger<CounterCategory>.Instance).SafeSave(12);
        BundleResult result = Build(r => { r.IncludeEnvironment = true; r.IncludeCounters = true; });
        Assert.StartsWith("BuildId: build-7" + Environment.NewLine + "OS: ", DataFolder.Text(result.ZipPath, "environment/environment.txt"));
        Assert.Equal("12", DataFolder.Text(result.ZipPath, "counters/counter.txt"));
    }

    [Fact]
    public void UnreadableFilesAreListedAndTheRestGoesIn()
    {
        string broken = Path.Combine(DiagnosticPaths.TracesDirectory, "gone.trace");
        using (Process link = Process.Start("ln", "-sf /nonexistent/file " + broken))
            link.WaitForExit();
        try
        {
            BundleResult result = Build(r => r.IncludeTraces = true);
            Assert.True(result.Succeeded);
            Assert.StartsWith("traces/gone.trace: ", result.Errors.Single());
            Assert.Contains("traces/run.trace", DataFolder.Entries(result.ZipPath));
        }
        finally
        {
            File.Delete(broken);
        }
    }

    [Fact]
    public void ArchiveThatCantBeWrittenFails()
    {
        BundleResult result = DiagnosticBundleBuilder.Build(new BundleRequest { OutputZipPath = Path.Combine(DataFolder.Root, "missing", "report.zip"), IncludeLogs = true }, null);
        Assert.False(result.Succeeded);
        Assert.StartsWith(Path.Combine(DataFolder.Root, "missing", "report.zip") + ": ", result.Errors.Single());
    }

    [Fact]
    public void StacksOfAProcessThatCantBeReadAreAnErrorAndNoProgramIsNone()
    {
        Assert.Empty(Build(r => r.IncludeStackTraces = true).Errors);

        // A program that is no .NET process: its stacks can't be read.
        string program = Path.Combine(Path.GetTempPath(), "CyneRexNative");
        File.Copy("/bin/sleep", program, true);
        using (Process process = Process.Start(program, "30"))
        {
            try
            {
                BundleResult result = Build(r => r.IncludeStackTraces = true);
                Assert.True(result.Succeeded);
                Assert.Equal("Stacks of CyneRexNative-" + process.Id + ": no .NET runtime is loaded in it", result.Errors.Single());
                Assert.Equal(new[] { "stacks/" }, DataFolder.Entries(result.ZipPath));
            }
            finally
            {
                process.Kill();
            }
        }
    }
}
