/*
 * Builds a CurrentUser from a principal's user claim value and identity name.
 */
using System.Security.Claims;

internal sealed class ClaimsUserProvider : UserProviderBase
{
    public CurrentUser CreateUser(ClaimsPrincipal principal)
    {
        // sub stays null when no user claim is found.
        var sub = ClaimsHelper.FindUserClaim(principal)?.Value;
        var name = principal.Identity.Name;
        return new CurrentUser(sub, name);
    }
}
