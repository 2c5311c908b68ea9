/*
 * Stores a RequestScope per asynchronous flow and supplies a shared do-nothing disposable.
 */
using System;
using System.Threading;

internal static class AmbientContext
{
    /// <summary>
    /// A value set here flows into child async calls, but one set inside an awaited method does not
    /// reach its caller.
    /// </summary>
    private static readonly AsyncLocal<RequestScope> Current = new AsyncLocal<RequestScope>();

    public static RequestScope GetAmbient()
    {
        return Current.Value;
    }

    public static void SetAmbient(RequestScope value)
    {
        Current.Value = value;
    }

    internal sealed class NoopScope : IDisposable
    {
        public static readonly NoopScope Empty = new NoopScope();

        public void Dispose()
        {
            // do nothing
        }
    }
}
