/*
 * Runs an action on a dispatcher's thread after a delay in milliseconds, passing the optional
 * parameter to it.
 */
namespace RalvaRel.UiUtils {
    using System;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public static class DispatcherExtensions {
        public static void Delay(this Dispatcher disp, int delayMs, Action<object> action, object parm = null) {
            // The continuation blocks its pool thread until the action has run, but the caller
            // returns at once; DelayWithPriority only queues the action.
            var t = Task.Delay(delayMs).ContinueWith((x) => {
                disp.Invoke(action, parm);
            });
        }

        public static void DelayWithPriority(this Dispatcher disp, int delayMs, Action<object> action, object parm = null, DispatcherPriority priority = DispatcherPriority.ApplicationIdle) {
            var t = Task.Delay(delayMs).ContinueWith((x) => {
                disp.BeginInvoke(action, priority, parm);
            });
        }

        /// <summary>
        /// Awaiting the dispatcher operation lets callers wait until the action has actually run.
        /// </summary>
        public async static Task DelayAsync(this Dispatcher disp, int delayMs, Action<object> action, object parm = null, DispatcherPriority priority = DispatcherPriority.ApplicationIdle) {
            await Task.Delay(delayMs);
            await disp.BeginInvoke(action, priority, parm);
        }
    }
}
