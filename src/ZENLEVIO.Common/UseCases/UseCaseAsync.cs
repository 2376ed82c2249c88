namespace ZENLEVIO.Common.UseCases
{
    using System;
    using System.Threading;

    /// <summary>
    /// A use case that runs on a worker thread and reports its end through static events, raised
    /// on that worker thread.
    /// </summary>
    public abstract class UseCaseAsync<TArgs> : UseCase
    {
        public static event Action<TArgs> UseCaseCompletedEvent;
        public static event Action<Exception> UseCaseAbortedEvent;

        public void ProcessAsync(TArgs args)
        {
            ThreadPool.QueueUserWorkItem(state => Run(args));
        }

        private void Run(TArgs args)
        {
            try
            {
                ExecuteAsync(args);
            }
            catch (Exception e)
            {
                Action<Exception> aborted = UseCaseAbortedEvent;
                if (aborted != null)
                {
                    aborted(e);
                }
                return;
            }

            Action<TArgs> completed = UseCaseCompletedEvent;
            if (completed != null)
            {
                completed(args);
            }
        }

        protected abstract void ExecuteAsync(TArgs args);
    }
}
