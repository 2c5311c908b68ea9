/*
 * Exposes the device-level MCP tools: listing devices, reading one device's metadata and screen
 * size, and starting it. Every tool except the listing one resolves its deviceId through
 * ResolveDeviceIdAsync inside the delegate it hands to InvokeAsync, then makes one IAndroidService
 * call with the resolved id. ListDevices is how a caller learns ids to pass explicitly. The tool
 * descriptions also steer callers to check GetMetadata's running flag and call StartDevice before
 * GetScreenSize.
 */
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using System.ComponentModel;
using CyneRex.AI.MCP.Android.McpTools.Abstraction;
using CyneRex.PublicApi.Android;
using CyneRex.PublicApi.Android.Dtos;

namespace CyneRex.AI.MCP.Android.McpTools
{
    public class InstanceTools : BaseTools
    {
        public InstanceTools(IAndroidService androidService, ILogger<InstanceTools> logger) : base(androidService, logger) { }

        [McpServerTool]
        [Description("Lists the devices this process drives: id, name, title and whether each is running. The ProjectMaker editor always drives exactly one; the ZennoPoster runner drives one per worker thread, so call this first to learn which id to pass to the other tools.")]
        public Task<ModelContextProtocol.Protocol.CallToolResult> ListDevices()
        {
            // No device id is involved, so the service call is passed straight through with no
            // resolution step and a null argument summary.
            return InvokeAsync(nameof(ListDevices), () => _androidService.ListDevicesAsync(), null);
        }

        [McpServerTool]
        [Description("Brings the device up so it can be inspected. Idempotent: does nothing if the device is already running. Returns the resulting running state. This is an inspection helper for your own tool calls, not the way to fulfil a user request to start a device — for that build an AvdManager|Start action.")]
        public Task<ModelContextProtocol.Protocol.CallToolResult> StartDevice(
            [Description("Device id (its UI port). Leave 0 to target the only device this process drives — always the case in the ProjectMaker editor; on the ZennoPoster runner, where each worker thread drives its own device, pass an id from ListDevices.")] int deviceId = 0)
        {
            return InvokeAsync(nameof(StartDevice), async () =>
            {
                // Because resolution runs inside the delegate, a failing resolution surfaces
                // through InvokeAsync the same way a failing service call does.
                int id = await ResolveDeviceIdAsync(deviceId).ConfigureAwait(false);
                // Returns a bool; over HTTP it is the Success field of a POST to the device's
                // start endpoint.
                return await _androidService.StartDeviceAsync(id).ConfigureAwait(false);
            }, $"deviceId={deviceId}");
        }

        [McpServerTool]
        [Description("Gets information about a device: id, name, title and whether it is running (isRunning).")]
        public Task<ModelContextProtocol.Protocol.CallToolResult> GetMetadata(
            [Description("Device id (its UI port). Leave 0 to target the only device this process drives — always the case in the ProjectMaker editor; on the ZennoPoster runner, where each worker thread drives its own device, pass an id from ListDevices.")] int deviceId = 0)
        {
            return InvokeAsync(nameof(GetMetadata), async () =>
            {
                int id = await ResolveDeviceIdAsync(deviceId).ConfigureAwait(false);
                // Returns the MetadataDto from the device endpoint, the same shape that
                // ListDevices returns for each entry.
                return await _androidService.GetMetadataAsync(id).ConfigureAwait(false);
            }, $"deviceId={deviceId}");
        }

        [McpServerTool]
        [Description("Gets the real screen resolution of the device in pixels (width, height) — the coordinate space of coordinate-based gestures (DroidEmulation|Touch, DroidEmulation|Swipe, DroidEmulation|PixelClick). Use it instead of guessing a resolution or parsing the root node bounds out of GetRawSource. Requires a running device: call StartDevice first if GetMetadata reports isRunning=false.")]
        public Task<ModelContextProtocol.Protocol.CallToolResult> GetScreenSize(
            [Description("Device id (its UI port). Leave 0 to target the only device this process drives — always the case in the ProjectMaker editor; on the ZennoPoster runner, where each worker thread drives its own device, pass an id from ListDevices.")] int deviceId = 0)
        {
            return InvokeAsync(nameof(GetScreenSize), async () =>
            {
                int id = await ResolveDeviceIdAsync(deviceId).ConfigureAwait(false);
                // Returns a ScreenSizeDto straight from the device's screen endpoint; its width
                // and height are the pixel space that the description ties to coordinate gestures.
                return await _androidService.GetScreenSizeAsync(id).ConfigureAwait(false);
            }, $"deviceId={deviceId}");
        }
    }
}
