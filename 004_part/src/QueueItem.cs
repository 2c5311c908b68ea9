/// <summary>
/// One item of ResultQueue.
/// </summary>
internal sealed class QueueItem
{
}
