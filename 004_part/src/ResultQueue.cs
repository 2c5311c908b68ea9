/*
 * Buffers QueueItem values in a thread-safe queue capped at 100 items. New items are accepted only
 * after Enable and until Disable, which also empties the queue. Consumers drain it with TryTake or
 * DequeueAll.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

internal sealed class ResultQueue
{
    private readonly ConcurrentQueue<QueueItem> _storage = new ConcurrentQueue<QueueItem>();
    private bool _isWorking;
    private readonly int _maxCount = 100;

    public ResultQueue()
    {
    }

    public bool IsEmpty()
        => _storage.IsEmpty;

    public bool TryTake(out QueueItem item)
    {
        if (!_storage.TryDequeue(out item))
        {
            return false;
        }

        return true;
    }

    public void Enqueue(QueueItem item)
    {
        if (!_isWorking)
            return;

        _storage.Enqueue(item);

        // Trims from the front and drops the oldest items: with 100 stored, adding a 101st removes
        // the first.
        while (_storage.Count > _maxCount)
        {
            _storage.TryDequeue(out _);
        }
    }

    public IEnumerable<QueueItem> DequeueAll()
    {
        // Items leave the queue only as the caller enumerates, so stopping early leaves the rest
        // stored.
        while (_storage.TryDequeue(out var item))
        {
            yield return item;
        }
    }

    public void Enable()
        => _isWorking = true;

    public void Disable()
    {
        _isWorking = false;

        // ReSharper disable once EmptyEmbeddedStatement
        while (_storage.TryDequeue(out _)) ;
    }
}
