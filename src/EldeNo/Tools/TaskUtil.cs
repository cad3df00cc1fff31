using System;
using System.Threading.Tasks;

namespace EldeNo.Tools
{
    /// <summary>
    /// Runs work on the thread pool; a failure is reported as a crash report by
    /// ExceptionHandling.HandleTask. The returned task can still be awaited.
    /// </summary>
    public static class TaskUtil
    {
        public static Task Run(Action action)
        {
            return ExceptionHandling.HandleTask(Task.Run(action));
        }

        public static Task Run(Func<Task> function)
        {
            return ExceptionHandling.HandleTask(Task.Run(function));
        }
    }
}
