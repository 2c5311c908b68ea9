/// <summary>
/// Declares no members; subclasses share only this base type.
/// </summary>
internal abstract class UriProviderBase
{
}
