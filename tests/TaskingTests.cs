/*
 * Runs work through TaskProcessor and checks the order of steps, the worker thread's name and the
 * report text after success, failure and abort. It also checks TaskStatus rules and the
 * TimeToString format. SafeExecute returns before the work ends, so each test polls IsFinished
 * through WaitFinished before reading the report.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Tasking;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs tasks through TaskProcessor as a caller does.
    /// </summary>
    public class TaskingTests
    {
        static void WaitFinished(TaskProcessor processor)
        {
            // Polls for up to ten seconds, so a task that hangs fails the test instead of blocking
            // the run.
            Assert.True(SpinWait.SpinUntil(() => processor.IsFinished, 10000));
        }

        [Fact]
        public void TaskRunsBetweenBeforeAndAfterOnANamedThreadAndIsReported()
        {
            List<string> steps = new List<string>();
            string workerName = null;
            TaskProcessor processor = new TaskProcessor();
            // The arguments are the task, the report text source, the thread name, then before and
            // after; each callback locks steps because they run off the test thread.
            processor.SafeExecute(
                () => { lock (steps) { steps.Add("task"); } workerName = Thread.CurrentThread.Name; return true; },
                () => "report text",
                "Worker",
                () => { lock (steps) { steps.Add("before"); } return true; },
                () => { lock (steps) { steps.Add("after"); } return true; });
            WaitFinished(processor);

            Assert.Equal(new string[] { "before", "task", "after" }, steps);
            // The third argument becomes the worker thread's name.
            Assert.Equal("Worker", workerName);
            string report = processor.GetReport(false);
            Assert.Contains("Worker", report);
            Assert.Contains("Result: true", report);
            Assert.Contains("report text", report);
        }

        [Fact]
        public void ExceptionsOfTheTaskAndOfBeforeAreReported()
        {
            TaskProcessor failing = new TaskProcessor();
            // The report source, before and after may all be null; a task that throws gives
            // Result: false, with its message in the report.
            failing.SafeExecute(() => { throw new InvalidOperationException("task failed"); }, null, "Failing", null, null);
            WaitFinished(failing);
            string report = failing.GetReport(false);
            Assert.Contains("Result: false", report);
            Assert.Contains("Exception raised", report);
            Assert.Contains("task failed", report);

            TaskProcessor beforeFailing = new TaskProcessor();
            // An exception thrown by before is caught and reported in the same way.
            beforeFailing.SafeExecute(() => true, null, "Before failing", () => { throw new InvalidOperationException("before failed"); }, null);
            WaitFinished(beforeFailing);
            report = beforeFailing.GetReport(false);
            Assert.Contains("Exception raised", report);
            Assert.Contains("before failed", report);
        }

        [Fact]
        public void AbortedTaskIsReportedAsAbortedAndCanceled()
        {
            ManualResetEvent started = new ManualResetEvent(false);
            TaskProcessor processor = new TaskProcessor();
            processor.SafeExecute(() => { started.Set(); Thread.Sleep(30000); return true; }, null, "Long", null, null);
            // Waiting for started makes the abort land during the sleep, not before the task has
            // begun.
            Assert.True(started.WaitOne(10000));

            processor.AbortTask();
            WaitFinished(processor);

            // GetReport's flag adds the cancel line: without it the report says only aborted, with
            // it also canceled.
            Assert.Contains("Task was aborted", processor.GetReport(false));
            Assert.DoesNotContain("Task was canceled", processor.GetReport(false));
            Assert.Contains("Task was canceled", processor.GetReport(true));
        }

        [Fact]
        public void TaskStatusRules()
        {
            TaskStatus fixedTask = new TaskStatus(false, 10, "fixed");
            fixedTask.Cancel();
            // A status created as not cancelable ignores Cancel.
            Assert.False(fixedTask.IsCanceled);

            TaskStatus status = new TaskStatus(true, 8, "cancelable");
            status.Current = 2;
            // Percent is Current over the total: 2 of 8 gives 25.
            Assert.Equal(25.0, status.Percent);
            status.IsUpdated = true;
            status.Current = 3;
            // Setting Current or Operation clears IsUpdated, so a caller that sets IsUpdated after
            // reading sees it cleared at the next change.
            Assert.False(status.IsUpdated);
            status.IsUpdated = true;
            status.Operation = "next";
            Assert.False(status.IsUpdated);
            status.Cancel();
            Assert.True(status.IsCanceled);

            TaskStatus unknown = new TaskStatus(true, 0, "unknown");
            // A total of 0 leaves Current at -1 and Percent at 0.
            Assert.Equal(-1, unknown.Current);
            Assert.Equal(0, unknown.Percent);
        }

        [Fact]
        public void TimeToStringShowsTheUnitsFromTheLargestPresent()
        {
            // Days fold into hours, so one day and one hour give 25; once the largest unit is
            // present, every smaller unit is written even at 0, each followed by a space.
            Assert.Equal("25 hours 0 minutes 5 seconds ", TaskProcessor.TimeToString(new TimeSpan(1, 1, 0, 5)));
            Assert.Equal("2 minutes 3 seconds ", TaskProcessor.TimeToString(new TimeSpan(0, 2, 3)));
            Assert.Equal("3 seconds ", TaskProcessor.TimeToString(new TimeSpan(0, 0, 3)));
        }
    }
}
