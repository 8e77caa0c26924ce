// Stands in for the phone's main thread: one thread that runs every posted callback, so that
// awaits and Device.BeginInvokeOnMainThread come back to it, as on a phone.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Phone
{
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
        readonly Thread thread = Thread.CurrentThread;
        int operations;

        static MainThread()
        {
            DiagnosticListener.AllListeners.Subscribe(new WebRequests());
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override SynchronizationContext CreateCopy() => this;

        // Each async void method counts as an operation from its start to its end.
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>
        /// Runs the posted callbacks until nothing is queued, no web request is under way and every
        /// running async void method is one that waits for the user (as many as the open alerts).
        /// A request that the app asks for is reported a moment later from another thread, so the
        /// state must hold over a short wait.
        /// </summary>
        public void RunUntilIdle(Func<int> waitingForUser, TimeSpan timeout)
        {
            bool Idle() => WebRequests.UnderWay == 0 && Volatile.Read(ref operations) <= waitingForUser();
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < timeout)
            {
                bool idle = Idle();
                if (queue.TryTake(out var item, idle ? 30 : 100))
                    item.Callback(item.State);
                else if (idle && Idle())
                    return;
            }
        }

        // Counts the web requests under way, from the events that HttpClient's handler writes.
        class WebRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int underWay;

            public static int UnderWay => Volatile.Read(ref underWay);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref underWay);
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref underWay);
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }
    }
}
