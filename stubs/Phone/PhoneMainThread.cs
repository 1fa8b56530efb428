// Stand-in for the phone's main (UI) thread: a queue of work that the host runs by pumping it on its
// own thread. Device.BeginInvokeOnMainThread, Xamarin.Essentials.MainThread, timers and awaits begun
// on the main thread all come here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Stubs.Phone
{
    public static class PhoneMainThread
    {
        private static readonly object Sync = new object();
        private static readonly Queue<Action> Queue = new Queue<Action>();
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        private static int mainThreadId = -1;

        public static PhoneSynchronizationContext Context { get; } = new PhoneSynchronizationContext();

        /// <summary>True on the thread that last claimed the main thread (Install or a pump call).</summary>
        public static bool IsMainThread => Environment.CurrentManagedThreadId == Volatile.Read(ref mainThreadId);

        /// <summary>Work queued and not yet run.</summary>
        public static int PendingCount
        {
            get
            {
                lock (Sync)
                {
                    return Queue.Count;
                }
            }
        }

        /// <summary>
        /// Raised for an exception thrown by queued work. Without a handler the exception leaves the
        /// pump call, as an uncaught exception on a phone's main thread ends the app; work still
        /// queued stays queued.
        /// </summary>
        public static event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Queues work for the main thread; it runs at the next pump call.</summary>
        public static void Post(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (Sync)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Sync);
            }
        }

        /// <summary>
        /// Runs work on the main thread after the interval and again after each interval while it
        /// returns true (Device.StartTimer). A timer queues the work when due; a pump call runs it.
        /// </summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            if (interval < TimeSpan.Zero)
            {
                interval = TimeSpan.Zero;
            }

            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                var again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    lock (Sync)
                    {
                        if (again)
                        {
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        }
                        else
                        {
                            Timers.Remove(timer);
                            timer.Dispose();
                        }
                    }
                }
            }));
            lock (Sync)
            {
                Timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>Makes the calling thread the main thread and runs the action on it now.</summary>
        public static void Invoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            ClaimCurrentThread();
            RunWithContext(action);
        }

        /// <summary>
        /// Makes the calling thread the main thread and runs queued work (including work that the
        /// work queues, and timers that have come due) until the queue is empty. Returns how many
        /// items ran.
        /// </summary>
        public static int RunUntilIdle()
        {
            ClaimCurrentThread();
            var count = 0;
            while (TryTake(out var action))
            {
                Execute(action);
                count++;
            }

            return count;
        }

        /// <summary>
        /// As RunUntilIdle, then keeps waiting for work from background tasks and timers: returns
        /// once no new work has arrived for quietPeriod.
        /// </summary>
        public static int RunUntilIdle(TimeSpan quietPeriod)
        {
            var count = RunUntilIdle();
            while (WaitForWork(quietPeriod))
            {
                count += RunUntilIdle();
            }

            return count;
        }

        /// <summary>
        /// Pumps (running work as it arrives) until the condition holds, checked on the main thread
        /// after each batch; false if the timeout passes first.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            var clock = Stopwatch.StartNew();
            while (true)
            {
                RunUntilIdle();
                var holds = false;
                RunWithContext(() => holds = condition());
                if (holds)
                {
                    return true;
                }

                var left = timeout - clock.Elapsed;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }

                WaitForWork(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        internal static void ClaimCurrentThread()
        {
            Volatile.Write(ref mainThreadId, Environment.CurrentManagedThreadId);
        }

        private static bool TryTake(out Action action)
        {
            lock (Sync)
            {
                if (Queue.Count > 0)
                {
                    action = Queue.Dequeue();
                    return true;
                }
            }

            action = null;
            return false;
        }

        private static bool WaitForWork(TimeSpan timeout)
        {
            lock (Sync)
            {
                if (Queue.Count > 0)
                {
                    return true;
                }

                Monitor.Wait(Sync, timeout);
                return Queue.Count > 0;
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                RunWithContext(action);
            }
            catch (Exception e)
            {
                var handler = UnhandledException;
                if (handler == null)
                {
                    throw;
                }

                handler(null, new UnhandledExceptionEventArgs(e, false));
            }
        }

        /// <summary>Runs on the calling thread with the main thread's synchronization context.</summary>
        private static void RunWithContext(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
