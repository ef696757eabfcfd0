using System;


namespace Tasking {
	/// <summary>
	/// A delegate to time-consuming task result provider.
	/// </summary>
	public delegate bool Task();

	/// <summary>
	/// A delegate to task result object provider (for TaskProcessor reporting).
	/// </summary>
	public delegate Object Report();

	/// <summary>
	/// Encapsulates task progress and cancel status.
	/// </summary>
	public class TaskStatus {

		#region [ Status Variable ]

		// Flags
		private bool canBeCanceled = false, updated = false, cancelled = false;
		// Percents
		private int max = 0, current = 0;
		// Task captions
		private String task = null, operation = null;
		// Indicator
		private DateTime lastSetTime;
		#endregion

		#region [ Constructors ]
		/// <summary>
		/// Construct new status with max set.
		/// </summary>
		/// <param name="canCancel">Cancel status</param>
		/// <param name="max">Max percent value</param>
		/// <param name="aName">Task name (displayed, if progress bar window is shown)</param>
		public TaskStatus(bool canCancel, int max, String aName) {
			this.max = max;
			this.canBeCanceled = canCancel;
			this.task = aName;
			// A non-positive max marks the progress as indefinite by setting current to -1;
			// Percent then reports 0.
			if (this.max <= 0) {
				this.current = -1; // this is used to switch progress to indefinite
			}
			// The parameterless constructor leaves this at DateTime.MinValue.
			this.lastSetTime = DateTime.Now;
		}
		/// <summary>
		/// Construct new status.
		/// </summary>
		public TaskStatus() {
			// defaults are set
		}
		#endregion

		#region [ Task Character Properties ]
		/// <summary>
		/// gets/sets MaxValue for percents
		/// </summary>
		public int MaxValue {
			get { return this.max; }
			set {
				if (this.max != value) {
					this.max = value;
				}
			}
		}
		/// <summary>
		/// returns Cancel possibility flag
		/// </summary>
		public bool CanBeCanceled {
			get { return this.canBeCanceled; }
		}
		/// <summary>
		/// returns Current Task Name
		/// </summary>
		public String Task {
			get { return this.task; }
		}
		#endregion
		#region [ Progress Properties ]
		/// <summary>
		/// gets/sets Current Progress
		/// </summary>
		public int Current {
			get { return this.current; }
			set {
				// Only a real change refreshes LastSetTime and clears the updated flag, so writing
				// the same value again leaves both as they were.
				if (this.current != value) {
					this.lastSetTime = DateTime.Now;
					this.current = value;
					// A cleared flag means a change is pending; the reader sets IsUpdated back to
					// true once it has taken the change.
					this.updated = false;
				}
			}
		}
		/// <summary>
		/// Gets Percent value (0...100) or 0 if MaxValue is &lt;= 0 (Invalid)
		/// </summary>
		public double Percent {
			get { 
				if (this.MaxValue > 0) {
					// For example, Current 25 with MaxValue 200 gives 12.5.
					return ((double)(this.Current) / (double)(this.MaxValue)) * 100.0;
				}
				return 0;
			}
		}
		/// <summary>
		/// Gets the last progress set time
		/// </summary>
		public DateTime LastSetTime {
			get { return this.lastSetTime; }
		}
		#endregion
		#region [ Operation Properties ]
		/// <summary>
		/// gets/sets Operation caption
		/// </summary>
		public String Operation {
			get { return this.operation; }
			set {
				if (this.operation != value) {
					this.operation = value;
					this.updated = false;
				}
			}
		}
		#endregion
		#region [ Cancel Properties ] 
		/// <summary>
		/// gets/sets If the task is canceled (always false, if task can t be canceled)
		/// </summary>
		public bool IsCanceled {
			get { return this.cancelled; }
			set {
				// Cancelling is one-way. Writing false never clears the flag, and any write is
				// ignored when the task cannot be cancelled.
				if (this.CanBeCanceled) {
					if (value == true) {
						this.cancelled = value;
						this.updated = false;
					}
				}
			}
		}
		/// <summary>
		/// Raise cancel flag
		/// </summary>
		public void Cancel() {
			this.IsCanceled = true;
		}
		#endregion
		#region [ Other ]
		/// <summary>
		/// Gets update status
		/// </summary>
		public bool IsUpdated {
			get { return this.updated; }
			set { this.updated = value; }
		}
		#endregion


	} // TaskStatus
} // Tasking
