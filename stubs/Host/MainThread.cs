// Stand-in for the phone's UI thread (the Android head's main looper): one thread that runs every
// posted callback in turn, so app code, awaits and their continuations all run on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SelviMex.Host
{
    /// <summary>
    /// A single-threaded synchronization context with its own thread. It counts the callbacks
    /// still queued and the async void methods (OnAppearing, fire-and-forget commands) still
    /// running, so the host can tell when the app has nothing left to do.
    /// </summary>
    internal sealed class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue =
            new BlockingCollection<(SendOrPostCallback, object)>();

        private int queued;
        private int operations;

        public MainThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        /// <summary>
        /// Exceptions that escaped app code on this thread (a phone would crash on them), oldest
        /// first.
        /// </summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>
        /// True when nothing is queued and no async void method is still running.
        /// </summary>
        public bool IsIdle => Volatile.Read(ref queued) == 0 && Volatile.Read(ref operations) == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref queued);
            queue.Add((d, state));
        }

        /// <summary>
        /// Runs d on this thread and waits for it; exceptions are rethrown to the caller.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                Interlocked.Decrement(ref queued);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Errors.Add(e);
                    Console.Error.WriteLine($"[main thread] unhandled exception in app code: {e}");
                }
            }
        }
    }
}
