using System;

namespace Pririren.Misc
{
	/// <summary>
	/// Counts the steps of a task and reports its progress as a percentage.
	/// </summary>
	public class ProgressMonitor
	{
		/// <summary>
		/// Raised when the progress has changed.
		/// </summary>
		public event EventHandler<ProgressUpdateEventArgs> ProgressUpdate;

		public string Name { get; }

		/// <summary>
		/// Gets the progress from 0 to 100, the current fractured step counted by its own progress.
		/// </summary>
		public double Progress => (100.0 * _completedSteps + (_step?.Progress ?? 0)) / _totalSteps;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public ProgressMonitor(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Call before any update: with zero steps Progress is 0 / 0, which is NaN. Example: 3
		/// steps, 1 done, fractured step at 50 gives (100 + 50) / 3 = 50.
		/// </summary>
		public void SetTotalSteps(int totalSteps)
		{
			_totalSteps = totalSteps;
			_completedSteps = 0;
		}

		public void Increment()
		{
			// Dropping the fractured step keeps its progress from being counted again on top of
			// the completed step.
			_step = null;
			_completedSteps++;
			onProgressUpdate();
		}

		/// <summary>
		/// Gets a monitor that stands for the next step: its progress moves this one too.
		/// </summary>
		public ProgressMonitor FractureStep(string name)
		{
			// Replaces any earlier fractured step; the child's updates also raise this monitor's
			// event through _parent.
			_step = new ProgressMonitor(name) { _parent = this };
			return _step;
		}

		private void onProgressUpdate()
		{
			ProgressUpdate?.Invoke(this, new ProgressUpdateEventArgs(Progress));
			_parent?.onProgressUpdate();
		}

		#region - Fields -

		private int _totalSteps;
		private int _completedSteps;
		private ProgressMonitor _step;
		private ProgressMonitor _parent;

		#endregion
	}

	public class ProgressUpdateEventArgs : EventArgs
	{
		public double Progress { get; }

		public ProgressUpdateEventArgs(double progress)
		{
			Progress = progress;
		}
	}
}
