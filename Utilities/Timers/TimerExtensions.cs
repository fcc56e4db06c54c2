using System.Timers;

namespace Utilities.Timers
{
    /// <summary>
    /// Timer helpers shared by the parts.
    /// </summary>
    public static class TimerExtensions
    {
        /// <summary>
        /// Starts the interval again from now.
        /// </summary>
        public static void Reset(this Timer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}
