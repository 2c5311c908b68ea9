using System;
using System.Linq;
using System.Security.Claims;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

// Uses each helper of 004_part once and prints what it got.
internal static class Program
{
    private static void Main()
    {
        AmbientContext.SetAmbient(new RequestScope());
        Console.WriteLine("AmbientContext: scope set = " + (AmbientContext.GetAmbient() != null));
        AmbientContext.NoopScope.Empty.Dispose();

        Console.WriteLine("BaseUriProvider: '" + new BaseUriProvider().GetEmptyRelativeUri(new RequestContext()) + "'");

        // The principal carries both a "sub" claim and a Name claim, so both fields of the printed
        // user can be filled.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("sub", "42"), new Claim(ClaimTypes.Name, "Ann") }, "example"));
        CurrentUser user = new ClaimsUserProvider().CreateUser(principal);
        Console.WriteLine("ClaimsUserProvider: subject " + user.Subject + ", name " + user.Name);

        var counter = new CrossProcessCounter(NullLogger<CounterCategory>.Instance);
        counter.SafeSave(counter.SafeLoad() + 1);
        Console.WriteLine("CrossProcessCounter: " + counter.SafeLoad());

        Console.WriteLine("JsonHelper: " + JsonHelper.Serialize(new { user.Subject, user.Name }));

        // Maps "options" to its length, so CurrentValue prints 7.
        IOptionsMonitor<int> length = new FixedMonitor("options").MapOptions(text => text.Length);
        Console.WriteLine("MapOptions: " + length.CurrentValue);

        var queue = new ResultQueue();
        queue.Enable();
        for (int i = 0; i < 150; i++)
            queue.Enqueue(new QueueItem());
        // The count shows how many of the 150 enqueued items the queue keeps.
        Console.WriteLine("ResultQueue: kept " + queue.DequeueAll().Count() + " of 150");
    }

    private sealed class FixedMonitor : IOptionsMonitor<string>
    {
        public FixedMonitor(string value) => CurrentValue = value;
        public string CurrentValue { get; }
        public string Get(string name) => CurrentValue;
        /// <summary>
        /// The value never changes, so no listener is kept and no subscription is returned.
        /// </summary>
        public IDisposable OnChange(Action<string, string> listener) => null;
    }
}
