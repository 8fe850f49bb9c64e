using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using NorreTra.Common;
using NorreTra.TerminalCommands.Common;


namespace NorreTra.VideowallController
{
    /// <summary>
    /// Class which executes Schedules defined in Videowall Controller Configuration File, by executing
    /// command on Terminal server 
    /// Note : There can be only one scheduler executor in application lifetime
    ///        Only one instance of scheduler per process can be started
    /// </summary>
    public class SchedulerExecutor
    {
        //Reference to VideoShell which holds scheduler items and settings
        private readonly VideoShell videoShell;
        //Object used for locking command exectuion on terminal
        private static object thisLock = new object();
        //Flag if instance of Scheduler was started
        private bool isSchedulerStarted = false;
        //WaitHandle used for termination of Scheduler threads
        private static ManualResetEvent terminate = new ManualResetEvent(false);
        //List of threads processing schedules(Per Video Page)
        private List<Thread> scThreadsList;
        //Singleton instance of SchedulerExecutor
        private static SchedulerExecutor instance = null;

        /// <summary>
        /// Singleton Instance of SchedulerExecutor, for given VideoShell
        /// instance.
        /// </summary>
        public static SchedulerExecutor GetInstance(VideoShell videoShell)
        {
            // The first caller's shell is used for the process lifetime; later calls get the same
            // instance whatever shell they pass.
            if (instance == null)
            {
                instance = new SchedulerExecutor(videoShell);
            }
            return instance;
        }

        //Static Constructor
        static SchedulerExecutor()
        {
            // Collects every concrete BaseCommand type from both command assemblies once, before
            // any instance exists, so terminal commands can be resolved by type.
            Assembly asm = Assembly.Load("NorreTra.TerminalCommands.Common");
            List<Type> loTypes = new List<Type>(asm.GetTypes().Where(t => typeof(BaseCommand).IsAssignableFrom(t) && t != typeof(BaseCommand)));

            asm = Assembly.Load("NorreTra.TerminalCommands.Platform");
            loTypes.AddRange(asm.GetTypes().Where(t => typeof(BaseCommand).IsAssignableFrom(t) && t != typeof(BaseCommand)));

            NorreTraCommands.SetCommandTypeArray(loTypes);
        }

        private SchedulerExecutor()
        {
            
        }
        //Private Constructor for singleton pattern implementation
        private SchedulerExecutor(VideoShell videoShell)
        {
            if (videoShell == null)
            {
                throw new ArgumentNullException("Video shell cannot be null");
            }
            this.videoShell = videoShell;
            this.scThreadsList = new List<Thread>();
        }

