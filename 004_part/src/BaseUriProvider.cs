/*
 * Builds an empty relative Uri and ignores the request context it is given.
 */
using System;

internal sealed class BaseUriProvider : UriProviderBase
{
    public Uri GetEmptyRelativeUri(RequestContext context)
    {
        return new Uri(string.Empty, UriKind.Relative);
    }
}
