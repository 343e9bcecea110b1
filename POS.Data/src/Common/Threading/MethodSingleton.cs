using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Common.Threading
{
    /// <summary>
    /// Keeps a method from being started twice.
    /// </summary>
    public class MethodSingleton
    {
        private readonly ConcurrentDictionary<string, bool> running = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// False on the first call for a key, which registers it; true on every later call.
        /// </summary>
        public bool IsRuning(string key)
        {
            return !running.TryAdd(key, true);
        }

        /// <summary>
        /// Runs the action on a background task, then again every interval, until cancelled.
        /// </summary>
        public static Task RunWhile(Action action, int interval, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        NLog.LogManager.GetCurrentClassLogger().Error(e);
                    }
                    try
                    {
                        await Task.Delay(interval, token);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            });
        }
    }
}
