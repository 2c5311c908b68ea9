using System.Security.Claims;

internal static class ClaimsHelper
{
    /// <summary>
    /// The claim that names the user: the subject claim, else the name identifier; null when the
    /// principal has neither.
    /// </summary>
    public static Claim FindUserClaim(ClaimsPrincipal principal)
    {
        return principal.FindFirst("sub") ?? principal.FindFirst(ClaimTypes.NameIdentifier);
    }
}
