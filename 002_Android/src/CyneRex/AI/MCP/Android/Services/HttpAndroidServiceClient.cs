/*
 * Implements IAndroidService over HTTP. Each device operation maps to one relative endpoint under
 * the configured base address and goes through SendAsync, which sends the request, reads the body
 * and deserializes it with shared web-style JSON options. A non-success status becomes a
 * PublicApiCallException carrying the status and an ApiError built by ParseError. Several calls
 * unwrap a response envelope and replace a null string with an empty one. UseApiKey sets the
 * Bearer header that every later request carries.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneRex.PublicApi.Android;
using CyneRex.PublicApi.Android.Dtos;
using CyneRex.PublicApi.Contracts.Common;
using CyneRex.PublicApi.Contracts.Capabilities;

namespace CyneRex.AI.MCP.Android.Services
{
    public sealed partial class PublicApiCallException : Exception
    {
        public System.Net.HttpStatusCode StatusCode { get; }
        /// <summary>
        /// When SendAsync throws this exception, Error holds ParseError's result, whose Message is
        /// filled in even when the body is empty or not JSON.
        /// </summary>
        public ApiError Error { get; }
    }

    public class HttpAndroidServiceClient : IAndroidService
    {
        /// <summary>
        /// Web defaults use camelCase names and match properties case-insensitively; the converter
        /// reads and writes enums as their names rather than numbers.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() },
        };
        private readonly HttpClient _httpClient;

        public HttpAndroidServiceClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Sends the key as a Bearer token on every call; a blank key clears the
        /// Authorization header.
        /// </summary>
        public void UseApiKey(string apiKey)
        {
            _httpClient.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(apiKey)
                ? null
                : new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);
        }

        public async Task<IReadOnlyList<MetadataDto>> ListDevicesAsync()
        {
            // Endpoints are relative and have no leading slash, so they resolve under the base
            // address path.
            DevicesListResponse result = await SendAsync<DevicesListResponse>("android/devices", HttpMethod.Get).ConfigureAwait(false);
            return result.Devices;
        }

        public async Task<bool> StartDeviceAsync(int id)
        {
            DeviceStartResponse result = await SendAsync<DeviceStartResponse>($"android/devices/{id}/start", HttpMethod.Post).ConfigureAwait(false);
            return result.Success;
        }

        public Task<MetadataDto> GetMetadataAsync(int id)
        {
            return SendAsync<MetadataDto>($"android/devices/{id}", HttpMethod.Get);
        }

        public Task<ScreenSizeDto> GetScreenSizeAsync(int id)
        {
            return SendAsync<ScreenSizeDto>($"android/devices/{id}/screen", HttpMethod.Get);
        }

        public async Task<string> GetRawSourceAsync(int id)
        {
            RawSourceResponse result = await SendAsync<RawSourceResponse>($"android/devices/{id}/source", HttpMethod.Get).ConfigureAwait(false);
            // A missing source field yields an empty string, so callers never receive null.
            return result.Source ?? string.Empty;
        }

        public async Task<string> GetApplicationsInfoAsync(int id)
        {
            ApplicationsInfoResponse result = await SendAsync<ApplicationsInfoResponse>($"android/devices/{id}/apps", HttpMethod.Get).ConfigureAwait(false);
            return result.Applications ?? string.Empty;
        }

        /// <summary>
        /// Which host the connected PublicApi reports — "projectmaker" or
        /// "zennoposter". Null when the call fails for any reason.
        /// </summary>
        public async Task<string?> TryGetCapabilitiesHostAsync(CancellationToken ct = default)
        {
            try
            {
                CapabilitiesManifest manifest = await SendAsync<CapabilitiesManifest>("capabilities", HttpMethod.Get, ct: ct).ConfigureAwait(false);
                // The null-conditional covers an empty response body, for which SendAsync returns
                // null.
                return manifest?.Host;
            }
            catch
            {
                // Every exception, including cancellation through the caller's token, collapses to
                // null, so a failed probe cannot stop its caller.
                return null;
            }
        }

        private async Task<T> SendAsync<T>(string endpoint, HttpMethod method, object? data = null, CancellationToken ct = default)
        {
            using HttpRequestMessage request = new HttpRequestMessage(method, endpoint);
            if (data != null)
            {
                request.Content = new StringContent(JsonSerializer.Serialize(data, JsonOptions), Encoding.UTF8, "application/json");
            }
            using HttpResponseMessage response = await _httpClient.SendAsync(request, ct).ConfigureAwait(false);
            // The body is read before the status check so that an error response's body can be
            // handed to ParseError.
            string content = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new PublicApiCallException(response.StatusCode, ParseError(response, content));
            }
            // An empty body returns default for T, which is null for reference types; any other
            // body must parse as T, or a JsonException propagates.
            return string.IsNullOrEmpty(content) ? default! : JsonSerializer.Deserialize<T>(content, JsonOptions)!;
        }

        private static ApiError ParseError(HttpResponseMessage response, string content)
        {
            ApiError? error = null;
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    error = JsonSerializer.Deserialize<ApiError>(content, JsonOptions);
                }
            }
            catch (JsonException)
            {
            }
            // This covers an empty body, malformed JSON and a literal JSON null alike.
            error ??= new ApiError();
            if (string.IsNullOrEmpty(error.Message))
            {
                // For example, a 404 with an empty body gives the Message "PublicApi returned 404
                // NotFound with no parsable error body."
                error.Message = $"PublicApi returned {(int)response.StatusCode} {response.StatusCode} with no parsable error body.";
            }
            return error;
        }
    }
}
