namespace Tasking {
	/// <summary>
	/// A TaskStatus provider.
	/// </summary>
	public interface ITaskStatusProvider {
		/// <summary>
		/// Task status and cancel interface.
		/// </summary>
		TaskStatus Status { get; }
	}
} // Tasking
