using System;
using System.Timers;
using log4net;
using Utilities.Device;

namespace Utilities.Device
{
	/// <summary>
	/// Watchdog process init.
	/// </summary>
	public class WatchdogProcessInit : IDisposable
	{
		#region Variable and constants

		private bool disposedValue = false;		// To detect redundant calls
		private System.Timers.Timer stepTimer = new System.Timers.Timer ();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref = "Utilities.Device.WatchdogProcessInit"/> class.
		/// </summary>
		public WatchdogProcessInit ()
		{
			// A step timer firing before Complete marks the process dead; IsAlive never returns to
			// true afterwards.
			stepTimer.Elapsed += delegate(object sender, ElapsedEventArgs e) {
				IsAlive = false;
			};
			InitCompleted = false;
			IsAlive = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether this instance init completed.
		/// </summary>
		/// <value><c>true</c> if init completed; otherwise, <c>false</c>.</value>
		public bool InitCompleted { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is alive.
		/// </summary>
		/// <value><c>true</c> if this instance is alive; otherwise, <c>false</c>.</value>
		public bool IsAlive { get; private set; }

		#endregion

		#region Functions

		/// <summary>
		/// Starts the step.
		/// </summary>
		/// <param name="timeout">Timeout.</param>
		public void StartStep (TimeSpan timeout)
		{
			// Stopping first restarts the countdown from zero, so each step gets its full timeout
			// rather than the remainder.
			if (stepTimer.Enabled) {
				stepTimer.Stop ();
			}
			// Interval must be positive; a zero or negative timeout throws here.
			stepTimer.Interval = timeout.TotalMilliseconds;
			stepTimer.Start ();
		}

		/// <summary>
		/// Complete this instance.
		/// </summary>
		public void Complete ()
		{
			// Stop before disposing so a late Elapsed cannot clear IsAlive after completion.
			stepTimer.Stop ();
			InitCompleted = true;
			// Complete disposes the timer, so StartStep or a second Complete afterwards hits a
			// null timer.
			Dispose ();
		}

		public void Dispose ()
		{
			Dispose (true);
		}

		protected virtual void Dispose (bool disposing)
		{
			if (!this.disposedValue) {
				if (disposing) {
					// Free managed resources when explicitly called
					stepTimer.Dispose ();
					// Clearing the reference makes any later use fail at once rather than act on a
					// disposed timer.
					stepTimer = null;
				}
			}
			this.disposedValue = true;
		}

		#endregion
	}
}
