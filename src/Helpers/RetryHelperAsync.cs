/*
 * Re-runs an async operation after failures, waiting a fixed delay between attempts, until it
 * succeeds or the attempt limit is used up.
 */
using System;
using System.Threading.Tasks;

namespace DravaRo.Client.Helpers
{
    public static class RetryHelperAsync
    {
        /// <summary>
        /// Retries on any Exception.
        /// </summary>
        public static async Task RetryOnExceptionAsync(int times, TimeSpan delay, Func<Task> operation)
        {
            await RetryOnExceptionAsync<Exception>(times, delay, operation);
        }

        /// <summary>
        /// Only exceptions of type TException are retried; any other exception escapes on its first
        /// occurrence.
        /// </summary>
        public static async Task RetryOnExceptionAsync<TException>(int times, TimeSpan delay, Func<Task> operation) where TException : Exception
        {
            // At least one attempt is required.
            if (times <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(times));
            }

            var attempts = 0;
            do
            {
                try
                {
                    attempts++;
                    await operation();
                    break;
                }
                catch (TException)
                {
                    // With times = 3, a failing operation runs three times with two delays, and
                    // the third exception is rethrown with throw;, which keeps its stack trace.
                    if (attempts == times)
                        throw;

                    await Task.Delay(delay);
                }
            } while (true);
        }
    }
}
