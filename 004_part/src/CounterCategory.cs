/// <summary>
/// The logger category of CrossProcessCounter.
/// </summary>
internal sealed class CounterCategory
{
}
