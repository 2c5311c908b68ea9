/*
 * Builds and runs an MCP server over HTTP whose tools forward to a remote API through one shared
 * HttpAndroidServiceClient. Startup reads the Android options section and picks the API key. It
 * then registers the HTTP client and service, normalizes the target to one of two accepted values,
 * and uses the target to choose the server instructions. After building, it probes the remote
 * capabilities once and warns when the reported host differs from the target. Finally it installs
 * an ingress check ahead of the MCP endpoints and runs until shutdown.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System;
using System.Threading.Tasks;
using CyneRex.AI.MCP.Android.McpTools;
using CyneRex.AI.MCP.Android.Options;
using CyneRex.AI.MCP.Android.Services;
using CyneRex.AI.McpHosting;
using CyneRex.PublicApi.Android;

// Standalone Streamable HTTP MCP server, run as a sidecar of the host.

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory,
});

// ASPNETCORE_URLS is routed through an explicit configuration layer; the
// command-line arguments are added again after it so they still take precedence.
const string AspNetCoreUrlsEnv = "ASPNETCORE_URLS";
string? effectiveBindUrls = Environment.GetEnvironmentVariable(AspNetCoreUrlsEnv);
if (!string.IsNullOrWhiteSpace(effectiveBindUrls))
{
    // "urls" is the configuration key the web host reads for its listen addresses, so the
    // variable's value sets the binding.
    builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["urls"] = effectiveBindUrls,
    });
    if (args.Length > 0)
    {
        builder.Configuration.AddCommandLine(args);
    }
}

// A missing section leaves every option at its default rather than null.
var options = builder.Configuration.GetSection(AndroidOptions.SectionName).Get<AndroidOptions>() ?? new AndroidOptions();

// With the host-provisioned-token switch the key is read from the inherited
// standard input; otherwise the configured Android:ApiKey is used.
string hostToken = args.Contains("--host-provisioned-token")
    ? InheritedTokenReader.ReadFrom(Console.In)
    : options.ApiKey;

// The base URL is trimmed of trailing slashes and given exactly one, because relative URI
// resolution keeps the last path segment only when it ends in a slash; without it, android/devices
// would replace a final v1 segment instead of following it. The 120-second timeout bounds each
// request.
builder.Services.AddSingleton<HttpClient>(_ => new HttpClient
{
    BaseAddress = new Uri($"{options.BaseUrl.TrimEnd('/')}/"),
    Timeout = TimeSpan.FromSeconds(120),
});
// UseApiKey runs once, when the singleton is first resolved, so every request through this client
// carries the chosen token.
builder.Services.AddSingleton<HttpAndroidServiceClient>(sp =>
{
    HttpAndroidServiceClient serviceClient = new HttpAndroidServiceClient(sp.GetRequiredService<HttpClient>());
    serviceClient.UseApiKey(hostToken);
    return serviceClient;
});
// The interface resolves to that same instance, so the tools and the startup probe share one
// client and one Authorization header.
builder.Services.AddSingleton<IAndroidService>(sp => sp.GetRequiredService<HttpAndroidServiceClient>());

// The target namespace: the ProjectMaker editor (`projectmaker`) or the
// ZennoPoster runner (`zennoposter`).
string target = string.IsNullOrWhiteSpace(options.Target) ? "projectmaker" : options.Target.Trim().ToLowerInvariant();
// Matching runs on the trimmed, lower-cased value, so a padded or mixed-case spelling of an
// accepted target passes; anything else is logged and replaced with the default.
if (target != "projectmaker" && target != "zennoposter")
{
    using ILoggerFactory targetFallbackLoggerFactory = LoggerFactory.Create(b => b.AddConsole());
    // A short-lived console logger is created here because the application's own logging is
    // available only after Build.
    targetFallbackLoggerFactory.CreateLogger("Program").LogWarning("Android:Target={Target} is not recognized (expected 'projectmaker' or 'zennoposter') — defaulting to 'projectmaker'.", target);
    target = "projectmaker";
}

// The target picks one of the two instruction texts returned by the local functions at the end;
// the three tool classes are registered for the HTTP transport.
builder.Services
    .AddMcpServer(o => o.ServerInstructions = target == "zennoposter" ? ZennoPosterInstructions() : ProjectMakerInstructions())
    .WithHttpTransport()
    .WithTools<InstanceTools>()
    .WithTools<AppiumTools>()
    .WithTools<AppTools>();

WebApplication app = builder.Build();

// Probe /capabilities and compare the reported host against Target. A mismatch
// only logs a warning; a failed probe is skipped silently.
{
    HttpAndroidServiceClient serviceClient = app.Services.GetRequiredService<HttpAndroidServiceClient>();
    using CancellationTokenSource probeCts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
    // The three-second token caps the probe well below the client's 120-second timeout, so an
    // unreachable API delays startup by at most about that long.
    string? actualHost = await serviceClient.TryGetCapabilitiesHostAsync(probeCts.Token).ConfigureAwait(false);
    // The comparison ignores case, so a host reported with different capitalization does not
    // trigger the warning.
    if (actualHost is not null && !string.Equals(actualHost, target, StringComparison.OrdinalIgnoreCase))
    {
        using ILoggerFactory driftLoggerFactory = LoggerFactory.Create(b => b.AddConsole());
        driftLoggerFactory.CreateLogger("Program").LogWarning(
            "Android:Target={Target} does not match the Host reported by BaseUrl's /capabilities ({ActualHost}) — Target and BaseUrl must be configured as a pair (see docs/mcp-connect.md).",
            target, actualHost);
    }
}

// Registered before MapMcp, this check runs ahead of every MCP request; a non-zero result from
// Evaluate is written as the response status, and the pipeline stops without calling next.
app.Use(async (ctx, next) =>
{
    int rejected = SidecarIngress.Evaluate(ctx.Connection.RemoteIpAddress, ctx.Request.Host.Host);
    if (rejected != 0)
    {
        ctx.Response.StatusCode = rejected;
        return;
    }
    await next().ConfigureAwait(false);
});
app.MapMcp();

app.Run();

// What this MCP does and how it differs from the ZennoPoster one — surfaced in
// the `initialize` handshake alongside each tool's own description.
static string ProjectMakerInstructions() =>
    "You are driving the device attached to the ProjectMaker EDITOR — the single device the human is " +
    "watching in ProjectMaker, not a device of a ZennoDroid runner task. There is exactly ONE device " +
    "here, so leave deviceId at 0 in every tool and the server resolves it for you (ListDevices merely " +
    "confirms it). GetMetadata reports whether it is running (isRunning); StartDevice brings it up for " +
    "your own inspection and is idempotent; GetScreenSize gives the real resolution in pixels for " +
    "coordinate-based gestures; GetRawSource returns the current screen's UI tree as XML; " +
    "GetApplicationsInfo lists the installed apps. Whatever you do here happens on the device the human " +
    "is looking at. Tasks and the runner's devices are NOT available here: tasks and WaitForUserAction " +
    "sessions are served by the separate MCP.ZennoPoster server (the zennodroid entry), the devices of " +
    "running tasks by the second MCP.Android mount (android-zd, Target=zennoposter). Your effective " +
    "permissions depend on the ApiKey this server was started with (tier and scopes) — a call the key " +
    "does not allow fails with PublicApi's 401/403 and its message, never silently.";

static string ZennoPosterInstructions() =>
    "You are driving the devices of the ZennoDroid RUNNER (its ZennoPoster application, Target=zennoposter) " +
    "— one device per worker thread of the running tasks, not the device attached to the ProjectMaker editor. " +
    "Nothing here is a singleton: call ListDevices first and pass an explicit deviceId (the id from that list) " +
    "to every tool; with several devices up, a call that leaves deviceId at 0 is refused. Devices appear when " +
    "a task's thread starts and vanish when it ends, so list again before acting on an id learned earlier. The " +
    "device you are typically meant to touch belongs to a task waiting on a human step — an open WaitForUserAction " +
    "session listed by the separate MCP.ZennoPoster server's Sessions* tools (the zennodroid entry); the session's " +
    "instanceId is that thread's device id. Task list/start/stop and sessions are NOT available here — they are " +
    "served by that server; the editor's device is served by the first MCP.Android mount (android-pm, Target=projectmaker). Your effective permissions depend on the ApiKey this server " +
    "was started with (tier and scopes) — a call the key does not allow fails with PublicApi's 401/403 and its " +
    "message, never silently.";