        /// <summary>
        /// Starts scheduler execution <para/>
        /// Creates execution threads for each Schedule processing
        /// </summary>
        public NorreTraResult StartScheduler()
        {
            // Starting twice is reported rather than creating a second set of threads.
            if (isSchedulerStarted)
            {
                return NorreTraResult.SchedulerAlreadyStarted;
            }  

            // The terminate event is shared by all threads, so it is cleared before new threads
            // start or they would exit at once.
            terminate.Reset();
            scThreadsList.Clear();
            List<BaseScheduleItem> controllerScItems;
            videoShell.GetScheduleItems(out controllerScItems);
            // One thread is created for the controller schedules, one per layout and one per
            // window that has schedule items; lists that are null or empty get no thread.
            if (controllerScItems.Count > 0)
            {
                ThreadStart controllerThread = () => { ExecuteSchedule(controllerScItems); };
                Thread controllerThreadObj = new Thread(controllerThread);
                scThreadsList.Add(controllerThreadObj);
            }
            //Get List of layouts
            List<LayoutInfo> layouts;
            videoShell.Layouts(out layouts);            

            foreach (LayoutInfo layoutInfo in layouts)
            {
                ThreadStart vpthreadDelegate;
                Thread vpthreadObj;
                if (layoutInfo.LayoutScheduleItems!= null && layoutInfo.LayoutScheduleItems.Count > 0)
                {
                    vpthreadDelegate = () => { ExecuteSchedule(layoutInfo.LayoutScheduleItems); };
                    vpthreadObj = new Thread(vpthreadDelegate);
                    scThreadsList.Add(vpthreadObj);
                        
                }
                foreach (WindowInfo windowInfo in layoutInfo.Windows)
                {
                    if (windowInfo.WindowScheduleItems != null && windowInfo.WindowScheduleItems.Count > 0)
                    {
                        ThreadStart pnlThreadDelegate = () => { ExecuteSchedule(windowInfo.WindowScheduleItems); };
                        Thread pnlThreadObj = new Thread(pnlThreadDelegate);
                        scThreadsList.Add(pnlThreadObj);
                    }
                }
            }

            // Culture data is refreshed before threads start so date calculations use the current
            // system settings.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
               
            foreach (Thread scThreadObj in scThreadsList)
            {
                scThreadObj.Start();
            }

            isSchedulerStarted = true;
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Stops Scheduler execution<para/>
        /// Sets terminate signal and waits untill currently executed commands
        /// finish.     
        /// </summary>
        public NorreTraResult StopScheduler()
        {
            if (isSchedulerStarted == false)
            {
                return NorreTraResult.SchedulerNotStarted;
            }
            // Sets the shared terminate signal and waits for every thread, so a command running
            // under the lock finishes first.
            terminate.Set();
            foreach (Thread scThreadObj in scThreadsList)
            {
                scThreadObj.Join();
            }
            scThreadsList.Clear();
            isSchedulerStarted = false;
            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Executes commands from BaseScheduleItems
        /// </summary>
        /// <param name="scItemsList">List of schedules items</param>
        private static void ExecuteSchedule(List<BaseScheduleItem> scItemsList)
        {
            // Runs the items one after another in a loop, waiting for each item's next fire time,
            // until terminate is set.
            string response;
            bool retVal = false;
            bool firstIteration = true;

            while (!terminate.WaitOne(1))
            {
                for (int i = 0; i < scItemsList.Count; i++)
                {
                    DateTime timeNow = DateTime.Now;

                    BaseScheduleItem scItem = scItemsList[i];

                    //First calculate next execution date

                    DateTime nextFireTime = GetNextExecutionDateTime(scItem, timeNow);

                    //Wait for next execution time or for terminate signal
                    
                    if ((firstIteration == false) || (scItem is IntervalScheduleItem == false))
                    {
                        bool isWaitFinished = true;
                        while (isWaitFinished)
                        {
                            try
                            {
                                // A wait longer than Int32.MaxValue milliseconds is taken in steps
                                // of that length. A negative wait makes WaitOne throw; the code then
                                // waits in Int32.MaxValue millisecond steps until terminate is
                                // set. For a date item already in the past this means it waits
                                // until stop.
                                TimeSpan remaining = nextFireTime.Subtract(timeNow);
                                if (remaining.TotalMilliseconds > Int32.MaxValue)
                                {
                                    retVal = terminate.WaitOne(Int32.MaxValue);
                                    if (retVal)
                                        break;
                                    timeNow = timeNow.AddMilliseconds(Int32.MaxValue);
                                    continue;
                                }
                                retVal = terminate.WaitOne(remaining);
                                isWaitFinished = false;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                retVal = terminate.WaitOne(Int32.MaxValue);
                                if (retVal)
                                    break;
                            }
                        }

                    }
                    
                    if (retVal == true)
                    {
                        break;
                    }

                    firstIteration = false;

                    string commandString = scItem.Command;
                    //Build command string each iteration in case of some changes(ex. Layout Rename)
                    if (scItem.LayoutName != null)
                    {
                        string pVal = "\"" + scItem.LayoutName + "\"";
                        commandString = Regex.Replace(commandString, "<L>", pVal, RegexOptions.IgnoreCase);
                    }
                    if (scItem.WindowReference != null)
                    {
                        if (scItem.WindowReference.Type == WindowReferenceType.Caption)
                        {
                            string pVal = "\"" + scItem.WindowReference.Caption + "\"";
                            commandString = Regex.Replace(commandString, "<W>", pVal, RegexOptions.IgnoreCase);
                        }
                        else
                        {
                            commandString = Regex.Replace(commandString, "<W>", scItem.WindowReference.Index.ToString(), RegexOptions.IgnoreCase);
                        }
                    }
                    // The lock is static, so commands from all schedule threads reach the terminal
                    // one at a time.
                    lock (thisLock)
                    {
                        NorreTraCommands.PerformTelnetCommand(commandString, out response);
                    }
                }
            } // end while
        }

        /// <summary>
        /// Returns next date of execution of given schedule item.
        /// </summary>
        /// <param name="scItem">Executing Schedule Item</param>
        /// <param name="timeNow">Time Now variable</param>
        private static DateTime GetNextExecutionDateTime(BaseScheduleItem scItem, DateTime timeNow)
        {
            DateTime nextExecutionTime;

            if (scItem is IntervalScheduleItem)
            {
                //Calculate next fire time for Interval Schedule
                IntervalScheduleItem iScItem =
                    scItem as IntervalScheduleItem;
                // Example: an interval of 90 seconds at 10:00:00 gives 10:01:30.
                nextExecutionTime = timeNow.AddSeconds(iScItem.IntervalTimeInSeconds.Value);
            }
            else if (scItem is WeeklyScheduleItem)
            {
                //Calculate next fire time for Weekly Schedule
                WeeklyScheduleItem wScItem = (WeeklyScheduleItem)scItem;

                // Days to the target weekday, 0 to 6. Example: Friday target on a Wednesday gives
                // (5 - 3 + 7) % 7 = 2 days.
                int daysUntilITV = ((int)wScItem.DayOfWeek.Value - (int)timeNow.DayOfWeek + 7) % 7;
                DateTime nextPossibleFireDate = timeNow.Date.AddDays(daysUntilITV).Add(new TimeSpan(wScItem.Hour.Value,
                    wScItem.Minute.Value, 0));

                // When the time today has already passed, or equals now, it moves to the same
                // weekday a week later.
                if (nextPossibleFireDate.CompareTo(timeNow) > 0)//if last day of week is ok, we are on the same day
                {
                    nextExecutionTime = nextPossibleFireDate;
                }
                else//if last day of week is in the past, wait until next week 7 days from now
                {
                    nextExecutionTime = nextPossibleFireDate.AddDays(7);
                }
            }
            else if (scItem is MonthlyScheduleItem)
            {
                //Calculate next fire time for Monthly Schedule
                MonthlyScheduleItem mScItem = (MonthlyScheduleItem)scItem;
                
                // The day is clamped to the current month's length, so 31 in April gives
                // April 30.
                DateTime nextPossibleFireDate = new DateTime(timeNow.Year, timeNow.Month,
                    Math.Min(mScItem.DayOfMonth.Value, DateTime.DaysInMonth(timeNow.Year, timeNow.Month)),
                    mScItem.Hour.Value, mScItem.Minute.Value, 0);

                if (nextPossibleFireDate.CompareTo(timeNow) > 0)//if last day of month is ok, we are on the same day, wait until that date
                {
                    nextExecutionTime = nextPossibleFireDate;
                }
                else//if last day of month is in the past, wait until next month day
                {
                    // The day is clamped to the last day of the next month. Example: day 31 after
                    // January gives February 28 or 29.
                    DateTime nextMonth = new DateTime(timeNow.Year, timeNow.Month, 1).AddMonths(1);
                    nextExecutionTime = new DateTime(nextMonth.Year, nextMonth.Month,
                        Math.Min(mScItem.DayOfMonth.Value, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month)),
                        mScItem.Hour.Value, mScItem.Minute.Value, 0);
                }
            }
            else
            {
                //Calculate next fire time for Date Schedule
                DateScheduleItem dScItem = (DateScheduleItem)scItem;
                nextExecutionTime = dScItem.DateTime.Value;
            }

            return nextExecutionTime;
        }


    }


}
