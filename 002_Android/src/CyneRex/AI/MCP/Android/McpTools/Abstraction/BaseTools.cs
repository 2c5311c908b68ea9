using System.Text.Json;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using CyneRex.AI.MCP.Android.Services;
using CyneRex.PublicApi.Android;
using CyneRex.PublicApi.Android.Dtos;

namespace CyneRex.AI.MCP.Android.McpTools.Abstraction
{
    /// <summary>
    /// Runs the tools' PublicApi calls: logs them, writes their results, turns PublicApi's
    /// failures into error results and resolves deviceId 0.
    /// </summary>
    public abstract class BaseTools
    {
        /// <summary>
        /// The camelCase shape PublicApi itself uses.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        protected readonly IAndroidService _androidService;
        private readonly ILogger _logger;

        protected BaseTools(IAndroidService androidService, ILogger logger)
        {
            _androidService = androidService;
            _logger = logger;
        }

        /// <summary>
        /// A string result goes out as text as it is, anything else as JSON. A call PublicApi
        /// refuses becomes an error result with its status and message.
        /// </summary>
        protected async Task<CallToolResult> InvokeAsync<T>(string toolName, Func<Task<T>> call, string? argumentText)
        {
            _logger.LogInformation("{Tool}({Arguments})", toolName, argumentText);
            try
            {
                T result = await call().ConfigureAwait(false);
                string text = result as string ?? JsonSerializer.Serialize(result, JsonOptions);
                return new CallToolResult { Content = [new TextContentBlock { Text = text }] };
            }
            catch (PublicApiCallException ex)
            {
                _logger.LogWarning("{Tool}({Arguments}) failed: PublicApi {Status}: {Message}", toolName, argumentText, (int)ex.StatusCode, ex.Message);
                return new CallToolResult
                {
                    IsError = true,
                    Content = [new TextContentBlock { Text = $"PublicApi {(int)ex.StatusCode} {ex.StatusCode}: {ex.Message}" }],
                };
            }
        }

        /// <summary>
        /// A non-zero id passes through; 0 is the only device PublicApi lists.
        /// </summary>
        protected async Task<int> ResolveDeviceIdAsync(int deviceId)
        {
            if (deviceId != 0)
            {
                return deviceId;
            }
            IReadOnlyList<MetadataDto> devices = await _androidService.ListDevicesAsync().ConfigureAwait(false);
            return devices.Count switch
            {
                1 => devices[0].Id,
                0 => throw new McpException("deviceId 0 can't be resolved: PublicApi lists no device."),
                _ => throw new McpException($"deviceId 0 is refused: {devices.Count} devices are up ({string.Join(", ", devices.Select(d => d.Id))}); pass the id of one, from ListDevices."),
            };
        }
    }
}
