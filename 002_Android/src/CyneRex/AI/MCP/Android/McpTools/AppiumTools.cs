/*
 * Exposes one MCP tool that returns the current screen's UI hierarchy as raw XML text from
 * IAndroidService. It passes InvokeAsync its name, a delegate and a deviceId summary, and the
 * delegate resolves the id before calling the service.
 */
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using System.ComponentModel;
using CyneRex.AI.MCP.Android.McpTools.Abstraction;
using CyneRex.PublicApi.Android;

namespace CyneRex.AI.MCP.Android.McpTools
{
    public class AppiumTools : BaseTools
    {
        public AppiumTools(IAndroidService androidService, ILogger<AppiumTools> logger) : base(androidService, logger) { }

        [McpServerTool]
        [Description("Gets raw XML source of the current screen (Appium page source).")]
        public Task<ModelContextProtocol.Protocol.CallToolResult> GetRawSource(
            [Description("Device id (its UI port). Leave 0 to target the only device this process drives — always the case in the ProjectMaker editor; on the ZennoPoster runner, where each worker thread drives its own device, pass an id from ListDevices.")] int deviceId = 0)
        {
            // The summary records deviceId as requested, so a call left at 0 still shows
            // deviceId=0 even after resolution settles on another id.
            return InvokeAsync(nameof(GetRawSource), async () =>
            {
                int id = await ResolveDeviceIdAsync(deviceId).ConfigureAwait(false);
                return await _androidService.GetRawSourceAsync(id).ConfigureAwait(false);
            }, $"deviceId={deviceId}");
        }
    }
}
