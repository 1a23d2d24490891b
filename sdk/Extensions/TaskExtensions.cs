using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaRio.SDK.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The task's result, or a TimeoutException when it is not done within the timeout.
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            using (var cancel = new CancellationTokenSource())
            {
                if (await Task.WhenAny(task, Task.Delay(timeout, cancel.Token)).ConfigureAwait(false) != task)
                    throw new TimeoutException();
                cancel.Cancel();
                return await task.ConfigureAwait(false);
            }
        }
    }
}
