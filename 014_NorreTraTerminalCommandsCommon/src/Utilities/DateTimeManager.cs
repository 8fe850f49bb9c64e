using System;
using System.Diagnostics;
using System.Globalization;
using NorreTra.Common.Logging;

namespace NorreTra.TerminalCommands.Common.Utilities
{
    /// <summary>
    /// The device's date, time and time zone, read and set through the OS's timedatectl (found on
    /// PATH). Where timedatectl does not answer (not Linux, no systemd), IsTimeDateCtlAvailable is
    /// false and the commands report NotSupported.
    /// </summary>
    public class DateTimeManager
    {
        private const string TimeDateCtl = "timedatectl";
        private const int TimeoutMs = 10000;

        private static readonly object InstanceLock = new object();
        private static DateTimeManager instance;

        private DateTimeManager()
        {
        }

        public static DateTimeManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (instance == null)
                    {
                        instance = new DateTimeManager();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// True when "timedatectl status" runs and succeeds.
        /// </summary>
        public bool IsTimeDateCtlAvailable
        {
            get
            {
                string output;
                return Run("status", out output);
            }
        }

        /// <summary>
        /// The tz database name of the current zone, e.g. "Europe/Paris"; "n/a" when unknown.
        /// </summary>
        public string TimeZoneName
        {
            get
            {
                string value = StatusValue("Time zone");
                if (string.IsNullOrEmpty(value))
                {
                    return "n/a";
                }

                // "Europe/Paris (CET, +0100)" gives "Europe/Paris".
                int space = value.IndexOf(' ');
                return space < 0 ? value : value.Substring(0, space);
            }
        }

        /// <summary>
        /// True when the clock is kept by an NTP service ("NTP enabled: yes" in older timedatectl,
        /// "NTP service: active" in newer ones).
        /// </summary>
        public bool IsNTPEnabled
        {
            get
            {
                string value = StatusValue("NTP enabled") ?? StatusValue("NTP service") ?? StatusValue("Network time on");
                return value != null
                    && (value.Equals("yes", StringComparison.InvariantCultureIgnoreCase)
                        || value.Equals("active", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool SetDateTime(DateTime dateTime)
        {
            string output;
            return Run("set-time \"" + dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\"", out output);
        }

        public bool SetTimeZone(string timeZone)
        {
            string output;
            if (string.IsNullOrEmpty(timeZone) || timeZone.IndexOfAny(new[] { ' ', '"', '\'' }) >= 0)
            {
                return false;
            }

            return Run("set-timezone " + timeZone, out output);
        }

        /// <summary>
        /// The text after "key:" in the "timedatectl status" output, or null.
        /// </summary>
        private string StatusValue(string key)
        {
            string output;
            if (!Run("status", out output))
            {
                return null;
            }

            foreach (string line in output.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    return line.Substring(colon + 1).Trim();
                }
            }

            return null;
        }

        private bool Run(string arguments, out string output)
        {
            output = string.Empty;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(TimeDateCtl, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(startInfo))
                {
                    string stdout = process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();
                    if (!process.WaitForExit(TimeoutMs))
                    {
                        process.Kill();
                        return false;
                    }

                    output = stdout;
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                this.Log().Debug(() => string.Format("{0} {1} failed: {2}", TimeDateCtl, arguments, ex.Message));
                return false;
            }
        }
    }
}
