using System.Net;
using Microsoft.AspNetCore.Http;

namespace CyneRex.AI.McpHosting
{
    /// <summary>
    /// A sidecar of the host serves only callers on this machine.
    /// </summary>
    public static class SidecarIngress
    {
        /// <summary>
        /// 0 when the remote address is loopback and the Host names this machine (localhost or a
        /// loopback address); else the status to answer with.
        /// </summary>
        public static int Evaluate(IPAddress? remoteIp, string host)
        {
            bool localCaller = remoteIp is not null && IPAddress.IsLoopback(remoteIp);
            bool localHost = string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(host.Trim('[', ']'), out IPAddress? address) && IPAddress.IsLoopback(address));
            return localCaller && localHost ? 0 : StatusCodes.Status403Forbidden;
        }
    }
}
