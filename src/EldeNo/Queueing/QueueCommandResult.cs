/*
 * Carries how a queued command ended (success, error or cancelled) and an optional message;
 * QueueManager cancels the rest of its queue when it sees Error.
 */
namespace EldeNo.Queueing
{
    public class QueueCommandResult
    {
        public enum ExitWithEnum
        {
            Success,
            Error,
            Cancelled
        }

        public ExitWithEnum ExitedWith;
        public string Message;


        public QueueCommandResult(ExitWithEnum exitWith, string message = null)
        {
            ExitedWith = exitWith;
            Message = message;
        }

        /// <summary>
        /// Lets an action mark the result object it was handed as failed in place;
        /// ExecuteQueueCommandAsync checks ExitedWith after the action returns.
        /// </summary>
        public void SetError(string message)
        {
            Message = message;
            ExitedWith = ExitWithEnum.Error;
        }
    }
}
