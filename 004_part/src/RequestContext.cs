/// <summary>
/// The request a URI provider is asked about.
/// </summary>
internal sealed class RequestContext
{
}
