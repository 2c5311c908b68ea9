namespace CyneRex.PublicApi.Contracts.Common
{
    /// <summary>
    /// The body PublicApi answers a failed call with.
    /// </summary>
    public class ApiError
    {
        public string? Message { get; set; }
    }
}
