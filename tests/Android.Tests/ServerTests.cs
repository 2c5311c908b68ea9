using System.Net;
using Microsoft.AspNetCore.Http;
using Xunit;

/// <summary>
/// The stand-in and the server, started once for the tool calls.
/// </summary>
public sealed class StandInFixture : IDisposable
{
    /// <summary>
    /// Property initializers run before the constructor body, so PublicApi is up before Server
    /// reads its Url.
    /// </summary>
    public ProgramHost PublicApi { get; } = ProgramHost.PublicApi();

    public ProgramHost Server { get; }

    public StandInFixture() => Server = ProgramHost.Server(PublicApi.Url);

    public void Dispose()
    {
        // The server goes first, before the PublicApi it calls.
        Server.Dispose();
        PublicApi.Dispose();
    }
}

/// <summary>
/// One fixture serves every test in the class, so a device started by one test stays running for
/// the others, in any order.
/// </summary>
public class ToolTests(StandInFixture hosts) : IClassFixture<StandInFixture>
{
    private Task<(string Text, bool IsError)> Tool(string name, int? deviceId = null) => Mcp.ToolAsync(hosts.Server.Url, name, deviceId);

    [Fact]
    public async Task ListDevicesAnswersWithTheDevicesOfPublicApi()
    {
        // isRunning depends on whether an earlier test already started the device, so it is read
        // rather than assumed.
        Assert.Equal((@"[{""id"":4723,""name"":""Pixel_7_API_34"",""title"":""Pixel 7 (Android 14)"",""isRunning"":" + (await IsRunning() ? "true" : "false") + "}]", false), await Tool("list_devices"));
    }

    [Fact]
    public async Task StartDeviceMarksItRunning()
    {
        Assert.Equal(("true", false), await Tool("start_device"));
        Assert.True(await IsRunning());
    }

    [Fact]
    public async Task GetMetadataAnswersForTheResolvedDevice()
    {
        (string text, bool isError) = await Tool("get_metadata");
        Assert.False(isError);
        Assert.StartsWith(@"{""id"":4723,""name"":""Pixel_7_API_34"",""title"":""Pixel 7 (Android 14)"",""isRunning"":", text);
    }

    [Fact]
    public async Task GetScreenSizeAnswersOnceTheDeviceRuns()
    {
        await Tool("start_device", 4723);
        // The device is started first, because the screen endpoint answers 409 until it runs.
        Assert.Equal((@"{""width"":1080,""height"":2400}", false), await Tool("get_screen_size"));
    }

    [Fact]
    public async Task GetRawSourceIsTheXmlAsItIs()
    {
        await Tool("start_device");
        (string text, bool isError) = await Tool("get_raw_source", 4723);
        Assert.False(isError);
        Assert.StartsWith(@"<hierarchy rotation=""0""><node class=""android.widget.FrameLayout""", text);
    }

    [Fact]
    public async Task GetApplicationsInfoIsTheJsonStringAsItIs()
    {
        (string text, bool isError) = await Tool("get_applications_info");
        Assert.False(isError);
        Assert.StartsWith(@"[{""packageName"":""com.android.settings"",", text);
    }

    [Fact]
    public async Task PublicApiFailuresComeBackAsErrorsWithItsMessage()
    {
        // PublicApi's 404 message comes back prefixed with the status code and name.
        Assert.Equal(("PublicApi 404 NotFound: No device with id 99.", true), await Tool("get_metadata", 99));
    }

