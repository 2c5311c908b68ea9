namespace CyneRex.PublicApi.Android.Dtos
{
    /// <summary>
    /// Name and Title start empty rather than null when never set.
    /// </summary>
    public class MetadataDto
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public bool IsRunning { get; set; }
    }

    public class ScreenSizeDto
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class DevicesListResponse
    {
        /// <summary>
        /// Starts as an empty list, so an unset value reads as no devices rather than null.
        /// </summary>
        public IReadOnlyList<MetadataDto> Devices { get; set; } = [];
    }

    public class DeviceStartResponse
    {
        public bool Success { get; set; }
    }

    public class RawSourceResponse
    {
        public string? Source { get; set; }
    }

    public class ApplicationsInfoResponse
    {
        /// <summary>
        /// The installed applications as a JSON string, passed on as it is.
        /// </summary>
        public string? Applications { get; set; }
    }
}
