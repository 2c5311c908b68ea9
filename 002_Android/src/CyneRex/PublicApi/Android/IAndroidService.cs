using CyneRex.PublicApi.Android.Dtos;

namespace CyneRex.PublicApi.Android
{
    /// <summary>
    /// The Android calls of the host's PublicApi.
    /// </summary>
    public interface IAndroidService
    {
        Task<IReadOnlyList<MetadataDto>> ListDevicesAsync();

        Task<bool> StartDeviceAsync(int id);

        Task<MetadataDto> GetMetadataAsync(int id);

        Task<ScreenSizeDto> GetScreenSizeAsync(int id);

        Task<string> GetRawSourceAsync(int id);

        /// <summary>
        /// Returns a string, not a parsed list: ApplicationsInfoResponse carries the applications
        /// as JSON text.
        /// </summary>
        Task<string> GetApplicationsInfoAsync(int id);
    }
}
