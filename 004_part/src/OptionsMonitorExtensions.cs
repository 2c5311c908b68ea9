/*
 * Wraps an options monitor so callers read a mapped part of its current value. Only CurrentValue
 * works; named lookups and change subscriptions throw NotSupportedException.
 */
using System;
using Microsoft.Extensions.Options;

internal static class OptionsMonitorExtensions
{
    public static IOptionsMonitor<TInner> MapOptions<T, TInner>(
        this IOptionsMonitor<T> monitor,
        Func<T, TInner> mapper)
    {
        return new MappedOptionsMonitor<T, TInner>(monitor, mapper);
    }

    private sealed class MappedOptionsMonitor<T0, T1> : IOptionsMonitor<T1>
    {
        private readonly IOptionsMonitor<T0> _inner;
        private readonly Func<T0, T1> _mapper;

        public MappedOptionsMonitor(IOptionsMonitor<T0> inner, Func<T0, T1> mapper)
        {
            _inner = inner;
            _mapper = mapper;
        }

        /// <summary>
        /// The mapper runs again on every read, so each read reflects the inner monitor's latest
        /// value.
        /// </summary>
        public T1 CurrentValue => _mapper(_inner.CurrentValue);

        public T1 Get(string name) => throw new NotSupportedException();

        public IDisposable OnChange(Action<T1, string> listener) => throw new NotSupportedException();
    }
}
