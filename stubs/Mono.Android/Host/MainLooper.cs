// Stands in for Android's main thread (Looper/MessageQueue): one dedicated thread that runs posted
// and delayed actions in order, with a SynchronizationContext so awaits come back to it.
// The device host drives it: Invoke runs an action there and waits, WaitForIdle waits until the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host
{
    public static class MainLooper
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<(long due, long seq, Action action)> timers = new List<(long, long, Action)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Thread thread;
        static long seq, lastActivity;
        static bool running;
        static int pendingOperations;

        /// <summary>Raised on the main thread after each action it runs (the platform checks which page shows).</summary>
        public static event Action AfterAction;
        /// <summary>An exception that escaped an action; without a handler it is written to stderr.</summary>
        public static event Action<Exception> UnhandledException;
        /// <summary>Conditions under which the app waits for the user (an open dialog, a page it awaits), so pending async work does not count as busy.</summary>
        public static readonly List<Func<bool>> WaitingForUser = new List<Func<bool>>();

        static MainLooper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>How long nothing has been posted to or run on the main thread.</summary>
        public static TimeSpan Quiet { get { lock (gate) return TimeSpan.FromMilliseconds(clock.ElapsedMilliseconds - lastActivity); } }

        public static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); lastActivity = clock.ElapsedMilliseconds; Monitor.PulseAll(gate); }
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            lock (gate)
            {
                timers.Add((clock.ElapsedMilliseconds + (long)Math.Max(0, delay.TotalMilliseconds), seq++, action));
                timers.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown to the caller.</summary>
        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Waits until nothing is queued or running, no delayed action is due within <paramref name="soon"/>,
        /// no async void method started on the main thread is still running (unless the app waits for the user),
        /// and this has held for <paramref name="settle"/>. False when <paramref name="timeout"/> passes first.
        /// </summary>
        public static bool WaitForIdle(TimeSpan timeout, TimeSpan soon, TimeSpan settle)
        {
            var end = clock.ElapsedMilliseconds + (long)timeout.TotalMilliseconds;
            do
            {
                bool idle;
                lock (gate)
                {
                    var now = clock.ElapsedMilliseconds;
                    idle = queue.Count == 0 && !running && now - lastActivity >= settle.TotalMilliseconds
                        && (timers.Count == 0 || timers[0].due > now + soon.TotalMilliseconds);
                }
                if (idle && (Volatile.Read(ref pendingOperations) == 0 || UserAwaited()))
                    return true;
                Thread.Sleep(10);
            }
            while (clock.ElapsedMilliseconds < end);
            return false;
        }

        public static bool WaitForIdle(TimeSpan timeout) => WaitForIdle(timeout, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(100));

        static bool UserAwaited()
        {
            lock (WaitingForUser)
                foreach (var f in WaitingForUser)
                    if (f())
                        return true;
            return false;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (true)
                    {
                        var now = clock.ElapsedMilliseconds;
                        if (timers.Count > 0 && timers[0].due <= now)
                        {
                            next = timers[0].action;
                            timers.RemoveAt(0);
                            break;
                        }
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            break;
                        }
                        Monitor.Wait(gate, timers.Count > 0 ? (int)Math.Max(1, timers[0].due - now) : Timeout.Infinite);
                    }
                    running = true;
                }
                try
                {
                    next();
                    AfterAction?.Invoke();
                }
                catch (Exception ex)
                {
                    if (UnhandledException != null) UnhandledException(ex);
                    else Console.Error.WriteLine("main thread: " + ex);
                }
                finally
                {
                    lock (gate) { running = false; lastActivity = clock.ElapsedMilliseconds; }
                }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref pendingOperations);
            public override void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
