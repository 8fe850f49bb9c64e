using System;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace Utilities.Device
{
    /// <summary>
    /// Implements watchdog notification mechanism
    /// </summary>
    public class WatchdogListener : IDisposable
    {
        private bool disposed = false;
        #region Private Members
        private EventWaitHandle exitWaitHandle = new ManualResetEvent(false);
        private CancellationTokenSource cancelNotifyTokenSource = new CancellationTokenSource();
        private WatchdogListenerHandler routineCheckHandler;
        #endregion

        /// <summary>
        /// WatchDog Notifier Constructor
        /// </summary>
        /// <param name="routineCheckHandler">The call back function to routine check</param>
        public WatchdogListener(WatchdogListenerHandler routineCheckHandler)
        {           
            this.routineCheckHandler = routineCheckHandler;
            // The notify thread starts here, before Run is called, and keeps running until Run
            // returns or Dispose is called.
            NotifySystemdWatchdog();
        }

        #region Public Methods
        /// <summary>
        /// Will start the listener which waits for on of the exit signal this is a blocking function
        /// so the caller should understand this and call it appropriately.
        /// </summary>
        public void Run()
        {
            if (disposed)
                throw new ObjectDisposedException("WatchdogListener");

            RegisterSignal();
            // Blocks until SIGTERM is received; only then is notification stopped.
            exitWaitHandle.WaitOne();
            // This will stop the notify system
            this.cancelNotifyTokenSource.Cancel();
        }
        #endregion

        #region Inherited
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling wakes the notify thread from its wait so it can exit.
                this.cancelNotifyTokenSource.Cancel();
                if (exitWaitHandle != null)
                {
                    exitWaitHandle.Dispose();
                    exitWaitHandle = null;
                }
            }
            disposed = true;
        }
        #endregion

        #region Private Interface
        private void RegisterSignal()
        {
            Thread signalWaiter = new Thread(() =>
            {
                // Waits without a timeout, so this thread lives until SIGTERM arrives.
                UnixSignal.WaitAny(new[] {
                    new UnixSignal(Signum.SIGTERM),
                }, -1);

                // After Dispose the handle is null, and the signal only ends this thread.
                if (exitWaitHandle != null)
                {
                    exitWaitHandle.Set();  // Wake up the main thread
                }
            })
            {
                Name = "WDogLst/Waiter"
            };
            signalWaiter.Start();
        }

        /// <summary>
        /// This method is to send a "I'm alive" message to the systemd process
        /// </summary>
        private void NotifySystemdWatchdog()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("WatchdogListener");
            }
    
            Thread notifyThread = new Thread(() =>
            { 
                int notifyUsecondsConfigured = 0;
                bool autoConfig = true;
                // systemd sets WATCHDOG_USEC when the unit has a watchdog. If it is absent or not
                // an integer, the loop still runs the routine check but never notifies.
                bool watchdogEnabled = int.TryParse(Environment.GetEnvironmentVariable("WATCHDOG_USEC"), out notifyUsecondsConfigured);
                if (!watchdogEnabled)
                {
                    // The default two seconds from software watchdog, no notification is sent to systemd
                    notifyUsecondsConfigured = 2000000;
                    autoConfig = false;
                }
                // Converts microseconds to milliseconds and halves the result: 2000000 µs becomes
                // 1000 ms, so a notify goes out twice per watchdog period.
                notifyUsecondsConfigured = notifyUsecondsConfigured / 2000; // Sleep is dependent of milliseconds  the halve is to give time to send the notify

                while(!this.cancelNotifyTokenSource.IsCancellationRequested)
                {
                    // The non-short-circuit '&' runs the routine check every cycle, even when
                    // notifications are off. A null handler counts as a failed check.
                    if ((this.routineCheckHandler?.Invoke() ?? false) & autoConfig)
                    {
                        NativeMethods.sd_notify(0, "WATCHDOG=1");
                    }
                    this.cancelNotifyTokenSource.Token.WaitHandle.WaitOne(notifyUsecondsConfigured);
                }
                
            })
            {
                Name = "WDogLst/Notify",
            };
            notifyThread.Start();
        }
        #endregion
    }
}
