using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

/// <summary>
/// A built program of this solution, started with dotnet as its users start it.
/// </summary>
public sealed class ProgramHost : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();
    private readonly TaskCompletionSource<string> _listening = new(TaskCreationOptions.RunContinuationsAsynchronously);

    private ProgramHost(string project, string dll, IEnumerable<string> args, IDictionary<string, string>? environment, string? input)
    {
        // bin/<Configuration>/net10.0 of this test, and of the program beside it.
        string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/'))!);
        // Five levels up from tests/Android.Tests/bin/Debug/net10.0/ is the solution root.
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(root, project, "bin", configuration, "net10.0", dll));
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        // An inherited ASPNETCORE_URLS would override the binding, so only the arguments or the
        // given environment decide it.
        start.Environment.Remove("ASPNETCORE_URLS");
        foreach (var (name, value) in environment ?? new Dictionary<string, string>())
            start.Environment[name] = value;
        _process = Process.Start(start)!;
        _process.OutputDataReceived += (_, e) => Read(e.Data);
        _process.ErrorDataReceived += (_, e) => Read(e.Data);
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        // Written as one line after reading starts; the program reads it as a host-provisioned
        // token.
        if (input is not null)
            _process.StandardInput.WriteLine(input);
        // Blocks until the program logs its address; TimeoutException after 30 seconds, including
        // when it exits early.
        Url = _listening.Task.WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
    }

    public string Url { get; }

    /// <summary>
    /// Read appends from the output and error event threads, so reads take the same lock.
    /// </summary>
    public string Output { get { lock (_output) return _output.ToString(); } }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The PublicApi stand-in of stubs/, with its settings as command-line arguments.
    /// </summary>
    public static ProgramHost PublicApi(params string[] settings)
        => new("stubs/PublicApi", "PublicApi.dll", settings.Append("--urls=http://127.0.0.1:" + FreePort()), null, null);

    /// <summary>
    /// The MCP server, pointed at a PublicApi; a port of its own unless the arguments bind it.
    /// </summary>
    public static ProgramHost Server(string publicApi, IEnumerable<string>? args = null, IDictionary<string, string>? environment = null, string? input = null)
    {
        List<string> all = ["--Android:BaseUrl=" + publicApi + "/api/v1", .. args ?? []];
        // Any environment, even one without ASPNETCORE_URLS, suppresses the added port, so the
        // environment alone decides the binding.
        if (!all.Any(a => a.StartsWith("--urls")) && environment is null)
            all.Add("--urls=http://127.0.0.1:" + FreePort());
        return new ProgramHost("002_Android", "Android.dll", all, environment, input);
    }

    private void Read(string? line)
    {
        // Null marks the end of the stream.
        if (line is null)
            return;
        lock (_output)
            _output.AppendLine(line);
        // The first "Now listening on:" line sets Url; TrySetResult ignores later ones.
        Match match = Regex.Match(line, @"Now listening on: (\S+)");
        if (match.Success)
            _listening.TrySetResult(match.Groups[1].Value);
    }

    public void Dispose()
    {
        // Kills the whole tree, the dotnet host and anything it started.
        _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
    }
}

/// <summary>
/// An MCP client over Streamable HTTP, as the README's curl calls.
/// </summary>
public static class Mcp
{
    private static readonly HttpClient Http = new();

    public static async Task<JsonNode> CallAsync(string url, string method, JsonObject? parameters = null)
    {
        // The id is always 1; each call is its own HTTP request, so ids never meet.
        var request = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = 1, ["method"] = method, ["params"] = parameters ?? new JsonObject() };
        using var message = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(request.ToJsonString(), Encoding.UTF8, "application/json") };
        // Streamable HTTP expects both types; the server may answer with JSON or an event stream.
        message.Headers.Accept.ParseAdd("application/json");
        message.Headers.Accept.ParseAdd("text/event-stream");
        using HttpResponseMessage response = await Http.SendAsync(message);
        response.EnsureSuccessStatusCode();
        string body = await response.Content.ReadAsStringAsync();
        // Takes the last "data:" line and drops its five-character prefix; a body with no such
        // line makes Last throw.
        string data = body.Split('\n').Select(l => l.Trim()).Last(l => l.StartsWith("data:"))[5..];
        return JsonNode.Parse(data)!;
    }

    public static async Task<string> InstructionsAsync(string url)
    {
        var parameters = new JsonObject { ["protocolVersion"] = "2025-06-18", ["capabilities"] = new JsonObject(), ["clientInfo"] = new JsonObject { ["name"] = "tests", ["version"] = "1" } };
        return (await CallAsync(url, "initialize", parameters))["result"]!["instructions"]!.GetValue<string>();
    }

    /// <summary>
    /// The tool's text and whether it is an error result.
    /// </summary>
    public static async Task<(string Text, bool IsError)> ToolAsync(string url, string tool, int? deviceId = null)
    {
        var arguments = new JsonObject();
        if (deviceId is not null)
            arguments["deviceId"] = deviceId;
        JsonNode result = (await CallAsync(url, "tools/call", new JsonObject { ["name"] = tool, ["arguments"] = arguments }))["result"]!;
        // A missing isError counts as false; only the first content item is read.
        return (result["content"]![0]!["text"]!.GetValue<string>(), result["isError"]?.GetValue<bool>() ?? false);
    }
}

/// <summary>
/// A test's own PublicApi peer: answers every request with the handler and keeps what it got.
/// </summary>
public sealed class PublicApiPeer : IAsyncDisposable
{
    private readonly WebApplication _app;

    public PublicApiPeer(Func<HttpContext, Task> handler)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:" + ProgramHost.FreePort());
        _app = builder.Build();
        _app.Run(context =>
        {
            // Requests may arrive concurrently; each is kept as "method path authorization", e.g.
            // "GET /api/v1/android/devices Bearer from-host".
            lock (Requests)
                Requests.Add(context.Request.Method + " " + context.Request.Path + " " + context.Request.Headers.Authorization);
            return handler(context);
        });
        // Started before the constructor returns, so Url is already bound.
        _app.StartAsync().GetAwaiter().GetResult();
        Url = _app.Urls.First();
    }

    public string Url { get; }

    public List<string> Requests { get; } = [];

    /// <summary>
    /// Every path gets the same list: each device running, named "d" plus its id, with an empty
    /// title.
    /// </summary>
    public static Func<HttpContext, Task> Devices(params int[] ids) => context => context.Response.WriteAsJsonAsync(
        new { devices = ids.Select(id => new { id, name = "d" + id, title = "", isRunning = true }) });

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
