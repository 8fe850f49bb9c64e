/*
 * Keeps a device-wide lock by running shell lines on the device through the supplied RunCommands
 * delegate, with the owner's address stored in a lock file. Lock and IsAvailbleToMe learn the
 * current owner through LockAddress. LockAddress also checks the lock file's age against the
 * device clock and calls Unlock once the lock has expired, so even reading IsLocked can release a
 * lock. Lock, Unlock and the first read in LockAddress rerun their command batch until output
 * comes back, and Lock and Unlock also need a zero return code. Each of them blocks while the
 * device gives no answer.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Matrox
{
    public class DeviceLock : IDeviceLock
    {
        #region Constructor
        /// <summary>
        /// The delegate runs every command batch; lockFile is read, written and removed by path,
        /// and lockExpirationMinutes is multiplied by 60 in LockAddress to compare against file age
        /// in seconds.
        /// </summary>
        public DeviceLock(RunCommands commandDelegate, string lockFile = "/rw/lock", int lockExpirationMinutes = 60)
        {
            this.commandDelegate = commandDelegate;
            this.lockFile = lockFile;
            this.lockExpirationMinutes = lockExpirationMinutes;
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Writes the address into the lock file, then appends it with the host's local time to a
        /// lock log. allowLockTakeOver skips the availability check, so a lock held by another
        /// address is overwritten. Returns false only when the check fails, because the write
        /// itself is retried until it succeeds.
        /// </summary>
        public bool Lock(string address, bool allowLockTakeOver = false)
        {
            Log.Debug("Entering DeviceLock.Lock with address=" + address);
            bool lockSuccessful = false;

            if (allowLockTakeOver || IsAvailbleToMe(address))
            {
                List<string> commands = new List<string>();
                // A single > truncates the lock file so it holds only this address; quoting keeps
                // an address containing ' inside one shell word.
                commands.Add(@"echo '" + EscapeSingleQuotes(address) + "' > " + lockFile);
                commands.Add(@"echo '" + EscapeSingleQuotes(address) + " " + DateTime.Now.ToString() + @"' >> /rw/firmware/locks.log");
                commands.Add(@"echo $?");

                List<string> returnValue;
                int returnValueCount = 0;
                int returnCode = -1;
                // The whole batch reruns, including the log append, until the delegate returns 0
                // with at least one line, so every retry adds another log line.
                while (returnValueCount == 0 || returnCode != 0)
                {
                    returnCode = commandDelegate(commands, out returnValue);
                    returnValueCount = returnValue.Count;
                }

                lockSuccessful = true;
            }
            Log.Debug("Exiting DeviceLock.Lock with lockSuccessful=" + lockSuccessful);
            return lockSuccessful;
        }

        /// <summary>
        /// Stops the process whose id is stored in /tmp/FTP_pid, deletes the lock file and syncs,
        /// retrying like Lock; LockAddress also calls this when a lock has expired.
        /// </summary>
        public void Unlock()
        {
            Log.Debug("Entering DeviceLock.Unlock");
            List<string> unlockCommands = new List<string>();
            unlockCommands.Add(@"kill $(cat /tmp/FTP_pid)");
            unlockCommands.Add(@"rm " + lockFile);
            unlockCommands.Add(@"sync");
            unlockCommands.Add(@"echo $?");

            List<string> returnValue;
            int returnValueCount = 0;
            int returnCode = -1;
            while (returnValueCount == 0 || returnCode != 0)
            {
                returnCode = commandDelegate(unlockCommands, out returnValue);
                returnValueCount = returnValue.Count;
            }

            Log.Debug("Exiting DeviceLock.Unlock");
        }

        /// <summary>
        /// True when there is no owner or the owner text equals address exactly, compared
        /// case-sensitively. The LockAddress read may itself clear an expired lock first. Passing
        /// "local" skips the file cleanup, and the output of the rm batch is not checked.
        /// </summary>
        public bool IsAvailbleToMe(string address)
        {
            string lockAddress = LockAddress;
            if (lockAddress == String.Empty && address != "local")
            {
                // If we are the server then clean up any join and connect ports that we may have left open
                List<string> commands = new List<string>();
                commands.Add(@"rm /rw/firmware/cl");
                commands.Add(@"rm /rw/firmware/ct");
                List<string> values;
                commandDelegate(commands, out values);
            }
            return lockAddress == String.Empty || lockAddress == address;
        }

        /// <summary>
        /// Each ' becomes '\'' which closes the quoted word, adds an escaped quote and reopens it,
        /// so a'b placed inside quotes becomes 'a'\''b'. Null stays null.
        /// </summary>
        private static string EscapeSingleQuotes(string value)
        {
            return value == null ? null : value.Replace("'", "'\\''");
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// Runs the full LockAddress read, so this check can also release an expired lock.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return LockAddress != String.Empty;
            }
        }

        public string LockAddress
        {
            get
            {
                Log.Debug("Entering DeviceLock.LockAddress");
                string lockAddress = String.Empty;

                List<string> commands = new List<string>();
                List<string> returnValue;
                int returnValueCount = 0;

                commands.Add(@"cat " + lockFile);
                commands.Add(@"echo $?");

                while (returnValueCount == 0) // Wait until we get results
                {
                    int returnCode = commandDelegate(commands, out returnValue);
                    returnValueCount = returnValue.Count;
                    if (returnCode == 0 && returnValueCount > 0)
                    {
                        if (returnValue[0].StartsWith("local"))
                        {
                            lockAddress = returnValue[0];
                        }
                        // Check if IP format
                        else if (returnValue[0].Split(new char[] { '.' }).Length == 4)
                        {
                            lockAddress = returnValue[0];
                        }
                    }
                }

                if (lockAddress != String.Empty)
                {
                    // Run a second command to get times to be safe - do not confuse Integers with Strings...
                    returnValueCount = 0;
                    commands.Clear();
                    // Both times come from the device clock in epoch seconds, the file's
                    // modification time first and the current time second, so the host clock plays
                    // no part.
                    commands.Add(@"date +%s -r " + lockFile); // %s - Seconds since 00:00:00 UTC 1 January 1970
                    commands.Add(@"date +%s");
                    while (returnValueCount == 0) // Wait until we get results
                    {
                        int returnCode = commandDelegate(commands, out returnValue);
                        returnValueCount = returnValue.Count;
                        // Only a reply of exactly two lines is evaluated; any other count ends the
                        // loop with the address kept. Example: file time 1000 and current time
                        // 5000 give 4000 seconds, which is above the default limit, so the lock is
                        // released. Unparsable numbers also release it.
                        if (returnCode == 0 && returnValueCount == 2)
                        {
                            bool clearLockAddress = false;
                            try
                            {
                                Int64 lockFileSeconds = Convert.ToInt64(returnValue[0]);
                                Int64 currentTime = Convert.ToInt64(returnValue[1]);
                                Int64 difference = (currentTime - lockFileSeconds); // seconds
                                // The lock is cleared if the device clock is behind the file time
                                // or the age exceeds lockExpirationMinutes * 60 seconds. With the
                                // default of 60 that is 3600 seconds.
                                if (currentTime < lockFileSeconds || difference > lockExpirationMinutes * 60L)
                                {
                                    clearLockAddress = true;
                                }
                            }
                            catch
                            {
                                clearLockAddress = true;
                            }

                            if (clearLockAddress)
                            {
                                // Removing the file here means the next Lock finds no owner.
                                Unlock();
                                lockAddress = string.Empty;
                            }
                        }
                    }
                } // end if there is a lock file
                Log.Debug("Exiting DeviceLock.LockAddress with address=" + lockAddress);
                return lockAddress;
            } // end of get
        } // end of LockAddress property
        #endregion Properties

        #region Members
        /// <summary>
        /// Runs each list of shell lines and returns a code plus output lines; every device access
        /// in this class goes through it.
        /// </summary>
        private RunCommands commandDelegate;
        private string lockFile;
        private int lockExpirationMinutes;
        /// <summary>
        /// Logger named after the declaring type, shared by all instances.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Members
    }
}
