using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

public class AmbientContextTests
{
    [Fact]
    public async Task ScopeFlowsIntoAwaitedCallsButNotIntoOtherFlows()
    {
        var scope = new RequestScope();
        AmbientContext.SetAmbient(scope);
        await Task.Yield();
        Assert.Same(scope, AmbientContext.GetAmbient());

        // The value set inside Task.Run stays in that flow and does not replace this flow's scope.
        await Task.Run(() => AmbientContext.SetAmbient(new RequestScope()));
        Assert.Same(scope, AmbientContext.GetAmbient());
        // Disposing the shared empty scope twice must not throw.
        AmbientContext.NoopScope.Empty.Dispose();
        AmbientContext.NoopScope.Empty.Dispose();
    }
}

public class BaseUriProviderTests
{
    [Fact]
    public void EmptyRelativeUriResolvesToTheBase()
    {
        Uri uri = new BaseUriProvider().GetEmptyRelativeUri(new RequestContext());
        Assert.False(uri.IsAbsoluteUri);
        Assert.Equal("http://host/a/b", new Uri(new Uri("http://host/a/b"), uri).ToString());
    }
}

public class ClaimsUserProviderTests
{
    private static CurrentUser Create(params Claim[] claims)
        => new ClaimsUserProvider().CreateUser(new ClaimsPrincipal(new ClaimsIdentity(claims, "test")));

    [Fact]
    public void SubjectClaimWinsOverNameIdentifier()
    {
        CurrentUser user = Create(new Claim(ClaimTypes.NameIdentifier, "id-1"), new Claim("sub", "sub-1"), new Claim(ClaimTypes.Name, "Ann"));
        Assert.Equal("sub-1", user.Subject);
        Assert.Equal("Ann", user.Name);
    }

    [Fact]
    public void NameIdentifierIsTheFallbackAndNoUserClaimGivesNoSubject()
    {
        Assert.Equal("id-1", Create(new Claim(ClaimTypes.NameIdentifier, "id-1")).Subject);
        CurrentUser anonymous = Create(new Claim(ClaimTypes.Name, "Ann"));
        Assert.Null(anonymous.Subject);
        Assert.Equal("Ann", anonymous.Name);
    }
}

public class CrossProcessCounterTests
{
    // The counter's folder lies under ApplicationData, which Mono takes from XDG_CONFIG_HOME.
    private static readonly string Folder = PrepareFolder();

    private static string PrepareFolder()
    {
        // A fresh folder per run keeps leftover .dat files out, which DataFile's Single() depends
        // on.
        string home = Path.Combine(Path.GetTempPath(), "part-tests-" + Guid.NewGuid().ToString("N"));
        // This must be set before any counter is created, which the static field initializer
        // ensures.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        return Path.Combine(home, "GalteVel", "Syrivo", "CyneRex.OpenMetrics");
    }

    private static string DataFile() => Directory.GetFiles(Folder, "*.dat").Single();

    [Fact]
    public void CountIsSharedThroughTheFileAndResetOnANewUtcDay()
    {
        new CrossProcessCounter(NullLogger<CounterCategory>.Instance).SafeSave(41);
        var counter = new CrossProcessCounter(NullLogger<CounterCategory>.Instance);
        Assert.Equal(41, counter.SafeLoad());

        // Back-dating the file to yesterday only affects counters created afterwards: the existing
        // instance still reads 41, while a fresh one starts the new UTC day at 0.
        File.SetLastWriteTimeUtc(DataFile(), DateTime.UtcNow.AddDays(-1));
        Assert.Equal(41, counter.SafeLoad());
        Assert.Equal(0, new CrossProcessCounter(NullLogger<CounterCategory>.Instance).SafeLoad());

        // While another holder keeps the mutex past the one-second wait, the count is still saved and read.
        var mutex = new Mutex(false, DataFile().Replace(Path.DirectorySeparatorChar.ToString(), string.Empty));
        var held = new ManualResetEventSlim();
        var done = new ManualResetEventSlim();
        var holder = new Thread(() => { mutex.WaitOne(); held.Set(); done.Wait(); mutex.ReleaseMutex(); });
        holder.Start();
        // Waiting here guarantees the mutex is already held before SafeSave runs.
        held.Wait();
        counter.SafeSave(7);
        Assert.Equal(7, counter.SafeLoad());
        done.Set();
        holder.Join();
        mutex.Dispose();

        // A file that can't be mapped reads as int.MaxValue, so a limit counts as reached.
        string path = DataFile();
        File.Delete(path);
        // A directory at the data file's path makes mapping fail.
        Directory.CreateDirectory(path);
        try
        {
            Assert.Equal(int.MaxValue, new CrossProcessCounter(NullLogger<CounterCategory>.Instance).SafeLoad());
        }
        finally
        {
            Directory.Delete(path);
        }
    }
}

public class JsonHelperTests
{
    [Fact]
    public void SerializesWithDefaultSettings()
    {
        // Properties keep their declared casing and a null member is still written.
        Assert.Equal("{\"Name\":\"a\",\"Count\":2,\"Missing\":null}", JsonHelper.Serialize(new { Name = "a", Count = 2, Missing = (string)null }));
    }
}

public class OptionsMonitorExtensionsTests
{
    private sealed class Monitor : IOptionsMonitor<string>
    {
        public string CurrentValue { get; set; }
        public string Get(string name) => CurrentValue;
        public IDisposable OnChange(Action<string, string> listener) => null;
    }

    [Fact]
    public void CurrentValueIsMappedOnEveryReadAndTheRestIsUnsupported()
    {
        var inner = new Monitor { CurrentValue = "ab" };
        IOptionsMonitor<int> mapped = inner.MapOptions(value => value.Length);
        Assert.Equal(2, mapped.CurrentValue);
        inner.CurrentValue = "abcd";
        // The mapping runs again on every read, so a change in the inner value shows up at once.
        Assert.Equal(4, mapped.CurrentValue);
        Assert.Throws<NotSupportedException>(() => mapped.Get("x"));
        Assert.Throws<NotSupportedException>(() => mapped.OnChange((v, n) => { }));
    }
}

public class ResultQueueTests
{
    [Fact]
    public void KeepsTheNewestHundredWhileEnabled()
    {
        var queue = new ResultQueue();
        queue.Enable();
        var items = Enumerable.Range(0, 101).Select(_ => new QueueItem()).ToList();
        items.ForEach(queue.Enqueue);
        // With 101 items and room for 100, only the first, oldest item is dropped.
        Assert.Equal(items.Skip(1), queue.DequeueAll().ToList());
        Assert.True(queue.IsEmpty());
    }

    [Fact]
    public void DropsItemsWhileDisabledAndDisableDrains()
    {
        var queue = new ResultQueue();
        queue.Enqueue(new QueueItem());
        // Items enqueued before Enable are discarded.
        Assert.False(queue.TryTake(out _));

        queue.Enable();
        queue.Enqueue(new QueueItem());
        // Disable empties the queue, and later enqueues are dropped.
        queue.Disable();
        queue.Enqueue(new QueueItem());
        Assert.True(queue.IsEmpty());
    }
}
