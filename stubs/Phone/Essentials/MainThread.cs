// Stand-in for Xamarin.Essentials.MainThread (the served netstandard build only throws): work for the
// main thread goes to the phone's main-thread queue (Stubs.Phone.PhoneMainThread).
using System;
using System.Threading.Tasks;
using Stubs.Phone;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Runs the action at once when already on the main thread, else queues it.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (PhoneMainThread.IsMainThread)
            {
                action();
                return;
            }

            PhoneMainThread.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return Task.FromResult(true);
            });
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (funcTask == null)
            {
                throw new ArgumentNullException(nameof(funcTask));
            }

            return InvokeOnMainThreadAsync(async () =>
            {
                await funcTask();
                return true;
            });
        }

        /// <summary>
        /// Runs the work on the main thread (at once when already there) and completes with its result
        /// or its exception.
        /// </summary>
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (funcTask == null)
            {
                throw new ArgumentNullException(nameof(funcTask));
            }

            if (PhoneMainThread.IsMainThread)
            {
                try
                {
                    return funcTask();
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }

            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            PhoneMainThread.Post(async () =>
            {
                try
                {
                    completion.SetResult(await funcTask());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
