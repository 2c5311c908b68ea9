/// <summary>
/// The ambient value of one request, which AmbientContext flows with its async calls.
/// </summary>
internal sealed class RequestScope
{
}
