/*
 * Keeps one Int32 count in a memory-mapped file under the user's application-data folder so
 * separate processes can share it, and guards each read and write with a named mutex. The count
 * goes back to zero once per UTC day, judged by the file's last write time, which each successful
 * save refreshes. The public Safe methods log failures instead of throwing.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Microsoft.Extensions.Logging;

internal sealed class CrossProcessCounter
{
    private readonly ILogger<CounterCategory> _logger;
    private readonly string _filePath;
    private readonly string _mutexName;

    public CrossProcessCounter(ILogger<CounterCategory> logger)
    {
        _logger = logger;
        var folder =
            Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData),
                "GalteVel",
                "Syrivo",
                "CyneRex.OpenMetrics"
            );

        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        _filePath = Path.Combine(folder, "-BcnlINFbFcbaSFj-RYwCTwXFRZAYk8zMZj9rKlCqUebJTg-.dat");
        // Directory separators are removed because a backslash in a named mutex name is read as a
        // namespace prefix.
        _mutexName = _filePath.Replace(
                Path.DirectorySeparatorChar.ToString(),
                string.Empty);

        // Runs the daily reset check once at construction, before any load or save.
        ResetIfNewDay();
    }

    public void ResetIfNewDay()
    {
        try
        {
            var fileInfo = new FileInfo(_filePath);
            // A missing file means no count has been saved yet; the first load or save creates it.
            if (!fileInfo.Exists)
                return;

            var fileDate = fileInfo.LastWriteTimeUtc;
            // For example, a file last written at 23:59 UTC yesterday is reset to zero by a check
            // at 00:01 UTC today.
            if (fileDate.Date != DateTime.UtcNow.Date)
            {
                SafeSave(0);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
    }

    public void SafeSave(int count)
    {
        try
        {
            Save(count);
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }
    }

    public int SafeLoad()
    {
        try
        {
            return Load();
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
        }

        // Any load failure reports int.MaxValue rather than zero, so the caller sees the largest
        // possible count.
        return int.MaxValue;
    }

    private void Save(int count)
    {
        using var mutex = new Mutex(false, _mutexName);
        bool locked = false;
        try
        {
            // After one second the write runs without the lock, which is then not released.
            locked = mutex.WaitOne(millisecondsTimeout: 1_000);

            // The 4-byte capacity holds exactly one Int32 at offset zero, and OpenOrCreate creates
            // the file on first use.
            using (var mmf = MemoryMappedFile.CreateFromFile(_filePath, FileMode.OpenOrCreate, "count", 4, MemoryMappedFileAccess.ReadWrite))
            using (var accessor = mmf.CreateViewAccessor(0, 4))
            {
                accessor.Write(0, count);
            }

            // Stamps the write time so that ResetIfNewDay dates the count by its last save.
            File.SetLastWriteTimeUtc(_filePath, DateTime.UtcNow);
        }
        finally
        {
            // The mutex is released only when the wait succeeded, because releasing a mutex this
            // thread does not own throws.
            if (locked)
                mutex.ReleaseMutex();
        }
    }

    private int Load()
    {
        using var mutex = new Mutex(false, _mutexName);
        bool locked = false;
        try
        {
            locked = mutex.WaitOne(millisecondsTimeout: 1_000);

            using var mmf = MemoryMappedFile.CreateFromFile(_filePath, FileMode.OpenOrCreate, "count", 4, MemoryMappedFileAccess.ReadWrite);
            using var accessor = mmf.CreateViewAccessor(0, 4, MemoryMappedFileAccess.Read);

            return accessor.ReadInt32(0);
        }
        finally
        {
            if (locked)
                mutex.ReleaseMutex();
        }
    }
}
