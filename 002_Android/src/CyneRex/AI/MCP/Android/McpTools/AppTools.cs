/*
 * Exposes one MCP tool that returns a device's installed-application list as the JSON string
 * produced by IAndroidService. The tool hands InvokeAsync its own name, an async delegate and an
 * argument summary, and the delegate resolves the requested id through ResolveDeviceIdAsync before
 * querying the service.
 */
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using System.ComponentModel;
using CyneRex.AI.MCP.Android.McpTools.Abstraction;
using CyneRex.PublicApi.Android;

namespace CyneRex.AI.MCP.Android.McpTools
{
    public class AppTools : BaseTools
    {
        public AppTools(IAndroidService androidService, ILogger<AppTools> logger) : base(androidService, logger) { }

        [McpServerTool]
        [Description("Gets detailed information about all installed applications as a JSON string (package name, launch activity, display name, version, and whether it is a system app).")]
        public Task<ModelContextProtocol.Protocol.CallToolResult> GetApplicationsInfo(
            [Description("Device id (its UI port). Leave 0 to target the only device this process drives — always the case in the ProjectMaker editor; on the ZennoPoster runner, where each worker thread drives its own device, pass an id from ListDevices.")] int deviceId = 0)
        {
            return InvokeAsync(nameof(GetApplicationsInfo), async () =>
            {
                int id = await ResolveDeviceIdAsync(deviceId).ConfigureAwait(false);
                // The string is passed through unchanged; with the HTTP-backed service an absent
                // applications field arrives as an empty string.
                return await _androidService.GetApplicationsInfoAsync(id).ConfigureAwait(false);
            }, $"deviceId={deviceId}");
        }
    }
}
