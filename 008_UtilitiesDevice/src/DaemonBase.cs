using System.Timers;

namespace Utilities.Device
{
  /// <summary>
  /// Base for a Daemon that monitor an action in an OnEvent.
  /// </summary>
  public class DaemonBase
  {
    #region Properties

    public string Name { get; protected set; }
    protected Timer VerifyDaemonStateTimer { get; private set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the daemon.</param>
    /// <param name="interval">Interval to verify its state in ms.</param>
    public DaemonBase(string name, int interval)
    {
      Name = name;

      // The timer is enabled here yet has no Elapsed handler attached in this class; a derived
      // class must subscribe ElapsedTimerCallback itself for it to do anything.
      VerifyDaemonStateTimer = new Timer();
      // Interval is in milliseconds and must be greater than zero, or the Timer setter throws.
      VerifyDaemonStateTimer.Interval = interval;
      VerifyDaemonStateTimer.Enabled = true;
      // AutoReset keeps the timer firing every interval until it is stopped, not just once.
      VerifyDaemonStateTimer.AutoReset = true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Start the daemon.
    /// </summary>
    /// <returns>True if passed.</returns>
    public virtual bool StartDaemon()
    {
      // The base does nothing and reports success; derived daemons override these methods to
      // start, stop or check their work.
      return true;
    }

    /// <summary>
    /// Stop the daemon.
    /// </summary>
    /// <returns>True if passed.</returns>
    public virtual bool StopDaemon()
    {
      return true;
    }

    /// <summary>
    /// Verify the state in the timer handler, in case the action was interupted somehow.
    /// </summary>
    /// <returns>True if passed.</returns>
    public virtual bool VerifyDaemonState()
    {
      return true;
    }

    /// <summary>
    /// Called every needed ms to verify the state of the action watched
    /// </summary>
    /// <param name="sender">The sender of the timer elapsed event.</param>
    /// <param name="args">The elapsed timer event arguments.</param>
    protected virtual void ElapsedTimerCallback(object sender, ElapsedEventArgs args)
    {
    }

    #endregion

  }
}
