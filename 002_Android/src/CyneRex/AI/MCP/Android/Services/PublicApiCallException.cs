using CyneRex.PublicApi.Contracts.Common;

namespace CyneRex.AI.MCP.Android.Services
{
    public sealed partial class PublicApiCallException
    {
        /// <summary>
        /// The exception's message is error.Message, so error must not be null.
        /// </summary>
        public PublicApiCallException(System.Net.HttpStatusCode statusCode, ApiError error)
            : base(error.Message)
        {
            StatusCode = statusCode;
            Error = error;
        }
    }
}
