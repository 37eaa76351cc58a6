// Stand-in for the phone's UI thread (Android's main Looper): one queue of work, run on the thread
// that drives the Phone. Async continuations and main-thread calls come back to it, and async void
// handlers are counted, so the Phone knows when the app has finished reacting to a command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Host.Headless
{
    public class MainLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state, bool tick)> queue = new Queue<(SendOrPostCallback, object, bool)>();
        readonly AutoResetEvent posted = new AutoResetEvent(false);
        int operations;
        int threadId = -1;

        /// <summary>Errors the app left unhandled (thrown out of async void methods or work items).</summary>
        public event Action<Exception> Error;

        /// <summary>Run after every work item, so the Phone can play the renderer's part at once.</summary>
        public Action AfterWork;

        public bool IsMainThread => Environment.CurrentManagedThreadId == threadId;

        /// <summary>Async void methods still running.</summary>
        public int Operations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
                queue.Enqueue((d, state, false));
            posted.Set();
        }

        /// <summary>A timer's tick: run like other work, but not counted as the app being busy.</summary>
        public void PostTick(Action tick)
        {
            lock (queue)
                queue.Enqueue((_ => tick(), null, true));
            posted.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(s =>
                {
                    try { d(s); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }, state);
                done.Wait();
                if (error != null)
                    throw error;
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs an action as the UI thread does: on this loop, with errors reported.</summary>
        public void Run(Action action)
        {
            var old = Current;
            threadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            PhoneException userError = null;
            try
            {
                action();
            }
            catch (PhoneException ex)
            {
                userError = ex;
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
            }
            try
            {
                AfterWork?.Invoke();
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
            }
            finally
            {
                SetSynchronizationContext(old);
            }
            if (userError != null)
                throw userError;
        }

        /// <summary>Runs a read of the screen on the UI thread's terms (cells it realises run their code here).</summary>
        public T Use<T>(Func<T> read)
        {
            var old = Current;
            threadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
            try
            {
                return read();
            }
            finally
            {
                SetSynchronizationContext(old);
            }
        }

        bool RunOne() => RunOne(out _);

        bool RunOne(out bool tick)
        {
            (SendOrPostCallback callback, object state, bool tick) item;
            tick = false;
            lock (queue)
            {
                if (queue.Count == 0)
                    return false;
                item = queue.Dequeue();
            }
            tick = item.tick;
            Run(() => item.callback(item.state));
            return true;
        }

        /// <summary>
        /// Runs queued work until the app is idle: nothing queued and no async void method
        /// running, or only waiting on the user (an open alert), or nothing has happened for
        /// <paramref name="quiet"/>, or <paramref name="max"/> has passed.
        /// </summary>
        public void Settle(Func<bool> waitingOnUser, TimeSpan quiet, TimeSpan max)
        {
            var total = Stopwatch.StartNew();
            var idle = Stopwatch.StartNew();
            while (total.Elapsed < max)
            {
                if (RunOne(out var tick))
                {
                    if (!tick)
                        idle.Restart();
                    continue;
                }
                if (Operations <= 0)
                {
                    // a short grace for work that is just being posted from another thread
                    if (!posted.WaitOne(30))
                        return;
                    continue;
                }
                if (waitingOnUser() && idle.ElapsedMilliseconds > 150)
                    return;
                if (idle.Elapsed > quiet)
                    return;
                posted.WaitOne(20);
            }
        }

        /// <summary>Runs queued work for a while (for timers and messages while the user waits).</summary>
        public void Pump(TimeSpan time)
        {
            var total = Stopwatch.StartNew();
            while (total.Elapsed < time)
            {
                if (!RunOne())
                    posted.WaitOne(TimeSpan.FromMilliseconds(Math.Max(1, Math.Min(50, (time - total.Elapsed).TotalMilliseconds))));
            }
        }
    }
}
