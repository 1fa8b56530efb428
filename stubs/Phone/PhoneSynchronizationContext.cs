// Stand-in for the phone's UI-thread synchronization context: awaits begun on the main thread
// continue on it, by way of the main-thread queue.
using System.Threading;

namespace Stubs.Phone
{
    /// <summary>
    /// Post queues on PhoneMainThread; Send runs inline on the main thread, otherwise blocks until
    /// the queued call ends, rethrowing its exception.
    /// </summary>
    public sealed class PhoneSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            PhoneMainThread.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (PhoneMainThread.IsMainThread)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                System.Exception error = null;
                PhoneMainThread.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (System.Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                if (error != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                }
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
