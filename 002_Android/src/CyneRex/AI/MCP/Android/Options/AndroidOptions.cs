using System.ComponentModel.DataAnnotations;

namespace CyneRex.AI.MCP.Android.Options
{
    public class AndroidOptions
    {
        public const string SectionName = "Android";

        /// <summary>
        /// Which of the host's MCP namespaces this server serves: "projectmaker"
        /// (the editor's device) or "zennoposter" (the runner's devices). Decides
        /// the ServerInstructions and the host expected from PublicApi's capabilities.
        /// </summary>
        public string Target { get; set; } = "projectmaker";

        /// <summary>
        /// Combined with a trailing slash at startup, so a value with or without one resolves the
        /// same relative paths.
        /// </summary>
        public string BaseUrl { get; set; } = "http://localhost:5309/api/v1";

        /// <summary>
        /// Ignored when the server is started with --host-provisioned-token; empty means no
        /// Authorization header is sent.
        /// </summary>
        public string ApiKey { get; set; } = string.Empty;
    }
}
