using System.Diagnostics;
using System.Threading;
using NLog;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Waits that the test flow asks for between tester commands.
    /// </summary>
    public static class DelayHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sleeps through the system scheduler (DelayMode.Unreliable).
        /// </summary>
        /// <param name="milliseconds">wait time in ms; 0 or less returns at once</param>
        /// <param name="reason">who waits, for the trace log</param>
        public static void Sleep(int milliseconds, string reason)
        {
            Sleep(milliseconds, DelayMode.Unreliable, reason);
        }

        /// <summary>
        /// Unreliable sleeps through the scheduler; Reliable spins on a stopwatch until the time
        /// has passed.
        /// </summary>
        public static void Sleep(int milliseconds, DelayMode mode, string reason)
        {
            logger.Trace("{0}: delay {1} ms ({2})", reason, milliseconds, mode);
            if (milliseconds <= 0)
            {
                return;
            }
            if (mode == DelayMode.Reliable)
            {
                var stopwatch = Stopwatch.StartNew();
                while (stopwatch.ElapsedMilliseconds < milliseconds)
                {
                    Thread.SpinWait(100);
                }
            }
            else
            {
                Thread.Sleep(milliseconds);
            }
        }
    }
}
