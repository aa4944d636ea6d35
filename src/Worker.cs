using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// This class or one of its members will be moved to a different
    /// namespace or file location without notice causing code dependent on this version to break.
    /// </summary>
    public static class Worker
    {
        /// <summary>
        /// Queues the given background task.
        /// </summary>
        /// <param name="action">background action to run</param>
        public static void EnqueueWork(Action action)
        {
            // The action travels as the untyped state object and is cast back in BackgroundTask,
            // so only an Action may ever be passed through this path.
            ThreadPool.QueueUserWorkItem(BackgroundTask, action);
        }

        /// <summary>
        /// Does the work on the background task.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We don't want exceptions killing the bg thread")]
        private static void BackgroundTask(object action)
        {
            // Every exception from the action is swallowed with nothing logged, so a failing job
            // just stops silently; any work that must report failure has to catch and record it
            // inside the action itself.
            try
            {
                ((Action)action).Invoke();
            }
            catch
            {
            }
        }
    }
}
