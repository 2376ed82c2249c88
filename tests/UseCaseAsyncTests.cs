/*
 * Checks that UseCaseAsync subclasses report success and failure through the completion and
 * abortion events, and that the failing work runs on a thread other than the caller's. Each Take
 * blocks until a handler adds a report, so the asserts wait for the worker.
 */
namespace ZENLEVIO.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using Xunit;
    using ZENLEVIO.Common.UseCases;

    public class UseCaseAsyncTests
    {
        private class UcProbe : UseCaseAsync<string>
        {
            protected override void ExecuteAsync(string args)
            {
                if (args == "fail")
                {
                    // Putting the running thread's id in the message lets the test tell which
                    // thread executed the work.
                    throw new InvalidOperationException("failed on " + Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        [Fact]
        public void ProcessAsyncReportsCompletionOrAbortionFromAWorkerThread()
        {
            BlockingCollection<string> reports = new BlockingCollection<string>();
            Action<string> completed = args => reports.Add("completed " + args);
            Action<Exception> aborted = e => reports.Add(e.Message);
            UcProbe.UseCaseCompletedEvent += completed;
            UcProbe.UseCaseAbortedEvent += aborted;
            try
            {
                new UcProbe().ProcessAsync("ok");
                Assert.Equal("completed ok", reports.Take());

                new UcProbe().ProcessAsync("fail");
                string abortion = reports.Take();
                Assert.StartsWith("failed on ", abortion);
                // A matching id here would mean the failure was raised on the test thread itself.
                Assert.NotEqual("failed on " + Thread.CurrentThread.ManagedThreadId, abortion);
            }
            finally
            {
                // The events are subscribed through the type, so handlers are removed to keep them
                // out of other tests.
                UcProbe.UseCaseCompletedEvent -= completed;
                UcProbe.UseCaseAbortedEvent -= aborted;
            }
        }
    }
}
