using System;
using System.Threading;


namespace Tasking {
	/// <summary>
	/// Base for work that DoTask runs on a worker thread. Subclasses set result, aborted and both
	/// times, and the properties only read them back.
	/// </summary>
	internal abstract class ThreadedTask {
		/// <summary>
		/// The time-consuming task
		/// </summary>
		protected internal Task task = null;
		/// <summary>
		/// The worker report response
		/// </summary>
		protected internal Report report = null;
		/// <summary>
		/// The success flag
		/// </summary>
		protected internal bool result = false;
		/// <summary>
		/// Task termination flag
		/// </summary>
		protected internal bool aborted = false;
		/// <summary>
		/// The starting time
		/// </summary>
		protected internal DateTime startTime;
		/// <summary>
		/// The finish time
		/// </summary>
		protected internal DateTime finishTime;

		/// <summary>
		/// The threaded execution caller - to be overridden
		/// </summary>
		internal abstract void DoTask();

		/// <summary>
		/// construct new task
		/// </summary>
		/// <param name="aTask">the time-consuming task</param>
		/// <param name="aReport">task report response or null</param>
		internal ThreadedTask(Task aTask, Report aReport) {
			this.task = aTask;
			this.report = aReport;
		}
		/// <summary>
		/// gets this threaded task
		/// </summary>
		internal Task Task { get { return this.task; } }
		/// <summary>
		/// gets the report delegate
		/// </summary>
		internal Report Report { get { return this.report; } }
		/// <summary>
		/// gets return value
		/// </summary>
		internal bool Result { get { return this.result; } }
		/// <summary>
		/// gets if the thread was terminated by a call to Abort()
		/// </summary>
		internal bool WasAborted { get { return this.aborted; } }
		/// <summary>
		/// gets the start time
		/// </summary>
		internal DateTime StartTime { get { return this.startTime; } }
		/// <summary>
		/// gets the finish time
		/// </summary>
		internal DateTime FinishTime { get { return this.finishTime; } }
	} // ThreadedTask


	/// <summary>
	/// a task with no exception handling
	/// </summary>
	internal class SimpleTask : ThreadedTask {
		/// <summary>
		/// executes the task - fastest - lightest
		/// </summary>
		internal override void DoTask() {
			// If Task is null, result stays false and both times are still stamped. If the task
			// throws, the exception leaves DoTask and finishTime is never set.
			this.startTime = DateTime.Now;
			if (this.Task != null) {
				this.result = this.Task();
			}
			this.finishTime = DateTime.Now;
		}
		
		/// <summary>
		/// constructs new simple task for task processor
		/// </summary>
		/// <param name="aTask">the task</param>
		/// <param name="aReport">the worker provide report response</param>
		internal SimpleTask(Task aTask, Report aReport) : base(aTask, aReport) { }
	} // SimpleTask

	/// <summary>
	/// task with exception and ThreadAbortException handling 
	/// </summary>
	internal class SafeThreadedTask : ThreadedTask {
		/// <summary>
		/// after abort call, and rollback finished, monitors if there
		/// exception was raised
		/// </summary>
		protected internal Exception exception = null;
		/// <summary>
		/// executes the task
		/// </summary>
		internal override void DoTask() {
			this.startTime = DateTime.Now;
			if (this.Task != null) {
					// If Task is null, result stays false and exception stays null.
					try {
						this.result = this.Task();
						
					} catch (ThreadAbortException) {
						// task interrupted and terminated,
						// not continued just ended without
						// calling return statement
						this.aborted = true;
						// Cancels the pending abort. Without this the runtime rethrows
						// ThreadAbortException at the end of the catch, and finishTime would not
						// be set.
						Thread.ResetAbort();
					} catch (Exception ex) {
						// any other exception
						this.exception = ex;
					}
			}
			this.finishTime = DateTime.Now;
		}
		/// <summary>
		/// gets exception, raised
		/// </summary>
		internal Exception Exception { get { return this.exception; } }
		/// <summary>
		/// constructs new task with exception handling and thread abort
		/// </summary>
		/// <param name="aTask">the task</param>
		/// <param name="aReport">the worker report response</param>
		internal SafeThreadedTask(Task aTask, Report aReport) : base (aTask, aReport) { }
	} // SafeThreadedTask

	/// <summary>
	/// safe task, that will wait for a specified thread to terminate and
	/// then begin execution
	/// </summary>
	internal class AfterTerminateTask : SafeThreadedTask {
		/// <summary>
		/// the thread to wait for
		/// </summary>
		protected internal Thread threadToWait = null;
		/// <summary>
		/// wait for a specified thread to terminate and then execute
		/// </summary>
		internal override void DoTask() {
			// A null threadToWait makes Join throw, and that exception is stored. The task still
			// runs afterwards. The stored exception is kept if the task succeeds, and replaced if
			// the task throws.
			try {
				// wait for thread to terminate - get notified
				this.threadToWait.Join();
			} catch (Exception ex) {
				// any other exception
				this.exception = ex;
			}
			// then execute this task
			base.DoTask();
		}

		/// <summary>
		/// constructs new task, that will wait until a particular thread is finished,
		/// and that will eventually perform the task
		/// </summary>
		/// <param name="aTask">the task to perform</param>
		/// <param name="aReport">the report task result</param>
		/// <param name="wait">the thread to wait for</param>
		internal AfterTerminateTask(Task aTask, Report aReport, Thread wait) : base(aTask, aReport) {
			threadToWait = wait;
		}
	} // AfterTerminateTask

} // Tasking
