// Stand-in for the phone's platform part: the one UI thread. A single-thread SynchronizationContext
// runs every posted callback in order (page constructors, handlers, continuations), reports an
// exception that escapes a handler to stderr, and tells the Screen when it is idle.
using System.Collections.Concurrent;

namespace Host
{
    class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        readonly Action afterEach;
        long lastActivity = Environment.TickCount64;
        volatile bool busy;

        public UiThread(Action afterEach)
        {
            this.afterEach = afterEach;
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        // Idle: nothing queued, nothing running, and nothing ran for the quiet period.
        public bool IsIdle(int quietMs) => queue.Count == 0 && !busy && Environment.TickCount64 - Interlocked.Read(ref lastActivity) >= quietMs;

        public override SynchronizationContext CreateCopy() => this;

        // Something happened outside the UI thread (an HTTP answer arrived): restart the quiet period.
        public void Touch() => Interlocked.Exchange(ref lastActivity, Environment.TickCount64);

        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
            try
            {
                queue.Add((callback, state));
            }
            catch (InvalidOperationException)
            {
                // The app has ended; work posted after that is dropped.
            }
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent)
                callback(state);
            else
                Invoke(() => { callback(state); return 0; });
        }

        // Runs the function on the UI thread and waits for its result.
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
                return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Stop()
        {
            queue.CompleteAdding();
            if (!IsCurrent)
                thread.Join(2000);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                busy = true;
                Run(() => callback(state));
                Run(afterEach);
                Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
                busy = false;
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[应用异常] " + e);
            }
        }
    }
}
