// Stand-in for the phone's main (UI) thread and its looper: one dedicated thread running a
// single-threaded SynchronizationContext loop. Every interaction with Xamarin.Forms happens on it;
// async void handlers, BeginInvokeOnMainThread and timers post to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace DalnoviaHost
{
    sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int operations;
        bool running;
        bool stopped;
        DateTime lastActivity = DateTime.UtcNow;

        /// <summary>Called on the UI thread with whatever escapes a posted callback.</summary>
        public Action<Exception> Escaped;

        /// <summary>Called on the UI thread after each posted callback.</summary>
        public Action AfterEach;

        /// <summary>How many alerts wait for a finger (the UI is idle while the app awaits them).</summary>
        public Func<int> WaitingForUser = () => 0;

        public UiThread(CultureInfo culture)
        {
            thread = new Thread(() => Loop(culture)) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Invoke(() => { d(state); return 0; });
        }

        public override void OperationStarted()
        {
            lock (gate)
                operations++;
        }

        public override void OperationCompleted()
        {
            lock (gate)
            {
                operations--;
                Monitor.PulseAll(gate);
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>
        /// Runs f on the UI thread and returns its result; an exception is thrown to the caller
        /// (it is not a crash of the app).
        /// </summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent)
                return f();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = f(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                }, null);
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("the UI thread did not answer within 60 s");
            }
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Waits until the queue is empty and no async void operation is outstanding (or the
        /// outstanding ones wait for an alert's answer).
        /// </summary>
        public void WaitIdle(TimeSpan timeout)
        {
            if (IsCurrent)
                throw new InvalidOperationException("WaitIdle cannot be called on the UI thread");
            var deadline = DateTime.UtcNow + timeout;
            lock (gate)
            {
                while (true)
                {
                    bool quiet = queue.Count == 0 && !running;
                    if (quiet && operations == 0)
                        return;
                    if (quiet)
                    {
                        int waiting = WaitingForUser();
                        // An alert on show: the app waits for the finger. Other async work still
                        // running is given a moment to settle first.
                        if (waiting > 0 && (operations <= waiting || DateTime.UtcNow - lastActivity > TimeSpan.FromSeconds(1)))
                            return;
                    }
                    if (stopped)
                        throw new ObjectDisposedException(nameof(UiThread));
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException($"the UI did not become idle within {timeout.TotalSeconds:0} s " +
                            $"(queued: {queue.Count}, async operations outstanding: {operations})");
                    Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(100) ? left : TimeSpan.FromMilliseconds(100));
                }
            }
        }

        void Loop(CultureInfo culture)
        {
            SetSynchronizationContext(this);
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            while (true)
            {
                (SendOrPostCallback callback, object state) item;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped)
                        Monitor.Wait(gate);
                    if (stopped)
                        return;
                    item = queue.Dequeue();
                    running = true;
                }
                try { item.callback(item.state); }
                catch (Exception ex) { Escaped?.Invoke(ex); }
                try { AfterEach?.Invoke(); }
                catch (Exception ex) { Escaped?.Invoke(ex); }
                lock (gate)
                {
                    running = false;
                    lastActivity = DateTime.UtcNow;
                    Monitor.PulseAll(gate);
                }
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
        }
    }
}
