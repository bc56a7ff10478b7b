// Stand-in for the phone's platform part: counts the app's HTTP requests in flight (HttpClient's
// "System.Net.Http" event source: RequestStart / RequestStop), so the Screen waits for answers.
using System.Diagnostics.Tracing;

namespace Host
{
    class HttpWatch : EventListener
    {
        int inFlight;

        public int InFlight => Volatile.Read(ref inFlight);

        public Action Changed { get; set; }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop" && Interlocked.Decrement(ref inFlight) < 0)
                Interlocked.Exchange(ref inFlight, 0);
            Changed?.Invoke();
        }
    }
}
