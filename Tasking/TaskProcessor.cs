using System;
using System.Threading;
using System.Globalization;

namespace Tasking {
	/// <summary>
	/// simple/thread task execution manager
	/// </summary>
	public class TaskProcessor {
		/// <summary>
		/// A processor is meant for one SafeExecute call; a second call replaces these fields.
		/// </summary>
		private Thread thread;	// main task thread
		private Thread afterThread; // continued thread
		private ThreadedTask threadTask, afterTask;	// thread task controller
		private Exception exception = null;	// exception that could be raised by before

		/// <summary>
		/// Executes a task in another thread, and handles exceptions within, interpreted as false result.
		/// Then, when the aTask was finished, runs the after task.
		/// </summary>
		/// <param name="aTask">the task to execute</param>
		/// <param name="aReport">the task report delegate or null</param>
		/// <param name="taskName">the name/caption of the thread task</param>
		/// <param name="before">task to run before executing aTask (should be planned post))</param>
		/// <param name="after">task to run after aTask has finished</param>
		public void SafeExecute(Task aTask, Report aReport = null, String taskName = null, Task before = null, Task after = null) {
			// The before task runs synchronously on the caller's thread. Its exception is kept for
			// the report and does not stop aTask.
			if (before != null) {
				try {
					before();
				} catch (Exception ex) {
					this.exception = ex;
				}
			}
			this.threadTask = new SafeThreadedTask(aTask, aReport);
			this.thread = new Thread(this.threadTask.DoTask);
			this.thread.Name = taskName;
			this.thread.Start();
			if (after != null) {
				// The after task starts at once on its own thread and is handed the worker thread;
				// IsFinished also waits for it.
				this.afterTask = new AfterTerminateTask(after, null, this.thread);
				this.afterThread = new Thread(this.afterTask.DoTask);
				this.afterThread.Start();
			}
		}

		/// <summary>
		/// the worker thread (thread of execution)
		/// </summary>
		public Thread Thread { get { return this.thread; } }
		/// <summary>
		/// checks if the thread is terminated
		/// </summary>
		public bool IsFinished { 
				// Finished means both threads have ended; threads never created count as ended, so
				// a processor that was never started counts as finished.
				get { return ((this.thread == null) || (!this.thread.IsAlive)) &&
							 ((this.afterThread == null) || (!this.afterThread.IsAlive)); } }


		/// <summary>
		/// request thread termination (by calling its Abort method)
		/// </summary>
		public void AbortTask() {
			// Before SafeExecute there is no thread to abort.
			if (this.thread == null) {
				return;
			}
			// test if its still running
			if (this.thread.IsAlive) {
				this.thread.Abort();
			}
		}


		/// <summary>
		/// Gets execution report the worker task delegate returns
		/// </summary>
		/// <param name="wasCanceled">the canceled status</param>
		/// <returns></returns>
		public String GetReport(bool wasCanceled) {
			// This stays empty if SafeExecute was never called.
			String result = "";

			if (this.threadTask != null) {
				if (wasCanceled) {
					result += Environment.NewLine + Tasking.Resources.TaskWasCanceled;
				}
				if (this.threadTask.WasAborted) {
					result += Environment.NewLine + Tasking.Resources.TaskWasAborted;
				}
				if (this.threadTask.Report != null) {
					Object reportValue = this.threadTask.Report();
					if (reportValue != null) {
						String report = reportValue.ToString();
						if ((report != null) && (report.Length > 0)) {
							result += Environment.NewLine + report;
						}
					}
				}
				if (this.exception != null) {
					result += Environment.NewLine + Tasking.Resources.ExceptionRaised + Environment.NewLine + this.exception.ToString();
				}
				if (this.threadTask is SafeThreadedTask) { // test if it is possible and get exception
					Exception e1 = (this.threadTask as SafeThreadedTask).Exception;
					if (e1 != null) {
						result += Environment.NewLine + Tasking.Resources.ExceptionRaised + Environment.NewLine + e1.ToString();
					}
				}
				if (this.afterTask is SafeThreadedTask) { // test if it is possible and get exception
					Exception e2 = (this.afterTask as SafeThreadedTask).Exception;
					if (e2 != null) {
						result += Environment.NewLine + Tasking.Resources.ExceptionRaised + Environment.NewLine + e2.ToString();
					}
				}
				String resultText;
				if (this.threadTask.Result == true) {
					resultText = Tasking.Resources.ResultTrue;
				} else {
					resultText = Tasking.Resources.ResultFalse;
				}
				TimeSpan duration = this.threadTask.FinishTime - this.threadTask.StartTime;
				// The header (name, times, duration, result) is put in front of the notes gathered
				// above. A null thread name is left blank.
				result = Resources.Task + " " + this.thread.Name + Environment.NewLine +
									   Resources.StartTime + " " + this.threadTask.StartTime.ToString() + Environment.NewLine +
									   Resources.EndTime + " " + this.threadTask.FinishTime.ToString() + Environment.NewLine + 
										Resources.Duration + " " + TimeToString(duration) + Environment.NewLine +
										resultText + result; 
			}
			return result;
		}

		/// <summary>
		/// converts timespan object to string representing its value
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public static String TimeToString(TimeSpan time) {
			// Days are folded into hours. Minutes appear whenever hours do, zero seconds are
			// omitted, and milliseconds are ignored. For example, 1 day 2 h 0 min 5 s gives "26 h
			// 0 min 5 s ", with a trailing space. Under one second, or a negative span, gives an
			// empty string.
			String value = "";
			if ((time.Hours > 0) || (time.Days > 0)) {
				int valueInt = time.Days * 24 + time.Hours;
				value = value + valueInt.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + Resources.Hours + " ";
			}
			if ((time.Minutes > 0) || (value.Length > 0)) {
				value = value + time.Minutes.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + Resources.Minutes + " ";
			}
			if (time.Seconds > 0) {
				value = value + time.Seconds.ToString(System.Globalization.CultureInfo.CurrentCulture) + " " + Resources.Seconds + " ";
			}
			return value;
		}
	} // TaskProcessor
} // Tasking