    private async Task<bool> IsRunning() => (await Tool("get_metadata")).Text.Contains(@"""isRunning"":true");
}

public class DeviceResolutionTests
{
    [Theory]
    [InlineData(new[] { 1, 2 }, "deviceId 0 is refused: 2 devices are up (1, 2); pass the id of one, from ListDevices.")]
    [InlineData(new int[0], "deviceId 0 can't be resolved: PublicApi lists no device.")]
    public async Task DeviceZeroNeedsExactlyOneDevice(int[] ids, string message)
    {
        await using var peer = new PublicApiPeer(PublicApiPeer.Devices(ids));
        using ProgramHost server = ProgramHost.Server(peer.Url);
        (string text, bool isError) = await Mcp.ToolAsync(server.Url, "get_metadata");
        Assert.True(isError);
        Assert.EndsWith(message, text);
        // With two devices or none, the server refuses before calling any per-device endpoint.
        Assert.DoesNotContain(peer.Requests, r => r.StartsWith("GET /api/v1/android/devices/"));
    }
}

public class InitializeTests
{
    [Theory]
    [InlineData(null, "You are driving the device attached to the ProjectMaker EDITOR", false)]
    [InlineData("ZennoPoster", "You are driving the devices of the ZennoDroid RUNNER", false)]
    [InlineData("editor", "You are driving the device attached to the ProjectMaker EDITOR", true)]
    public async Task InstructionsFollowTheTarget(string? target, string instructions, bool warned)
    {
        // The peer answers every path with the lowercased target as host, so only an unrecognized
        // target warns.
        await using var peer = new PublicApiPeer(context => context.Response.WriteAsJsonAsync(new { host = target?.ToLowerInvariant() ?? "projectmaker" }));
        using ProgramHost server = ProgramHost.Server(peer.Url, target is null ? [] : ["--Android:Target=" + target]);
        Assert.StartsWith(instructions, await Mcp.InstructionsAsync(server.Url));
        Assert.Equal(warned, server.Output.Contains("Android:Target=editor is not recognized"));
    }

    [Fact]
    public async Task CapabilitiesHostThatDiffersFromTargetIsWarnedAbout()
    {
        using ProgramHost publicApi = ProgramHost.PublicApi("--PublicApi:Host=zennoposter");
        using ProgramHost server = ProgramHost.Server(publicApi.Url);
        // The default target differs from the reported host: a warning, yet the editor
        // instructions still apply.
        Assert.Contains("does not match the Host reported by BaseUrl's /capabilities (zennoposter)", server.Output);
        Assert.StartsWith("You are driving the device attached", await Mcp.InstructionsAsync(server.Url));
    }

    [Fact]
    public async Task FailedCapabilitiesProbeIsSkipped()
    {
        using ProgramHost server = ProgramHost.Server("http://127.0.0.1:" + ProgramHost.FreePort());
        Assert.DoesNotContain("does not match", server.Output);
        Assert.StartsWith("You are driving the device attached", await Mcp.InstructionsAsync(server.Url));
    }
}

public class ApiKeyTests
{
    [Fact]
    public async Task ConfiguredKeyIsSentAndAWrongOneFailsVisibly()
    {
        using ProgramHost publicApi = ProgramHost.PublicApi("--PublicApi:ApiKey=secret");
        // Separate using blocks stop each server before the next starts.
        using (ProgramHost server = ProgramHost.Server(publicApi.Url, ["--Android:ApiKey=secret"]))
            Assert.False((await Mcp.ToolAsync(server.Url, "list_devices")).IsError);
        using (ProgramHost server = ProgramHost.Server(publicApi.Url, ["--Android:ApiKey=wrong"]))
            Assert.Equal(("PublicApi 401 Unauthorized: The API key is missing or not valid.", true), await Mcp.ToolAsync(server.Url, "list_devices"));
    }

    [Fact]
    public async Task HostProvisionedTokenIsReadFromStandardInput()
    {
        await using var peer = new PublicApiPeer(PublicApiPeer.Devices(7));
        using ProgramHost server = ProgramHost.Server(peer.Url, ["--host-provisioned-token", "--Android:ApiKey=ignored"], input: "  from-host  ");
        Assert.False((await Mcp.ToolAsync(server.Url, "list_devices")).IsError);
        Assert.Contains("GET /api/v1/android/devices Bearer from-host", peer.Requests);
    }

    [Theory]
    [InlineData(@"{""message"":""Scope android:read is missing.""}", "PublicApi 403 Forbidden: Scope android:read is missing.")]
    [InlineData("<html>denied</html>", "PublicApi 403 Forbidden: PublicApi returned 403 Forbidden with no parsable error body.")]
    public async Task ForbiddenCallsCarryPublicApisMessage(string body, string error)
    {
        await using var peer = new PublicApiPeer(context =>
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return context.Response.WriteAsync(body);
        });
        using ProgramHost server = ProgramHost.Server(peer.Url);
        Assert.Equal((error, true), await Mcp.ToolAsync(server.Url, "get_raw_source", 5));
    }
}

public class BindingTests
{
    [Fact]
    public async Task RequestsFromAnotherHostNameAreRefusedBeforeMcp()
    {
        await using var peer = new PublicApiPeer(PublicApiPeer.Devices(1));
        using ProgramHost server = ProgramHost.Server(peer.Url);
        using var client = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, server.Url) { Content = new StringContent("{}") };
        // A Host header that is not local is refused with an empty 403 before MCP.
        request.Headers.Host = "example.com";
        HttpResponseMessage response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public void EnvironmentUrlsBindAndCommandLineUrlsWin()
    {
        string fromEnvironment = "http://127.0.0.1:" + ProgramHost.FreePort();
        // BaseUrl points at port 1; only the binding is checked. The environment alone binds here;
        // below, --urls wins over it.
        using (ProgramHost server = ProgramHost.Server("http://127.0.0.1:1", environment: new Dictionary<string, string> { ["ASPNETCORE_URLS"] = fromEnvironment }))
            Assert.Equal(fromEnvironment, server.Url);
        string fromArgs = "http://127.0.0.1:" + ProgramHost.FreePort();
        using (ProgramHost server = ProgramHost.Server("http://127.0.0.1:1", ["--urls=" + fromArgs], new Dictionary<string, string> { ["ASPNETCORE_URLS"] = fromEnvironment }))
            Assert.Equal(fromArgs, server.Url);
    }
}

public class HostingRuleTests
{
    [Theory]
    [InlineData("127.0.0.1", "localhost", 0)]
    [InlineData("::1", "[::1]", 0)]
    [InlineData("127.0.0.1", "127.0.0.2", 0)]
    [InlineData("192.0.2.7", "localhost", 403)]
    [InlineData("127.0.0.1", "sidecar.example", 403)]
    [InlineData(null, "localhost", 403)]
    public void SidecarIngressServesOnlyThisMachine(string? remote, string host, int status)
    {
        Assert.Equal(status, CyneRex.AI.McpHosting.SidecarIngress.Evaluate(remote is null ? null : IPAddress.Parse(remote), host));
    }

    [Fact]
    public void InheritedTokenIsTheFirstLineTrimmedOrEmpty()
    {
        // Only the first line counts, trimmed; empty input gives an empty string.
        Assert.Equal("key", CyneRex.AI.McpHosting.InheritedTokenReader.ReadFrom(new StringReader(" key \nsecond")));
        Assert.Equal("", CyneRex.AI.McpHosting.InheritedTokenReader.ReadFrom(new StringReader("")));
    }
}
